// Stand-in for MonoMac's NetworkReachability (MonoMac.SystemConfiguration): whether a host can be
// reached without sending it anything. Loopback addresses are reachable while a loopback interface is
// up; other hosts when their name resolves and a non-loopback interface is up. Once scheduled, the
// callback runs on a worker thread with the current flags, and again whenever the machine's addresses
// or network availability change, until Unschedule.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace MonoMac.SystemConfiguration
{
	[Flags]
	public enum NetworkReachabilityFlags
	{
		Reachable = 1 << 1,
		ConnectionRequired = 1 << 2,
	}

	public class NetworkReachability : IDisposable
	{
		public delegate void Notification(NetworkReachabilityFlags flags);

		private readonly string address;
		private Notification callback;
		private bool scheduled;

		public NetworkReachability(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			this.address = address;
		}

		public void SetNotification(Notification callback)
		{
			this.callback = callback;
		}

		public bool Schedule()
		{
			if (!scheduled)
			{
				scheduled = true;
				NetworkChange.NetworkAddressChanged += OnNetworkChanged;
				NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
			}
			OnNetworkChanged(this, EventArgs.Empty);
			return true;
		}

		public bool Unschedule()
		{
			if (scheduled)
			{
				scheduled = false;
				NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
				NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
			}
			return true;
		}

		private void OnNetworkChanged(object sender, EventArgs e)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				NetworkReachabilityFlags flags = GetFlags();
				Notification notify = callback;
				if (scheduled && notify != null)
					notify(flags);
			});
		}

		private NetworkReachabilityFlags GetFlags()
		{
			try
			{
				IPAddress ip;
				IPAddress[] addresses = IPAddress.TryParse(address, out ip) ? new[] { ip } : Dns.GetHostAddresses(address);
				NetworkInterface[] up = NetworkInterface.GetAllNetworkInterfaces()
					.Where(n => n.OperationalStatus == OperationalStatus.Up || n.OperationalStatus == OperationalStatus.Unknown).ToArray();
				bool loopbackUp = up.Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
				bool otherUp = up.Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
				if (addresses.Any(a => IPAddress.IsLoopback(a) ? loopbackUp : otherUp))
					return NetworkReachabilityFlags.Reachable;
			}
			catch (Exception)
			{
			}
			return 0;
		}

		public void Dispose()
		{
			Unschedule();
			callback = null;
		}
	}
}
