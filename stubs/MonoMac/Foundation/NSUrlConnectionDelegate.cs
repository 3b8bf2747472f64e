// Stand-in for MonoMac's NSUrlConnectionDelegate (MonoMac.Foundation): what an NSUrlConnection tells
// while it loads: the response, each piece of the body, the end, or the failure.
namespace MonoMac.Foundation
{
	public class NSUrlConnectionDelegate : NSObject
	{
		public virtual void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
		}

		public virtual void ReceivedData(NSUrlConnection connection, NSData data)
		{
		}

		public virtual void FinishedLoading(NSUrlConnection connection)
		{
		}

		public virtual void FailedWithError(NSUrlConnection connection, NSError error)
		{
		}
	}
}
