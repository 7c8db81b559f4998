/*
 * The phone API's Timer and TimerTask. Each Timer runs its tasks one after another on its own
 * background thread. schedule repeats a task period milliseconds after the end of its previous run
 * (fixed delay); scheduleAtFixedRate repeats it period milliseconds after its previous scheduled
 * start, catching up after a late run (fixed rate). TimerTask.cancel stops one task, Timer.cancel
 * stops the thread and drops every task.
 */
using System.Collections.Generic;

namespace midp
{
    public abstract class TimerTask
    {
        /// <summary>
        /// Written by cancel on any thread and read by the timer thread when it prunes, so a
        /// cancelled task is dropped before its next run, though a run already under way finishes.
        /// </summary>
        internal volatile bool m_cancelled;

        public abstract void run();

        public void cancel()
        {
            m_cancelled = true;
        }
    }

    public class Timer
    {
        private class Entry
        {
            public TimerTask task;
            /// <summary>
            /// An absolute time in the milliseconds of System.currentTimeMillis.
            /// </summary>
            public long nextRun;
            public long period;
            public bool fixedRate;
        }

        /// <summary>
        /// The list is also the monitor: the loop waits on it, and add and cancel pulse it so that
        /// a waiting loop looks again at the earliest entry.
        /// </summary>
        private readonly List<Entry> m_entries = new List<Entry>();
        private global::System.Threading.Thread m_thread;
        private bool m_cancelled;

        public void schedule(TimerTask task, long delay, long period)
        {
            add(task, delay, period, false);
        }

        public void scheduleAtFixedRate(TimerTask task, long delay, long period)
        {
            add(task, delay, period, true);
        }

        public void cancel()
        {
            lock (m_entries)
            {
                m_cancelled = true;
                m_entries.Clear();
                global::System.Threading.Monitor.PulseAll(m_entries);
            }
        }

        private void add(TimerTask task, long delay, long period, bool fixedRate)
        {
            lock (m_entries)
            {
                Entry entry = new Entry();
                entry.task = task;
                // With a delay of 0, the entry is due on the loop's next pass.
                entry.nextRun = System.currentTimeMillis() + delay;
                entry.period = period;
                entry.fixedRate = fixedRate;
                m_entries.Add(entry);
                if (m_thread == null)
                {
                    m_thread = new global::System.Threading.Thread(loop);
                    m_thread.IsBackground = true;
                    m_thread.Start();
                }
                global::System.Threading.Monitor.PulseAll(m_entries);
            }
        }

        private void loop()
        {
            for (;;)
            {
                Entry due = null;
                lock (m_entries)
                {
                    while (due == null)
                    {
                        if (m_cancelled)
                            return;
                        m_entries.RemoveAll(e => e.task.m_cancelled);
                        Entry first = null;
                        // A linear search for the earliest nextRun; on a tie, the entry added
                        // first wins because the comparison is strict.
                        foreach (Entry e in m_entries)
                        {
                            if (first == null || e.nextRun < first.nextRun)
                                first = e;
                        }
                        long now = System.currentTimeMillis();
                        if (first != null && first.nextRun <= now)
                            due = first;
                        else
                            global::System.Threading.Monitor.Wait(m_entries, first == null ? -1 : (int)(first.nextRun - now));
                    }
                }
                // The task runs outside the lock, so other threads can add or cancel while it
                // runs.
                due.task.run();
                lock (m_entries)
                {
                    // With a period of 100, nextRun 1000 and a run ending at 1250, fixed rate
                    // gives 1100, which is already past, so the task runs again at once to catch
                    // up; fixed delay gives 1350.
                    due.nextRun = due.fixedRate ? due.nextRun + due.period : System.currentTimeMillis() + due.period;
                }
            }
        }
    }
}
