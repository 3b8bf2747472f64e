// Stand-in for MonoMac's NSThread (MonoMac.Foundation). There is no Cocoa main thread here, so no thread is
// it; work meant for it runs at once on the calling thread (NSObject.InvokeOnMainThread).
namespace MonoMac.Foundation
{
	public class NSThread : NSObject
	{
		public static NSThread Current
		{
			get { return new NSThread(); }
		}

		public bool IsMainThread
		{
			get { return false; }
		}
	}
}
