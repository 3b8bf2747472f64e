// Stand-in for MonoMac's NSUrlResponse (MonoMac.Foundation): the answer to a request; the code only
// creates and disposes it.
namespace MonoMac.Foundation
{
	public class NSUrlResponse : NSObject
	{
	}
}
