/*
 * Abstract lock and unlock pair for subclasses; Dispose does nothing unless overridden.
 */
namespace midp
{
	public abstract class ThreadMutex
	{
		public abstract void @lock();
		public abstract void unlock();

        public virtual void Dispose()
        {
        }
	}
}
