/*
 * Runs queued ThreadWork items in batches on a background thread. The caller fills workQueue,
 * calls Go to wake the thread and calls Wait to block until the queue drains. Wait sets finished
 * again, so repeated Waits return at once until the next batch. Die wakes the thread with the die
 * flag set and joins it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Creed_Arena
{
    class ThreadWorker
    {        
        Thread thread;
        int affinity;
        bool die;

        public Queue<ThreadWork> workQueue;
        public bool done = true;

        AutoResetEvent start = new AutoResetEvent(false);
        /// <summary>
        /// Starts signalled so a Wait before any Go returns immediately.
        /// </summary>
        AutoResetEvent finished = new AutoResetEvent(true);

        public ThreadWorker(int affinity)
        {
            this.affinity = affinity;
            die = false;
            workQueue = new Queue<ThreadWork>();
            thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.AboveNormal;
            thread.Start();
        }

        public void Go()
        {
            done = false;
            start.Set();
        }

        public void Die()
        {
            die = true;
            start.Set();
            thread.Join();
        }

        public void Wait()
        {
            finished.WaitOne();
            finished.Set();
        }

        private void Work()
        {
            while (!die)
            {
                start.WaitOne();
                finished.Reset();    
                while (!die&& workQueue.Count > 0)
                {
                    workQueue.Dequeue().Work();
                }
                done = true;
                start.Reset();
                finished.Set();
            }
        }
    }
}
