/*
 * Runs queued actions in order on one thread, which Initialize starts and Shutdown waits out.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Awesome.Iiko.ViewSession
{
    /// <summary>
    /// The plugin's own view thread, so views never run on the host's threads.
    /// </summary>
    public static class ViewSession
    {
        private static BlockingCollection<Action> queue;

        private static Thread thread;

        public static void Initialize()
        {
            queue = new BlockingCollection<Action>();
            thread = new Thread(() =>
            {
                // This blocks while the queue is empty. It ends only after CompleteAdding, once
                // every queued action has run.
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.Start();
        }

        public static void Shutdown()
        {
            queue.CompleteAdding();
            // Waits for actions still in the queue to finish before returning.
            thread.Join();
        }
    }
}
