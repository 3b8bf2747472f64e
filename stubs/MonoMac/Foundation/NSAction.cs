// Stand-in for MonoMac's NSAction (MonoMac.Foundation): the work handed to NSObject.BeginInvokeOnMainThread.
namespace MonoMac.Foundation
{
	public delegate void NSAction();
}
