namespace CoreUtil
{
	/// <summary>
	/// Base methods do nothing. Only an overriding subclass provides any locking.
	/// </summary>
	public class ShardsReaderWriterLock
	{
		public object timeOut { get; set; }
		
		public virtual void EnterWriteLock(){}
		public virtual void ExitWriteLock(){}
		public virtual void EnterReadLock(){}
		public virtual void ExitReadLock(){}
	}	
}
