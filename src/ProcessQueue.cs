using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SharedGenericComponents
{
    /// <summary>
    /// One background worker runs the added actions in order, waiting the given milliseconds
    /// after each one.
    /// </summary>
    public class ProcessQueue
    {
        private BlockingCollection<Action> actions = new BlockingCollection<Action>();

        public static ProcessQueue create(int milliseconds)
        {
            return new ProcessQueue(milliseconds);
        }

        private ProcessQueue(int milliseconds)
        {
            Thread worker = new Thread(() =>
            {
                foreach (Action action in actions.GetConsumingEnumerable())
                {
                    action();
                    Thread.Sleep(milliseconds);
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Returns at once; the action runs on the worker.
        /// </summary>
        public void addAndExecuteAction(Action action)
        {
            actions.Add(action);
        }
    }
}
