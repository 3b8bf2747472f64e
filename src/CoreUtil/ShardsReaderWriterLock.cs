using System.Threading;

namespace CoreUtil
{
	/// <summary>
	/// The reader/writer lock the thread-safe containers share. Recursion is allowed, so a functor
	/// run under the lock may call back into its container.
	/// </summary>
	public class ShardsReaderWriterLock
	{
		private readonly ReaderWriterLockSlim rwls = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public object timeOut { get; set; }
		
		public virtual void EnterWriteLock(){ rwls.EnterWriteLock(); }
		public virtual void ExitWriteLock(){ rwls.ExitWriteLock(); }
		public virtual void EnterReadLock(){ rwls.EnterReadLock(); }
		public virtual void ExitReadLock(){ rwls.ExitReadLock(); }
	}	
}
