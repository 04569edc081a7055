using System;

namespace SharedGenericComponents
{
    /// <summary>
    /// Runs an action at once, unless another action ran within the last milliseconds; such an
    /// action is dropped.
    /// </summary>
    public class EventDebouncer
    {
        private int milliseconds;
        private DateTime lastExecution = DateTime.MinValue;

        public static EventDebouncer create(int milliseconds)
        {
            return new EventDebouncer(milliseconds);
        }

        private EventDebouncer(int milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        public void executeFirst(Action action)
        {
            if ((DateTime.UtcNow - lastExecution).TotalMilliseconds < milliseconds)
            {
                return;
            }
            lastExecution = DateTime.UtcNow;
            action();
        }
    }
}
