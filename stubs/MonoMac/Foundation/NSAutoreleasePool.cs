// Stand-in for MonoMac's NSAutoreleasePool (MonoMac.Foundation): .NET has no autorelease pools, so the
// using-blocks the code wraps around its work only dispose this empty object.
namespace MonoMac.Foundation
{
	public class NSAutoreleasePool : NSObject
	{
	}
}
