/*
 * Wraps a user control to be shown as a notification, together with an optional millisecond value,
 * a unique id and a cancellation source. SetAction builds a task that runs the supplied action on
 * the application's UI dispatcher, but it does not start that task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AsteriskCallManager
{
    public class Notification
    {
        public Notification(UserControl userControl, int? milliseconds) 
        {
            UserControl = userControl;
            Milliseconds = milliseconds;
            CancellationTokenSource = new CancellationTokenSource();
            Guid = Guid.NewGuid();
        }

        public void SetAction(Action action)
        {
            // Only the first call creates the task, so actions passed in later calls are ignored.
            if(Task is null)
                Task = new Task(() => { Application.Current.Dispatcher.Invoke(() => { action(); }); }, CancellationTokenSource.Token);
        }
            
        public Guid Guid { get; }

        public CancellationTokenSource CancellationTokenSource { get; }

        public Task Task { get; private set; }

        public UserControl UserControl { get; }
        
        public int? Milliseconds { get; }
    }
}
