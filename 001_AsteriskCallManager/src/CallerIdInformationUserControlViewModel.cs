/*
 * Backs the caller-ID information view for one call. It resets the selected index to the first
 * entry whenever the call's selected caller-ID look-up result changes. It also offers commands
 * that open a URL or a mail address through the shell.
 */
using AsteriskCallManagerPluginAPI;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace AsteriskCallManager
{
    public class CallerIdInformationUserControlViewModel : ObservableObject
    {
        private ICall _call;
        private int _selectedIndex;

        public Commands.DelegateParameterCommand<string> NavigateUrlCommand { get; set; }
        public Commands.DelegateParameterCommand<string> ComposeEmailCommand { get; set; }

        public CallerIdInformationUserControlViewModel()
        {
            // Blank or whitespace strings are ignored. Any exception from Process.Start, for
            // example when no handler is registered for the URI, is swallowed, so the command just
            // does nothing.
            NavigateUrlCommand = new(uri =>
            {
                if (!string.IsNullOrWhiteSpace(uri))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
                    }
                    catch (Exception)
                    {
                    }
                }
            });

            ComposeEmailCommand = new(emailAddress =>
            {
                if (!string.IsNullOrWhiteSpace(emailAddress))
                {
                    try
                    {
                        // The address is prefixed with mailto: and opened by whatever handles that
                        // scheme.
                        Process.Start(new ProcessStartInfo(@"mailto:" + emailAddress) { UseShellExecute = true });
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        public ICall Call
        {
            get => _call;
            set
            {
                // The old call is unhooked before the new one is hooked, so only the current call
                // can reset SelectedIndex. Assigning the same call again unsubscribes and then
                // resubscribes it, leaving exactly one handler.
                if (_call != null)
                {
                    _call.PropertyChanged -= _call_PropertyChanged;
                }

                if (value != null)
                {
                    value.PropertyChanged += _call_PropertyChanged;
                }

                SetField(ref _call, value);
            }
        }

        private void _call_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ICall.SelectedCallerIdLookupResult))
            {
                // Any change of the selected result jumps back to the first entry; for example,
                // index 2 under the old result becomes 0.
                SelectedIndex = 0;
            }
        }

        public int SelectedIndex { get => _selectedIndex; set => SetField(ref _selectedIndex, value); }
    }
}
