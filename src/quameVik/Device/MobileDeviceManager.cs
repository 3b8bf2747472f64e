/*
 * Tracks devices that connect and disconnect over the device framework. StartListen subscribes to
 * framework notifications and gates features by the framework version.
 * MobileDeviceManagerNotification receives each notification: a connect starts a BackgroundWorker
 * that creates or reconnects an iPhoneDevice and retries while ConnectFailed handlers ask for it,
 * and a disconnect removes the device and raises ConnectionChanged at once. The connected-device
 * list, the workers dictionary and the capability flags are shared by the notification handler,
 * the worker threads and Dispose. StartListen must run before any notification arrives, and
 * Dispose ends the subscriptions and drops the list.
 */
namespace quameVik.Device
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.ComponentModel;
	using quameVik.CoreFoundation;
	using System.Windows.Forms;
	using quameVik;

	public class MobileDeviceManager : IMobileDeviceManager
	{
		/// <summary>
		/// The delegates are kept in fields rather than locals so they stay referenced for as long
		/// as the subscriptions they were handed to.
		/// </summary>
		DfuNotificationCallback m_dfuConnectCallback;			//不同模式的通知回调
		DfuNotificationCallback m_dfuDisconnectCallback;
		AMDeviceNotificationCallback m_notificationCallback;		//不同链接的回调
		RecoveryNotificationCallback m_recoveryConnectCallback;
		RecoveryNotificationCallback m_recoveryDisconnectCallback;
		public event EventHandler<ConnectFailedEventArgs> ConnectFailed;		//连接失败的回调
		public event ConnectionChangedEventHandler ConnectionChanged;		
		EventHandler m_connectingHandler;
		RecoveryConnectionChangedEventHandler RecoveryConnectionChanged;
		/// <summary>
		/// Token returned by the device subscription. Dispose unsubscribes only when it is
		/// non-zero, and a notification of any kind other than connect or disconnect clears it.
		/// </summary>
		IntPtr m_notificationRef = IntPtr.Zero;
		/// <summary>
		/// Keyed by native device ref. A second connect for the same ref replaces the entry, and a
		/// disconnect removes it.
		/// </summary>
		Dictionary<IntPtr, BackgroundWorker> m_backgroundWorkers ;
		List<iPhoneDevice> m_iphoneArray  ;
		/// <summary>
		/// These three flags stay false until StartListen compares the framework version, so a
		/// manager that never listened treats every connection as USB.
		/// </summary>
		bool m_hasDFUMethods = false;
		bool m_hasRecoveryAPI = false;
		bool m_hasWifiSupport = false;

		public MobileDeviceManager()
		{
			m_backgroundWorkers  = new Dictionary<IntPtr, BackgroundWorker>();
			m_iphoneArray  = new List<iPhoneDevice> ();

			m_notificationRef = System.IntPtr.Zero;
			m_hasWifiSupport = false;
			m_hasRecoveryAPI = false; 
			m_hasDFUMethods = false; 
		}

		/// <summary>
		/// 不同链接的回调
		/// </summary>
		/// <param name="a"></param>
		void MobileDeviceManagerNotification(ref AMDeviceNotificationCallBackInfo info)
		{
			try
			{
				if(info.msg == ConnectNotificationMessage.Connected)  
				{                    
					ConnectMode mode = ConnectMode.USB;

					// Without Wi-Fi support the interface type is never asked for, and the mode
					// stays USB.
					if (m_hasWifiSupport)
					{
						try 
						{
                            // If this query throws, the empty catch leaves mode at USB. Wi-Fi
                            // connections get no worker and no events.
                            mode = (ConnectMode)MobileDevice.AMDeviceGetInterfaceType(info.dev);
							if (mode == ConnectMode.WIFI)
							{
								return;
							}
						}
						catch
						{
						}
					}

					if(m_connectingHandler != null){
						m_connectingHandler(this, EventArgs.Empty);
					}
					BackgroundWorker tmpWorker = new BackgroundWorker();
					tmpWorker.DoWork += new DoWorkEventHandler(tmpWorker_DoWork);       
					tmpWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(tmpWorker_RunWorkerCompleted);
					// The notification struct and mode are boxed into one array because
					// RunWorkerAsync takes a single argument.
					tmpWorker.RunWorkerAsync(new object[] { info , mode });
					m_backgroundWorkers[info.dev] = tmpWorker;	//添加到字典列表
				}
				else if (info.msg == ConnectNotificationMessage.Disconnected)
				{
					// This can be null when the device never reached the list, such as a failed
					// connect or a skipped Wi-Fi connection. OnRemoveDevice still raises the
					// disconnect event then.
					iPhoneDevice dev = DeviceWithDeviceRef(info.dev);
					OnRemoveDevice(dev, info.cookie);
					if (m_backgroundWorkers.ContainsKey(info.dev))
					{
						m_backgroundWorkers.Remove(info.dev);
					}
				}
				else
				{
                    m_notificationRef = System.IntPtr.Zero;
				}
			}
			catch (Exception ex) {
				Common.Log(ex, "Viewer");
			}
		}

		//工作进程做什么...
		void tmpWorker_DoWork (object sender, DoWorkEventArgs e)
		{
            try
            {
                object[] arguments = e.Argument as object[];
                AMDeviceNotificationCallBackInfo info = (AMDeviceNotificationCallBackInfo)arguments[0];
                ConnectMode mode = (ConnectMode)arguments[1];
                // A device already in the list for this ref is reused through Reconnect. After a
                // failed first attempt, dev is no longer null, so each retry also goes through
                // Reconnect.
                iPhoneDevice dev = DeviceWithDeviceRef(info.dev);
                while (true)
                {
                    if (dev != null)
                    {
                        dev.Reconnect(info.dev, m_hasRecoveryAPI, m_hasDFUMethods, mode, m_hasWifiSupport);
                    }
                    else
                    {
                        dev = new iPhoneDevice(info.dev, m_hasRecoveryAPI, m_hasDFUMethods, mode, m_hasWifiSupport);
                    }
                    if (dev.ConnectError == kAMDError.kAMDSuccess)
                    {
                        m_iphoneArray.Add(dev);
                        break;
                    }
                    else
                    {
                        // The device is the sender. If no handler is attached, or none sets Retry,
                        // the loop ends after a single failed attempt.
                        ConnectFailedEventArgs evArgs = new ConnectFailedEventArgs(dev.ConnectError);
                        if (ConnectFailed != null)
                        {
                            ConnectFailed.Invoke(dev, evArgs);
                            if (evArgs.Retry)
                                continue;
                        }
                        break;
                    }
                }
                // If anything above throws, the catch leaves Result null and the completed handler
                // raises nothing.
                e.Result = new object[] { dev, info.cookie};
            }
            catch (Exception ee) {
                System.Console.WriteLine("m_backgroundWorkers出错："+ee.Message);
            }
			
		}

		//工作进程完成执行后的操作
		void tmpWorker_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
		{
            try
            {
                object[] result = e.Result as object[];
                if (result != null)
                {
                    iPhoneDevice dev = result[0] as iPhoneDevice;
                    int cookie = Convert.ToInt32(result[1]);
                    // Only successful connections are announced. A failed device still travels in
                    // Result but is dropped here.
                    if (ConnectionChanged != null && dev != null && dev.ConnectError == kAMDError.kAMDSuccess)
                    {
                        ConnectionChanged.Invoke(this, new ConnectionChangedEventArgs(dev, cookie, DeviceAction.kConnected));
                    }
                }
            }
            catch { }
		}

		public void OnRemoveDevice(iPhoneDevice device, int notificationId)
		{
			if (device != null)
			{
				// The device is taken out of the list before Disconnect, so lookups by ref no
				// longer find it.
				this.ConnectedDevices.Remove(device);
				device.Disconnect();
			}
			if(ConnectionChanged != null){
				ConnectionChanged(this, new ConnectionChangedEventArgs(device, notificationId, DeviceAction.kDisConnected));
			}
		}
		 
		private void OnRecoveryConnected(ref AMRecoveryDevice device )
		{
			if(RecoveryConnectionChanged != null){
				// A new wrapper is built for each notification, so the connect and disconnect
				// events for one device carry different objects.
				RecoveryConnectionChanged(this, new RecoveryConnectionChangedEventArgs(new iPhoneRecoveryDevice(device), DeviceAction.kConnected));
			}
		}

	    private void OnRecoveryDisconnected(ref AMRecoveryDevice device )
		{
			if(RecoveryConnectionChanged != null){
				RecoveryConnectionChanged(this, new RecoveryConnectionChangedEventArgs(new iPhoneRecoveryDevice(device), DeviceAction.kDisConnected));
			}
		}


		private void OnDfuConnected(ref AMDFUModeDevice device)
		{
			 
		}

		private void OnDfuDisconnected(ref AMDFUModeDevice device)
		{
		}

		/// <summary>
		/// Formats up to three path patterns with a as {0}. It returns true at the first one that
		/// exists as a directory and false only when none does.
		/// </summary>
		private bool DirectoryExists(string a )
		{
			bool fileFound = Directory.Exists(string.Format(Localizer.GetString("S_MobileSync"), a));
			if (fileFound)
				return true;	
			fileFound = Directory.Exists(string.Format(Localizer.GetString("S_Containers"), a));
			if (fileFound)
                return true;
            fileFound = Directory.Exists(string.Format("{0}/Shared/SharedContent/SC_Container_Content", a));
			if (fileFound)
				return true;
			return false;
		}

		public iPhoneDevice DeviceWithDeviceRef(System.IntPtr deviceRef)
		{
			// Linear search of the live list. It returns the first device whose native ref
			// matches, or null.
			foreach (iPhoneDevice dev in this.ConnectedDevices)
			{
				if ( dev.GetDeviceRef()== deviceRef) return dev;
			}
			return null;
		}

		/// <summary>
		/// The flag is static, so it is shared by every manager in the process. Only the first
		/// StartListen call, on any instance, does anything.
		/// </summary>
		static bool g_ListenerRunning = false;
		static object _listenLock = new Object();

		public void StartListen(EventHandler<ListenEventArgs> callback)
		{
			// make sure we only run once
			if (g_ListenerRunning)
				return;
			// The flag is set before any check, so a later call returns at once even if this one
			// only reported an error.
			g_ListenerRunning = true;

            // If this file is missing, the callback gets a message and nothing is subscribed.
            if (File.Exists(@"/System/Library/PrivateFrameworks/MobileDevice.framework/Frameworks/CoreFoundation.framework/Resources/Info.plist"))
            {
                try
                {
                    System.Version cfVersion = CoreFoundation.MobileDeviceVersion;
                    System.Version recover = new System.Version("0.8.3");
                    System.Version dfu = new System.Version("2.3");
                    System.Version wifi = new System.Version("3.4");
                    // Each feature needs its minimum version. For example, version 3.0 enables
                    // recovery (0.8.3) and DFU (2.3) but not Wi-Fi (3.4).
                    m_hasWifiSupport = cfVersion >= wifi;
                    m_hasRecoveryAPI = cfVersion >= recover;
                    m_hasDFUMethods = cfVersion >= dfu;
                    m_notificationCallback = new AMDeviceNotificationCallback(MobileDeviceManagerNotification);
                    m_recoveryConnectCallback = new RecoveryNotificationCallback(OnRecoveryConnected);
                    m_recoveryDisconnectCallback = new RecoveryNotificationCallback(OnRecoveryDisconnected);
                    m_dfuConnectCallback = new DfuNotificationCallback(OnDfuConnected);
                    m_dfuDisconnectCallback = new DfuNotificationCallback(OnDfuDisconnected);
                    IntPtr notification = System.IntPtr.Zero;
                    kAMDError res = MobileDevice.AMDeviceNotificationSubscribe(m_notificationCallback, 0, 1, 0, ref notification);
                    if (res != kAMDError.kAMDSuccess)
                    {
                        // The failure is passed to the callback and the restore registration below
                        // is still attempted.
                        m_notificationCallback = null;
                        if (callback != null)
                            callback(this, new ListenEventArgs(string.Format(Localizer.GetString("MSG_NotificationSubscribeFailed"), res.ToString())));
                    }
                    IntPtr restoreNotification = System.IntPtr.Zero;
                    res = MobileDevice.AMRestoreRegisterForDeviceNotifications(
                        m_dfuConnectCallback, m_recoveryConnectCallback, m_dfuDisconnectCallback, m_recoveryDisconnectCallback, 0, ref restoreNotification);
                    if (res != kAMDError.kAMDSuccess)
                    {
                        // Clearing these makes Dispose skip
                        // AMRestoreUnregisterForDeviceNotifications, because it tests
                        // m_recoveryConnectCallback.
                        m_recoveryConnectCallback = null;
                        m_recoveryDisconnectCallback = null;
                        if (callback != null)
                            callback(this, new ListenEventArgs(string.Format(Localizer.GetString("MSG_RegisterFailed"), res.ToString())));
                    }
                    m_notificationRef = notification;
                }
                catch (Exception ex )
                {
                    if (callback != null)
                    {
                        callback(this, new ListenEventArgs(ex.Message));
                    }
                }
            }
            else
            {
                if (callback != null)
                {
                    callback(this, new ListenEventArgs(Localizer.GetString("MSG_NoMobileDeviceFramework")));
                }
            }
		}

		/// <summary>
		/// Standard dispose pattern: the cleanup runs with disposing true and the finalizer is
		/// suppressed.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Unsubscribes and unregisters the recovery and DFU callbacks before they are released,
		/// then empties the list without calling Disconnect on the devices. ConnectedDevices is
		/// null afterwards, and g_ListenerRunning stays set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{

            if (m_notificationRef != IntPtr.Zero)
            {
                MobileDevice.AMDeviceNotificationUnsubscribe(m_notificationRef);
                m_notificationRef = IntPtr.Zero;
            }
            if (m_recoveryConnectCallback != null)
            {
                MobileDevice.AMRestoreUnregisterForDeviceNotifications();
            }

            if (m_iphoneArray != null)
            {
                m_iphoneArray.RemoveAll(a => true);
                m_iphoneArray = null;
            }
            m_dfuConnectCallback = null;
            m_dfuDisconnectCallback = null;
            m_notificationCallback = null;
            m_recoveryConnectCallback = null;
            m_recoveryDisconnectCallback = null;
		}

		/// <summary>
		/// Returns the live list itself, so callers see and can change the same instance the
		/// workers add to.
		/// </summary>
		public List<iPhoneDevice> ConnectedDevices { get { return m_iphoneArray; } }

	}

}
