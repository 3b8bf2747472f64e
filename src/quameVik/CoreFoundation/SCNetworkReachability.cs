/*
 * Tracks whether a host can be reached and exposes the result as a flag plus a change callback.
 * The constructor stores the host and calls Reload, which creates and schedules a reachability
 * object; its notifications go through OnChange into SetFlags, which updates the flag and then
 * invokes NetworkConnectChange. GetInstance builds one shared instance for a fixed host on first
 * call.
 */
using System;
using System.Net.Sockets;
using MonoMac.Foundation;
using MonoMac.SystemConfiguration;
using System.Security.Cryptography.X509Certificates;
namespace quameVik.CoreFoundation
{
	public class SCNetworkReachability
	{	
		private MonoMac.SystemConfiguration.NetworkReachability reachability;
		private string hostname;
		private bool isNetworkConnected;
		private static SCNetworkReachability _Instance = null;		
        public EventHandler NetworkConnectChange;
		
		public SCNetworkReachability (string hostname)
		{
			this.hostname = string.Empty;
			if(this.NetworkConnectChange == null) {
				// A no-op handler is installed so SetFlags has a delegate to call; as a public
				// field, assigning to it replaces this handler.
				this.NetworkConnectChange = new EventHandler(OnNetworkConnectChange);
			}
			this.hostname = hostname;
			Reload ();
		}
		
		public static SCNetworkReachability GetInstance()
		{
			if(_Instance == null) {
				_Instance = new SCNetworkReachability("www.apple.com");				
			}			
			return _Instance;
		}

		private static void OnNetworkConnectChange(object sender, EventArgs e) {
		
		}
		
		public bool IsNetworkConnected{
			get{ return this.isNetworkConnected; }
		}
		
		private void Reload() {
			Reload (true);
		}
		
		private void Reload(bool notificationEnabled) {
      // The previous object is unscheduled and disposed first so that only one registration
      // delivers callbacks.
      if (reachability != null) { 
        reachability.Unschedule ();
        reachability.Dispose ();    
      }

      reachability = new MonoMac.SystemConfiguration.NetworkReachability (hostname);
			
      reachability.SetNotification (OnChange);          
      reachability.Schedule ();
		}
		
		private void SetFlags(MonoMac.SystemConfiguration.NetworkReachabilityFlags flags) {
			// Connected only when reachable without first establishing a connection: Reachable
			// alone gives true, Reachable with ConnectionRequired gives false.
			if (flags.HasFlag (MonoMac.SystemConfiguration.NetworkReachabilityFlags.Reachable) && !flags.HasFlag (MonoMac.SystemConfiguration.NetworkReachabilityFlags.ConnectionRequired)) {
				this.isNetworkConnected = true;
			} else {
				this.isNetworkConnected = false;
			}
			if (this.NetworkConnectChange != null) {
					this.NetworkConnectChange (this, EventArgs.Empty);
			}
		}
		
		void OnChange (MonoMac.SystemConfiguration.NetworkReachabilityFlags flags)
		{
			SetFlags (flags);
		}			
	}
}
