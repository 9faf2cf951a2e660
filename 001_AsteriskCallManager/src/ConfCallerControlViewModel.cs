/*
 * Wraps one conference participant as a call view model. MouseDownCommand flips its selection, so
 * a view can bind a mouse press to toggling IsSelected.
 */
using AsteriskCallManagerPluginAPI;
using System.Windows.Input;
using AsteriskCallManagerPluginAPI.Commands;

namespace AsteriskCallManager
{
    public class ConfCallerControlViewModel : ObservableObject, ICallViewModel
    {
        private IAsteriskCall _call;
        private bool _isSelected;
        private ICommand _mouseDownCommand;

        public ConfCallerControlViewModel(IConferenceCaller call)
        {
            _call = call;
            // The can-execute delegate returns true, so the command is always enabled. Each
            // execution inverts IsSelected: a first press turns false into true, and a second
            // press sets it back to false.
            _mouseDownCommand = new DelegateCommand(() => true, () =>
            {
                IsSelected = !IsSelected;
            });
        }

        public IAsteriskCall Call
        {
            get
            {
                return _call;
            }
            set
            {
                SetField(ref _call, value);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value); }
        }

        public ICommand MouseDownCommand 
        { 
            get { return _mouseDownCommand; }
            set { _mouseDownCommand = value; }
        }
    }
}
