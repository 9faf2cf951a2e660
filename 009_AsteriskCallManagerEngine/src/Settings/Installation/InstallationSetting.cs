/*
 * Stored installation settings kept in Installation.cfg. UniqueInstallationID is nullable, so it
 * stays null until it is assigned.
 */
using System;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManagerEngine.Settings.Installation
{
    public class InstallationSetting : AppSetting
    {
        public override string FileName
        {
            get
            {
                return "Installation.cfg";
            }
        }

        public Guid? UniqueInstallationID { get; set; }
    }
}
