using System.Threading.Tasks;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// A settings object kept in its own file under the application data folder.
    /// </summary>
    public interface IAppSetting
    {
        string FileName { get; }
        string FullPath { get; }
        Task<Result> SaveToDiskAsync();
    }
}
