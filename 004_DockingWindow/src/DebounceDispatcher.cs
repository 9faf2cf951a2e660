using System;
using System.Windows.Threading;

namespace DockingWindow
{
    /// <summary>
    /// Both methods share one timer, so a call to either cancels what the other had pending.
    /// </summary>
    public class DebounceDispatcher
    {
        DispatcherTimer timer;

        public void Debounce(int interval, Action<object> action,
            object param = null,
             DispatcherPriority priority = DispatcherPriority.ApplicationIdle,
           Dispatcher disp = null)
        {
            // kill pending timer and pending ticks
            timer?.Stop();
            // Cleared so a tick already queued from the old timer sees null and does nothing.
            timer = null;

            if (disp == null)
                disp = Dispatcher.CurrentDispatcher;

            // timer is recreated for each event and effectively
            // resets the timeout. Action only fires after timeout has fully
            // elapsed without other events firing in between		    
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority,
                                    (s, e) =>
                                    {
                                        // Guards against a tick that arrives after the timer was
                                        // replaced.
                                        if (timer == null)
                                            return;

                                        timer?.Stop();
                                        timer = null;
                                        action.Invoke(param);
                                    }, disp);

            timer.Start();
        }

        /// <summary>
        /// Starts a year in the past so the first Throttle call runs after the full interval.
        /// </summary>
        DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

        public void Throttle(int interval, Action<object> action,
             object param = null,
             DispatcherPriority priority = DispatcherPriority.ApplicationIdle,
           Dispatcher disp = null)
        {

            // kill pending timer and pending ticks
            timer?.Stop();
            timer = null;

            if (disp == null)
                disp = Dispatcher.CurrentDispatcher;

            DateTime now = DateTime.UtcNow;
            // if timeout is not up yet - adjust timeout to fire 
            // with potentially new Action parameters           
            if (now.Subtract(timerStarted).TotalMilliseconds < interval)
                interval -= (int)now.Subtract(timerStarted).TotalMilliseconds;
            else
                // A new interval starts here; calls within it keep its deadline.
                timerStarted = now;

            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval),
                priority,
                (s, e) =>
                {
                    if (timer == null)
                        return;

                    timer?.Stop();
                    timer = null;
                    action.Invoke(param);
                }, disp);

            timer.Start();
        }
    }
}
