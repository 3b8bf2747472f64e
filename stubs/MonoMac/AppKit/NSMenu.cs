// Stand-in for MonoMac's NSMenu (MonoMac.AppKit): the code only keeps one in a property; there is no
// menu bar here, so it holds nothing.
namespace MonoMac.AppKit
{
	public class NSMenu : MonoMac.Foundation.NSObject
	{
	}
}
