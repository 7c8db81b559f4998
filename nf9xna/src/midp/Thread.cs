/*
 * The phone API's thread on System.Threading: a subclass puts its work in run, and start runs it
 * on a new background thread (so a running thread does not keep the game from exiting). Dispose
 * waits for a started thread to finish. createMutex gives a ThreadMutex on a Monitor, so lock and
 * unlock are called in pairs on the same thread.
 */
namespace midp
{
    public class Thread
    {
        private global::System.Threading.Thread m_thread;

        public virtual void run()
        {
        }

        public void start()
        {
            m_thread = new global::System.Threading.Thread(run);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public static void sleep(int millis)
        {
            global::System.Threading.Thread.Sleep(millis);
        }

        public static void @yield()
        {
            global::System.Threading.Thread.Yield();
        }

        public static ThreadMutex createMutex()
        {
            return new MonitorMutex();
        }

        public void Dispose()
        {
            // A thread disposing itself from its own run cannot wait for itself.
            if (m_thread != null && m_thread != global::System.Threading.Thread.CurrentThread)
                m_thread.Join();
            m_thread = null;
        }

        private class MonitorMutex : ThreadMutex
        {
            private readonly object m_lock = new object();

            public override void @lock()
            {
                global::System.Threading.Monitor.Enter(m_lock);
            }

            public override void unlock()
            {
                global::System.Threading.Monitor.Exit(m_lock);
            }
        }
    }
}
