/*
 * Observable model of one member of a queue, holding its queue name, location, state interface,
 * member name and paused flag. Each setter stores its value through SetField inherited from
 * ObservableObject rather than assigning the field directly.
 */
namespace AsteriskCallManagerPluginAPI {
    public class QueueMember : ObservableObject {

        private string _queueName;
        private string _location;
        private string _stateInterface;
        private string _memberName;
        private bool _isPaused;

        public string QueueName {
            get { return _queueName; }
            set { SetField(ref _queueName, value); }
        }

        public string Location {
            get { return _location; }
            set { SetField(ref _location, value); }
        }

        public string StateInterface {
            get { return _stateInterface; }
            set { SetField(ref _stateInterface, value); }
        }

        public string MemberName {
            get { return _memberName; }
            set { SetField(ref _memberName, value); }
        }

        public bool IsPaused {
            get { return _isPaused; }
            set { SetField(ref _isPaused, value); }
        }

    }
}
