using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
		public partial class iPhoneDevice : DeviceFunction
		{

				#region 基本函数

				#region 连接

                /// <summary>
                /// Connects, validates pairing or pairs, starts a session and loads device state.
                /// It returns true only when the loop ends with success. In every case the session
                /// is stopped and the device disconnected on exit, while mConnected stays true
                /// after success. Exceptions are logged and give false.
                /// </summary>
                internal bool connectiPhone()
				{
						bool blnResult = false;
						bool blnFlag = false;
						bool blnFileSharing = false;
						kAMDError error = kAMDError.kAMDUndefinedError;
						try {
								while (true) {
										mPairError = kAMDError.kAMDSuccess;
                                        error = Connect();  // 连接iPhone

										if (error != kAMDError.kAMDSuccess) {
												return blnResult;
										}
										// While this flag is set, any StartSession call made
										// during loading returns at once without contacting the
										// device, so nothing here starts a session before pairing
										// is validated.
										mSessionStarted = true;
										LoadDeviceValues();
										blnFileSharing = CheckFileSharing ();
										error = MobileDevice.AMDeviceValidatePairing (mDeviceRef);
										if (error != kAMDError.kAMDSuccess) {
												if (mPairWithOptions) {
														Dictionary<object, object> dic = new Dictionary<object, object> ();
														dic.Add ("WaitForDebugger", true);
														IntPtr valueRef = CoreFoundation.CFTypeFromManagedType (dic);
														error = MobileDevice.AMDevicePairWithOptions (mDeviceRef, valueRef);
												} else {
														error = MobileDevice.AMDevicePair (mDeviceRef);
												}

												if (error != kAMDError.kAMDSuccess) {
														mPairError = error;
														// Leaves the loop with a failing error, so the
														// success block below is skipped and only the
														// disconnect runs.
														break;
												}
										}

										// Cleared so that StartSession below really starts a
										// session instead of returning early on the flag set
										// above.
										mSessionStarted = false;
										error = StartSession();   // 开始会话
										if (error != kAMDError.kAMDSuccess) {
												break;
										}

										LoadSessionValues ();

										// Wi fi 模式，需要保持通讯 否则 wifi 设备会一段时间停止通讯
										if (mConnectMode == ConnectMode.WIFI) {
												mKeepAliveThread = new Thread (new ThreadStart (KeepAliveLoop));

												mKeepAliveThread.IsBackground = true;
												mKeepAliveThread.Start ();
										}
										
										SetDefaultHandle ();
										SetHandle ();
										TryMobileBackupOpen ();
										mPhonePath = new iPhonePath (mVersionNumber, mJailbroken, mRegionInfo.ToLower ().Contains (".cn"));
										// Runs at most twice. If the first pass gets no AFC
										// socket, everything is torn down and retried once after a
										// one-second pause. blnFlag stops a third pass whatever
										// the outcome.
										if (mAfcSocket > 0 || blnFlag) {
												break;
										}
										blnFlag = true;
										StopSession ();
										Disconnect ();
										Utility.WaitSeconds (1);
								}

								if (error == kAMDError.kAMDSuccess) {
										if (TryStartServiceAndGetHandle ("com.apple.mobile.notification_proxy", ref mNotifySocket, false)) {
												// 监听同步消息
												MobileDevice.AMDObserveNotification (mNotifySocket, CoreFoundation.StringToCFString ("PostRestoreAction"));

												// The delegate is kept in a field so the garbage
												// collector cannot reclaim it while native code
												// still holds the callback.
												mNotifyCallback = new ATHostConnectionAlert (ATHostConnectionCallBack);

												// 注册设备事件回调
												MobileDevice.AMDListenForNotifications (mNotifySocket, mNotifyCallback, IntPtr.Zero);
										}
										mConnected = true;
										blnResult = true;

										StopSession ();
								}
								mSessionStarted = false;
								Disconnect ();

								if (mDefaultAfcHandle == IntPtr.Zero) {
										mDefaultAfcHandle = mAfcHandle;
								}

						} catch (Exception ex) {
								Common.LogException (ex.StackTrace, "connectiPhone");
						}
						return blnResult;
				}

				/// <summary>
				/// 断开该连接
				/// </summary>
				/// <returns></returns>
				public kAMDError Disconnect ()
				{
						kAMDError result = kAMDError.kAMDSuccess;

						mIsLinked = false;

						try {
								result = MobileDevice.AMDeviceDisconnect (mDeviceRef);
						} catch (Exception ex) {
								Console.WriteLine (ex.ToString ());
						}

						return result;
				}

				#endregion 

				#region 释放连接资源

				/// <summary>
				/// 释放连接资源
				/// </summary>
				/// <returns></returns>
				internal bool ReleaseConnection ()
				{
						// Does nothing unless connected, and still returns true. False only means
						// an exception escaped partway through the release.
						bool blnResult = false;
						try {
								if (IsConnected) {
										ATHostConnectionRelease ();
										foreach (KeyValuePair<int,IntPtr> keyValuePair in mAfcConnections) {
												IntPtr intPtr = keyValuePair.Value;
												int key = keyValuePair.Key;
												// intPtr and key are copies, so the ref calls do not
												// reset the dictionary entries.
												CloseAFCConnection (ref intPtr, false);
												CloseServiceConnectionFromSearchResult (ref key);
										}
										foreach (ServiceConnectionInfo value in mServiceConnections.Values) {
												CloseAFCConnection (ref value.AfcHandle, false);
												CloseServiceConnectionFromSearchResult (ref value.Socket);
										}
										if (mInstalledApps != null) {
												mInstalledApps.Clear ();
												mInstalledApps = null;
										}
										CloseServiceConnectionFromSearchResult (ref mLockdownSocket);
										CloseServiceConnectionFromSearchResult (ref mNotifySocket);
										CloseServiceConnectionFromSearchResult (ref mSessionSocket);
										CloseServiceConnectionFromSearchResult (ref mSecureSocket);
										CloseServiceConnectionFromSearchResult (ref mExtraSocket);
										StopSession ();
										Disconnect ();

										if (mMonitorThread != null && mMonitorThread.ThreadState != ThreadState.Stopped) {
												try {
														mMonitorThread.Abort ();
												} catch {
												}
										}
										if (mKeepAliveThread != null && mKeepAliveThread.ThreadState != ThreadState.Stopped) {
												try {
														mKeepAliveThread.Abort ();
												} catch {
												}
										}
										// 释放全局的文件句柄
										List<int> list = new List<int> ();
										// 不可在foreach里面清除不然会报错
										foreach (var key in mSocketInfos.Keys) {
												list.Add (key);
										}
										foreach (var key in list) {
												int key1 = key;
												CloseServiceConnectionFromSearchResult (ref key1);
										}
										// The device reference is released last, after every
										// service, the session and the connection are closed.
										if (mDeviceRef != IntPtr.Zero) {
												MobileDevice.AMDeviceRelease (mDeviceRef);
										}
										mConnected = false;
								}
								blnResult = true;

						} catch  {
						}
						return blnResult;
				}

				/// <summary>
				/// 与设备的新连接点
				/// </summary>
				/// <param name="inSocket">连接的 socket</param>
				/// <param name="blnInclude">是否加入到handle栈，以后释放</param>
				/// <returns></returns>
				public IntPtr OpenAFCConnection (int inSocket, bool blnInclude = true)
				{
						IntPtr handle = IntPtr.Zero;
						try {
								kAMDError error = MobileDevice.AFCConnectionOpen (inSocket, 0, ref handle);

								if (error == kAMDError.kAMDSuccess) {
										// 在Wi fi 模式下需要调用该函数，否则 Mobile Device 通讯库会出现内部错误
										if (mConnectMode == ConnectMode.WIFI) {
												// In Wi-Fi mode the socket must already be in
												// mSocketInfos. A missing key throws, the exception
												// is swallowed, and the opened handle is returned
												// without being registered.
												MobileDevice.AFCConnectionSetSecureContext (handle, mSocketInfos [inSocket].SslContext);
										}
										if (blnInclude) {
												// 添加到 handle 列表，以后统一释放连接
												mAfcConnections [inSocket] = handle;
										}
								}
						} catch {
						}
						return handle;
				}
				#endregion

				public kAMDError StartSession(bool blnHeartbeat = false) // 开始连接会话
				{
						kAMDError result = kAMDError.kAMDSuccess;

						try {

								if (this.mSessionStarted) {
										return result;
								}
								result = MobileDevice.AMDeviceStartSession (mDeviceRef);
								// A rejected host ID leads to an unpair and a fresh pair, then one
								// more start attempt.
								if (result == kAMDError.kAMDInvalidHostIDError) {
										if(MobileDevice.AMDeviceUnpair (mDeviceRef) == kAMDError.kAMDSuccess &&
											MobileDevice.AMDevicePair(mDeviceRef) == kAMDError.kAMDSuccess)
										{
												result = MobileDevice.AMDeviceStartSession (mDeviceRef);
										} 
								} else {
										if (result == kAMDError.kAMDSuccess) {
												this.mSessionStarted = true;
										}
								}
						} catch {
								result = kAMDError.kAMDUndefinedError;
						}
						return result;
				}

				public kAMDError StopSession ()
				{
						kAMDError result = kAMDError.kAMDSuccess;

						// Cleared before the native call, so even a failed stop lets the next
						// StartSession try again.
						mSessionStarted = false;
						try {
								result = MobileDevice.AMDeviceStopSession (mDeviceRef);
						} catch {
								result = kAMDError.kAMDUndefinedError;
						}
						return result;
				}

				/// <summary>
				/// 开始 LockSync
				/// </summary>
				public void StartSync ()
				{
						// Already holding the sync lock makes this a no-op. An exception after the
						// lock file is opened leaves mSyncLockFile set, so later calls also return
						// without retrying.
						if (mSyncLockFile != null) {
								return;
						}
						// The order is notify, open the lock file, notify again, then lock. The
						// pauses space the notifications from the file operations.
						try {
								IntPtr key = CoreFoundation.StringToCFString (cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529 (195032));
								MobileDevice.AMDPostNotification (mNotifySocket, key, 0);
								Thread.Sleep (200);
								mSyncLockFile = iPhoneFile.OpenWrite (this, cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529 (195110));
								Thread.Sleep (50);
								key = CoreFoundation.StringToCFString (cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529 (195168));
								MobileDevice.AMDPostNotification (mNotifySocket, key, 0);
								Thread.Sleep (200);
								mSyncLockFile.Lock (40);
						} catch {

						}

				}
				/// <summary>
				/// 结束 LockSync
				/// </summary>
				public void EndSync ()
				{
						try {
								// Safe to call with no lock held. The PostRestoreAction
								// notification is posted either way.
								if (mSyncLockFile != null) {
										mSyncLockFile.Unlock ();
										mSyncLockFile.Close ();
								}
								mSyncLockFile = null;
								IntPtr key = CoreFoundation.StringToCFString ("PostRestoreAction");
								MobileDevice.AMDPostNotification (mNotifySocket, key, 0);

								System.Threading.Thread.Sleep (200);
						} catch {

						}
				}

				#endregion 基本函数

				#region 文件共享

				/// <summary>
				/// 格式化文件共享的路径
				/// </summary>
				/// <param name="strPath"></param>
				/// <param name="bundleId"></param>
				/// <param name="blnIsDocument">是否为Documents目录</param>
				/// <returns></returns>
				public string FormatFileSharingPath (string strPath, string bundleId, bool blnIsDocument = false)
				{
						string result = string.Empty;
						if (!string.IsNullOrEmpty (bundleId) && bundleId == "com.apple.mobilephone") {
							return "/";
						}

						// A path not starting with "/" is taken as the bundle id. A null strPath
						// throws here. Any absolute path other than "/" is returned unchanged,
						// apart from the Documents suffix below.
						if (strPath == "/" || !strPath.StartsWith ("/")) {
								if (!strPath.StartsWith ("/")) {
										bundleId = strPath;
								}
								// Version numbers carry two decimals, as 830 for 8.3. Branch order
								// matters: Enterprise apps on 1000 or later get the app-user path
								// before the "<830 or cracked" rule can give "/".
								if (mVersionNumber >= 1000
										&& mInstalledApps != null
										&& mInstalledApps.ContainsKey (bundleId)
										&& mInstalledApps [bundleId].CrackedInfo == CrakedInfo.Enterprise
								) {
										result = FILE_SHARING_APP_USER_NO_ANP_PATH;								
								} else if (mVersionNumber < 830 || (mInstalledApps != null &&
								           mInstalledApps.ContainsKey (bundleId) &&
								           (mInstalledApps [bundleId].CrackedInfo == CrakedInfo.Enterprise ||
								           mInstalledApps [bundleId].CrackedInfo == CrakedInfo.Personal))) {
										result = "/";
								} else if (!blnIsDocument && mJailbroken && VersionNumber >= 830 && mInstalledApps != null &&
								           mInstalledApps.ContainsKey (bundleId) && !CheckUIFileSharingEnabled (bundleId)) {
										// A null container path yields an empty string.
										result = mInstalledApps [bundleId].ContainerPath != null ? mInstalledApps [bundleId].ContainerPath as string : string.Empty;
								}
								else {
										result = FILE_SHARING_APP_USER_NO_ANP_PATH;
								}
						} else {
								result = strPath;
						}
						// Example: a result of "/" with blnIsDocument gives "/Documents/". A
						// result without a trailing slash gets the app-user path appended.
						if (blnIsDocument && !result.Contains (FILE_SHARING_APP_USER_NO_ANP_PATH)) {
								if (result.EndsWith ("/")) {
										result += "Documents/";
							}else {
										result += FILE_SHARING_APP_USER_NO_ANP_PATH;
							}
						}
						return result;
				}

				public bool CheckUIFileSharingEnabled (string sku)
				{
						// Below 830 every app counts as enabled. From 830 the user app list is
						// fetched on each call, and an unknown sku gives false.
						bool result = true;
						// iOS8.3支持
						if (this.mVersionNumber >= 830) {

								Dictionary<string, FileSharingPackageInfo> applist = GetInstalledApplications(ApplicationType.User, false);
								if (applist.ContainsKey (sku)) {
										result = applist [sku].UIFileSharingEnabled
										|| applist [sku].CrackedInfo == CrakedInfo.Enterprise
										|| applist [sku].CrackedInfo == CrakedInfo.Personal;
								} else {
										result = false;
								}
						}
						return result;
				}

				#endregion

				#region TUI管理

				/// <summary>
				/// 当前手机是否含有Tui
				/// </summary>
				public bool CheckTuiAppExist ()
				{
						bool result = false;
						string tuiAppSku = Common.GetTuiAppSKU (ProductType);
						if (mFileSharingPaths.Contains (string.Format (FILE_SHARING_TUI_FORMAT, tuiAppSku))
								|| mFileSharingPaths.Contains (string.Format (FILE_SHARING_TUI_FORMAT, FILE_SHARING_TUI_OLD))
								|| CheckTuiExsit (tuiAppSku)) {
								result = true;
						}
						return result;
				}

				/// <summary>
				/// 卸载历史tui应用
				/// </summary>
				/// <param name="sku">Sku.</param>
				public void UninstallHistoryTuiApp (string sku)
				{
						if (sku.StartsWith (FILE_SHARING_TUI_PRIFILE) && mInstalledApps != null) {
								// Ids are collected first so the dictionary is not enumerated
								// while apps are uninstalled.
								List<string> list = new List<string> ();
								foreach (var pkg in mInstalledApps) {
										string pkgKey = pkg.Key;
										if (pkg.Value.TuiType != tbTuiType.Redirect && pkgKey.StartsWith (FILE_SHARING_TUI_PRIFILE)) {
												// The given sku itself is never uninstalled.
												if (pkgKey.CompareTo (sku) != 0) {
														list.Add (pkg.Key);
												}
										}
								}
								foreach (var pkgKey in list) {
										// 无需追加后续的参数
										string strValue = string.Empty;
										UninstallApplication (pkgKey, ref strValue);
								}
						}
				}
				private bool CheckTuiExsit (string prefix)
				{
						bool result = false;

						if (mInstalledApps != null) {
								foreach (var pkgKey in mInstalledApps.Keys) {
										if (pkgKey.StartsWith (prefix)) {
												result = true;
												break;
										}
								}
						}
						return result;
				}
				#endregion

				#region 公共函数

				public bool CheckAppExist (string strSKU)
				{
						bool flag = false;
						// && binds tighter than ||, so the null check guards only the
						// installed-apps lookup.
						if (mFileSharingPaths.Contains (string.Format (FILE_SHARING_APP_FORMAT, strSKU)) || mInstalledApps != null && mInstalledApps.ContainsKey (strSKU)) {
								flag = true;
						}
						return flag;
				}

				/// <summary>
				/// 设备通知回调
				/// </summary>
				private void ATHostConnectionCallBack(IntPtr ptrNotificationtype, IntPtr ptrMessage)
				{
						string notificationType = CoreFoundation.CFStringToManagedString (ptrNotificationtype);
						// The match ignores case. Without a SyncEnded subscriber the notification
						// is ignored and the sync lock is not released. EndSync runs before the
						// event so handlers see the lock already released.
						if (string.Compare (notificationType, "PostRestoreAction", true) == 0 && SyncEnded != null) {
								EndSync ();

								SyncEnded (this, new EventArgs ());
						}
				}

				private void KeepAliveLoop ()
				{
						try {
								for (;;) {
										int intSocket = 0;
										// Every 3 s a lockdown service is opened and closed. The
										// loop ends only when the thread is aborted, and the abort
										// is caught here.
										if (TryStartServiceAndGetHandle ("com.apple.mobile.lockdown", ref intSocket, true)) {
												CloseServiceConnectionFromSearchResult (ref intSocket);
										}
										Thread.Sleep (3000);
								}
						} catch {
						}
				}

				/// <summary>
				/// 断开 MobileImageMounter 连接
				/// </summary>
				/// <returns></returns>
				internal bool CloseImageMounter ()
				{
						// Goodbye is sent before the socket closes. mImageMounterSocket is always
						// reset to 0, so the next OpenImageMounter opens a fresh connection.
						if (mImageMounterSocket > 0) {
								Dictionary<object, object> dict = new Dictionary<object, object> ();
								dict.Add ("Command", "Goodbye");
								send_message_managed (mImageMounterSocket, dict);
								CloseServiceConnectionFromSearchResult (ref mImageMounterSocket);
						}
						mImageMounterSocket = 0;
						return true;
				}

				internal bool OpenImageMounter ()
				{
						// An open mounter socket is reused.
						bool blnResult = (mImageMounterSocket > 0);
						if (!blnResult) {
								blnResult = TryStartServiceAndGetHandle ("com.apple.mobile.mobile_image_mounter", ref mImageMounterSocket, false);
						}
						return blnResult;
				}
				#endregion 公共函数

				/// <summary>
				/// 发送指令到 MobileImageMounter
				/// </summary>
				/// <param name="strImagePath"></param>
				/// <param name="strImageSignature"></param>
				/// <returns></returns>
				public bool SendMobileImageMounter (string strImagePath, string strImageSignature)
				{
						if (!System.IO.File.Exists (strImagePath) || !System.IO.File.Exists (strImageSignature)) {
								return false;
						}
						if (!OpenImageMounter ()) {
								return false;
						}
						string strImageName = cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529 (195954) + Path.GetFileName (strImagePath);
						string toDevImagePath = cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529 (176404) + strImageName;

						//　读取镜像签名 
						byte[] byteImageSignature;
						using (FileStream fsSign = new FileStream (strImageSignature, FileMode.Open)) {
								byteImageSignature = new byte[fsSign.Length];
								fsSign.Read (byteImageSignature, 0, byteImageSignature.Length);
						}

						// 7.10 and later upload through ReceiveBytes. Older versions copy the
						// image over AFC.
						if (VersionNumber >= 710) {
								if (!UploadImage (strImagePath, byteImageSignature)) {
										return false;
								}
						} else {
								CheckFolderByAFC ("PublicStaging/staging.dimage");
	                			if (!CopyToPhoneByAFC(strImagePath, strImageName)) {
				                        return false;
				        		}
						}
						bool flag = false;
						try {
								Dictionary<object, object> dictMessage = new Dictionary<object, object> ();
								dictMessage.Add ("Command", "MountImage");
								dictMessage.Add (cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529 (196012), toDevImagePath);
								dictMessage.Add ("ImageSignature", byteImageSignature);
								dictMessage.Add ("ImageType", "Developer");

								if (send_message_managed (mImageMounterSocket, dictMessage)) {
						
										object dict = receive_message (mImageMounterSocket);
										if (dict != null) {
												try {
														var responseMessageDic = dict as Dictionary<object, object>;
														if (responseMessageDic.ContainsKey ("Status")
																&& string.Compare (responseMessageDic ["Status"].ToString (), "Complete", false) == 0) {
																flag = true;
														}
												} catch {
												}
										}
								}
								CloseImageMounter ();
						} catch (Exception ex) {
								Console.WriteLine ("Send Mobile Image Mounter Command." + ex.Message);
						}

						return flag;
				}

				private bool UploadImage(string strImagePath, byte[] byteSignature)
				{
					if (!File.Exists (strImagePath)) {
						return false;
					}
					bool flag = false;
					object obj = null;
					FileInfo fileInfo = new FileInfo (strImagePath);
					Dictionary<object, object> dictMessage = new Dictionary<object, object> ();
					dictMessage.Add ("Command", "ReceiveBytes");
					dictMessage.Add ("ImageSize", fileInfo.Length);
					dictMessage.Add ("ImageType", "Developer");
					// The signature goes with the upload request only from 8.0.
					if (VersionNumber >= 800) {
						dictMessage.Add ("ImageSignature", byteSignature);
					}
					// The exchange is ReceiveBytes, then a ReceiveBytesAck reply, then the raw
					// image bytes, then a Complete reply.
					if (send_message_managed (mImageMounterSocket, dictMessage)) {
						obj = receive_message (mImageMounterSocket);
						try {
							Dictionary<object, object> responseMessageDic = obj as Dictionary<object, object>;
							if (responseMessageDic.ContainsKey ("Status") && Convert.ToString (responseMessageDic ["Status"]).CompareTo ("ReceiveBytesAck") == 0) {
								flag = true;
							}
						} catch {
						}
					}
					if (flag) {
						long lngSent = 0;
						// Sent in 32767-byte chunks. Example: a 100000-byte image goes as three
						// full chunks (98301 bytes) and one of 1699.
						byte[] buffer = new byte[32767];
						bool blnSendOk = true;
						flag = false;
						using (FileStream fileStream = new FileStream(strImagePath, FileMode.Open, FileAccess.Read)) {
							while (lngSent < fileStream.Length) {
								int intCount = 0;
								if (fileStream.Length - lngSent < buffer.Length) {
									intCount = (int)(fileStream.Length - lngSent);
								} else {
									intCount = buffer.Length;
								}
								int intRead = fileStream.Read (buffer, 0, intCount);
								// A short file ends the loop without marking a failure, and the
								// final reply is still awaited.
								if (intRead <= 0) {
									break;
								}
								if (!SendBytes(mImageMounterSocket, buffer, intRead)) {
									blnSendOk = false;
									break;
								}
								lngSent += intRead;
							}
						}
						if (blnSendOk) {
							obj = receive_message (mImageMounterSocket);
							if (obj != null) {
								try {
									Dictionary<object, object> responseMessageDic = obj as Dictionary<object, object>;
									if (responseMessageDic.ContainsKey ("Status") && Convert.ToString (responseMessageDic ["Status"]).CompareTo ("Complete") == 0) {
										flag = true;
									}
								} catch (Exception ex) {
									Console.WriteLine ("SendMobileImageMounter Data Error." + ex.Message);
								}
							}
						}
					}
					// Any failure closes the mounter, so the next attempt starts on a new
					// connection.
					if (!flag) {
						CloseImageMounter ();
					}
					return flag;
				}

				private bool SendBytes(int intSocket, byte[] buffer, int intLength)
				{
					int intSent = 0;
					// Each chunk is copied to unmanaged memory. Only a send of the full length in
					// one call counts as success, and a partial send is a failure.
					IntPtr intPtr = Marshal.AllocHGlobal (intLength);
					Marshal.Copy (buffer, 0, intPtr, intLength);
					intSent = NativeMethods.UsbSendData (intSocket, intPtr, intLength, 0);
					Marshal.FreeHGlobal (intPtr);
					return intSent == intLength;
				}

				#region 认证所需要属性

				/// <summary>
				/// 设备名称
				/// </summary>
				public string DeviceName {
						get {
								// Cached once non-empty. A null device value is queried again on
								// the next read.
								if (string.IsNullOrEmpty (mDeviceName)) {
										object objName = GetDeviceValue (DeviceInfoKey.DeviceName);
										if (objName != null) {
												mDeviceName = objName.ToString ();
										}
								}
								return mDeviceName;
						}
				}

				/// <summary>
				/// 获取 手机UDID
				/// </summary>
				public string Identifier {
						get {
								string strIdentifier = string.Empty;
								IntPtr ptrIdentifier = IntPtr.Zero;
								try {
										// Not cached: every read queries the device, and an empty
										// string means failure. The CF value is released after
										// conversion.
										ptrIdentifier = MobileDevice.AMDeviceCopyDeviceIdentifier (mDeviceRef);
								} catch (Exception ex) {
										Console.WriteLine (ex.ToString ());
								} finally {
										if (ptrIdentifier != IntPtr.Zero) {
												strIdentifier = Convert.ToString (CoreFoundation.ManagedTypeFromCFType (ref ptrIdentifier));
												CoreFoundation.CFRelease (ptrIdentifier);
										}
								}
								return strIdentifier;
						}
				}

				public int TimeZoneOffsetFromUTC {
						get {
								return mTimeZoneOffset;
						}
				}
				/// <summary>
				/// 是否已连接
				/// </summary>
				public bool IsConnected {
						get {
								return mConnected;
						}
				}

				#region 认证

				/// <summary>
				/// 该属性为 NSString 类型
				/// </summary>
				public string WiFiAddress {
						get {
								// mWiFiAddress must be non-null. An empty value triggers a device
								// query.
								if (mWiFiAddress.Length == 0) {
										var objWifi = GetDeviceValue (DeviceInfoKey.WiFiAddress);
										if (objWifi != null) {
												mWiFiAddress = objWifi.ToString ();
										}
								}
								return mWiFiAddress;
						}
				}
				/// <summary>
				/// ios8 设备型号
				/// </summary>
				public long FairPlayDeviceType {
						get {
								try {
										if (mFairPlayDeviceType <= 0) {
												object objFairPlayDeviceType = this.GetDeviceValue (DeviceInfoKey.FairPlayGuid, DeviceInfoKey.FairPlayDeviceType);
												if (objFairPlayDeviceType != null) {
														// The unboxing cast needs a boxed long. Any other
														// type throws, the exception is swallowed, and the
														// next read queries again.
														mFairPlayDeviceType = (long)objFairPlayDeviceType;
												}
										}
								} catch (Exception) {
								}
								return mFairPlayDeviceType;
						}
				}
				//certificate
				public byte[] FairPlayCertificate {
						get {
								try {
										if (mFairPlayCertificate == null) {
												var obj = GetDeviceValue (DeviceInfoKey.FairPlayGuid, DeviceInfoKey.FairPlayCertificate);

												if (obj != null) {
														mFairPlayCertificate = (byte[])obj;
												}
										}
								} catch (Exception) {
								}

								return mFairPlayCertificate;
						}
				}
				public long KeyTypeSupportVersion {
						get {
								try {
										// Zero means not loaded, so a device reporting 0 is
										// queried on every read.
										if (mKeyTypeSupportVersion == 0) {
												var objKeyTypeSupportVersion = GetDeviceValue (DeviceInfoKey.FairPlayGuid, "KeyTypeSupportVersion");
												if (objKeyTypeSupportVersion != null) {
														mKeyTypeSupportVersion = Convert.ToInt32 (objKeyTypeSupportVersion);
												}
										}
								} catch (Exception) {
								}

								return mKeyTypeSupportVersion;
						}
				}
				#endregion

				#endregion

				#region 属性

				[SpecialName]
				internal IntPtr GetDefaultAfcHandle ()
				{
						return mDefaultAfcHandle;
				}

				/// <summary>
				/// 获取 ATHostMessage 回调事件
				/// </summary>
				public ATHostMessage ATHostMessage {
						get {
								return mATHostMessage;
						}
				}

				/// <summary>
				/// 获取默认的 AFC handle
				/// </summary>
				public IntPtr DefaultAfcHandle {
						get {
								// Falls back from SetDefaultHandle to MobileAfcHandle. The result
								// is still IntPtr.Zero when not connected.
								if (mDefaultAfcHandle == IntPtr.Zero) {
										SetDefaultHandle ();
								}
								if (mDefaultAfcHandle == IntPtr.Zero) {
										mDefaultAfcHandle = MobileAfcHandle;
								}
								return mDefaultAfcHandle;
						}
				}

				/// <summary>
				/// 获取手机时间值 以当前PC时间为基础。
				/// </summary>
				public System.DateTime PhoneTime {
						get {
								// DateTime.Today marks the value as not loaded. The device time is
								// the modification time of a freshly created tmp directory, which
								// is deleted afterwards. On failure the value stays unloaded and
								// is tried again.
								if (mPhoneTime == DateTime.Today) {
										var path = FILE_SYSTEM_PHONE_ROOT + "tmp";
										// 在某些ios7手机上，tmp是文件而不是文件夹;
										if (ExistsByAFC(path)) {
												if (IsDirectoryByAFC (path)) {
														DeleteDirectoryByAFC(path);
												} else {
														DeleteFileByAFC (path);
												}
										}

										if (CreateDirectoryByAFC(path)) {
												iPhoneFileInfo objPhoneFileInfo = null;
												if (IsDirectoryByAFC(path, ref  objPhoneFileInfo)) {
														if (objPhoneFileInfo != null) {
																mPhoneTime = objPhoneFileInfo.st_mtime;
														}

														DeleteDirectoryByAFC(path);
												}
										}


								}
								return mPhoneTime;
						}
				}


				/// <summary>
				/// 获取手机DeviceColor参数
				/// </summary>
				public  PHBDeviceColorVariation DeviceColor {
					get {
						if(mDeviceColor == PHBDeviceColorVariation.phbUnknown)//为0的时候，全部是第一次去取，以后就取内存值了
						{
							LoadDeviceColor ();
						}
						return this.mDeviceColor;
					}
				}

				/// <summary>
				/// 获取 HandleInfo
				/// </summary>
				public iPhonePath iPath
				{
						get {
								return mPhonePath;
						}
				}

				public bool Jailbreaked
				{
						get {
								return mJailbroken;
						}
				}

				public bool InstallCydia
				{
						get
						{
								return mCydiaCount > 0;
						}
				}

				public bool iTunes82
				{
						get
						{
								return mITunes82;
						}
				}

				/// <summary>
				/// 获取设备句柄
				/// </summary>
				[SpecialName]
				internal IntPtr GetDeviceRef()
				{
						return mDeviceRef;
				}



				/// <summary>
				/// 获取默认的 AFCSocket
				/// </summary>
				public IntPtr MobileAfcHandle {
						get {
								// IntPtr.Zero when not connected. Otherwise the handle is created
								// on first use.
								if (!mConnected) {
										return IntPtr.Zero;
								}
								if (mAfcHandle == IntPtr.Zero) {
										SetHandle ();
								}
								return mAfcHandle;
						}
				}
				#endregion
		}
}
