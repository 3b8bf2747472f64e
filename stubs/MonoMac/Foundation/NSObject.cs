// Stand-in for MonoMac's NSObject (MonoMac.Foundation): the base of the Foundation stand-ins.
// Handle is the native object pointer on macOS; here it is whatever the creator gave (zero by default).
// There is no Cocoa main thread here: a call meant for it runs at once on the calling thread.
using System;

namespace MonoMac.Foundation
{
	public class NSObject : IDisposable
	{
		public NSObject()
		{
		}

		public NSObject(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; protected set; }

		public void BeginInvokeOnMainThread(NSAction action)
		{
			action();
		}

		public void InvokeOnMainThread(NSAction action)
		{
			action();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
