/*
 * Installs an application package file on a connected device and passes progress to
 * caller-supplied handlers, alongside lazily cached device properties. The outer
 * InstallApplication overload calls the core overload and may retry it once. The core overload
 * stages the package in PublicStaging, first by a secure transfer and, if that fails, by unpacking
 * it over AFC, then starts an install service and asks it to install from the staged copy. The
 * native callbacks OnTransferProgress and OnInstallStatus receive the caller's handler as a
 * function pointer in their context argument and turn device plist messages into handler calls.
 * mTransferEvents links the transfer handler's pointer to its event args for the span of one
 * install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoreUtil;
using quameVik.CoreFoundation;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction
    {
		public string ProductType
		{
			get
			{
				// Only a non-empty cached value is returned as is, so an empty result is fetched
				// from the device again on the next read.
				if (string.IsNullOrEmpty(mProductType))
				{
					mProductType = Convert.ToString(GetDeviceValue(DeviceInfoKey.ProductType)) + string.Empty;
				}
				return mProductType;
			}
		}

		public string ProductVersion
		{
			get
			{
				if (string.IsNullOrEmpty(mProductVersion))
				{
					mProductVersion = Convert.ToString(GetDeviceValue(DeviceInfoKey.ProductVersion)) + string.Empty;
				}
				return mProductVersion;
			}
		}

		public string SerialNumber
		{
			get
			{
				if (string.IsNullOrEmpty(mSerialNumber))
				{
					mSerialNumber = Convert.ToString(GetDeviceValue(DeviceInfoKey.SerialNumber));
				}
				return mSerialNumber;
			}
		}

		public int VersionNumber
		{
			get
			{
				// This reads the mProductVersion field, not the ProductVersion property, so it
				// stays 0 until ProductVersion has been read once; a result of 0 is recomputed on
				// every read.
				if (mVersionNumber == 0 && !string.IsNullOrEmpty(mProductVersion))
				{
					mVersionNumber = mProductVersion.VersionToNumber();
				}
				return mVersionNumber;
			}
		}

        private IntPtr OnTransferProgress(IntPtr plist, IntPtr context)
		{
			try
			{
				// Only contexts registered by InstallApplication are handled, so a callback with
				// an unknown context is ignored.
				if (plist != IntPtr.Zero && context != IntPtr.Zero && mTransferEvents.ContainsKey(context))
				{
					DataTransferEventArgs eventArgs = mTransferEvents[context];
					// The context pointer is the function pointer of the caller's delegate. It
					// also serves as the key that InstallApplication stores in mTransferEvents.
					DataTransferEventHandler dataTransferEventHandler = Marshal.GetDelegateForFunctionPointer(context,
						typeof(DataTransferEventHandler)) as DataTransferEventHandler;

					Dictionary<object,object> plistDic = CoreFoundation.ManagedTypeFromCFType(ref plist) as Dictionary<object,object>;
					if (plistDic != null && plistDic.ContainsKey("PercentComplete"))
					{
						int percent = Convert.ToInt32(plistDic["PercentComplete"]);
						// TransSize starts at -1, so the first report reaches the handler even at
						// 0%, and later repeats of the same percent are dropped. For example,
						// reports of 0, 0 and 5 call the handler for 0 and 5 only.
						if (eventArgs.TransSize != percent)
						{
							Console.WriteLine("Transfer file:{0}%", percent);
							eventArgs.TransSize = percent;
							dataTransferEventHandler(eventArgs);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Transfer file:{0}%", ex.ToString());
			}
			// The native caller always gets IntPtr.Zero, and exceptions are written to the console
			// rather than thrown back into the native call.
			return IntPtr.Zero;
		}

		private IntPtr OnInstallStatus(IntPtr plist, IntPtr context)
		{
			try
			{
				if (plist != IntPtr.Zero && context != IntPtr.Zero)
				{
					TalkingStatusEventHandler talkingStatusEventHandler = Marshal.GetDelegateForFunctionPointer(context,
						typeof(TalkingStatusEventHandler)) as TalkingStatusEventHandler;
					Dictionary<object,object> plistDic = CoreFoundation.ManagedTypeFromCFType(ref plist) as Dictionary<object,object>;
					if (plistDic != null && plistDic.ContainsKey("PercentComplete"))
					{
						// A message with Status counts as progress, while one without Status but
						// with ErrorDescription is reported as Error at 0%. Messages without
						// PercentComplete are ignored altogether.
						if (plistDic.ContainsKey("Status"))
						{
							int percent = Convert.ToInt32(plistDic["PercentComplete"]);
							string status = plistDic["Status"].ToString();
							kApplicationStatus impStatus = kApplicationStatus.None;
							try
							{
								// A status string that names no kApplicationStatus member is
								// logged and sent on as None with its percent.
								impStatus = (kApplicationStatus)Enum.Parse(typeof(kApplicationStatus), status);
							}
							catch (Exception ex)
							{
								Common.LogException(ex.ToString());
							}
							// Complete is reported as 100% whatever percent the device sent.
							if (impStatus == kApplicationStatus.Complete)
							{
								percent = 100;
							}
							TalkingStatusEventArgs e = new TalkingStatusEventArgs(impStatus, percent, string.Empty);
							e.Command = "TransferApplication";
							talkingStatusEventHandler(e);
						}
						else if (plistDic.ContainsKey("ErrorDescription"))
						{
							Console.WriteLine(CoreFoundation.CreatePlistString(plistDic));
							Common.LogException(CoreFoundation.CreatePlistString(plistDic));
							talkingStatusEventHandler(new TalkingStatusEventArgs(kApplicationStatus.Error, 0,
								plistDic["ErrorDescription"].ToString()));
						}
					}
				}
			}
			catch
			{
			}
			return IntPtr.Zero;
		}
		private InstallFailureType InstallApplication(string path, InstallApplicationEventHandler installApplication, DataTransferEventHandler transFile, TalkingStatusEventHandler talkingStatus)
		{
			InstallFailureType result = InstallApplication(path, installApplication, transFile, talkingStatus, false);
			// The retry happens once, after half a second, when the first attempt failed for any
			// reason other than PackageOverdue and VersionNumber is at least 1000. Its result is
			// returned even if it also fails.
			if (result != InstallFailureType.PackageOverdue && result != InstallFailureType.None && VersionNumber >= 1000)
			{
				Utility.WaitSeconds(0.5);
				result = InstallApplication(path, installApplication, transFile, talkingStatus, false);
			}
			return result;
		}
		private InstallFailureType InstallApplication(string path, InstallApplicationEventHandler installApplication, DataTransferEventHandler transFile, TalkingStatusEventHandler talkingStatus,
			bool AppByEvents)
		{
			InstallFailureType result = InstallFailureType.None;
			IntPtr pPath = IntPtr.Zero;
			IntPtr pURL = IntPtr.Zero;
			IntPtr pRelativeURL = IntPtr.Zero;
			
			IntPtr pImagePath = IntPtr.Zero;
			IntPtr pUrlDic = IntPtr.Zero;
			IntPtr pTransFileFun = IntPtr.Zero;
			IntPtr pTalkingStatusFun = IntPtr.Zero;

			DeviceIntallApplicationCallBack callbackFun = null;
			DeviceIntallApplicationCallBack talkingFun = null;

			int iSocket = 0;
			int ret = 0;
			string remoteAppPath = string.Empty;
			try
			{
				if (!File.Exists(path))
				{
					result = InstallFailureType.FileNoExist;
					return result;
				}

				pPath = CoreFoundation.StringToCFString(path);
				pURL = CoreFoundation.CFURLCreateWithFileSystemPath(IntPtr.Zero, pPath, CoreFoundation.CFURLPathStyle.kCFURLPOSIXPathStyle, true);
				if (pURL == IntPtr.Zero)
				{
					result = InstallFailureType.PathIllegal;
					return result;
				}
				pImagePath = CoreFoundation.CFURLGetString(pURL);

				pRelativeURL = CoreFoundation.CFURLCreateWithString(IntPtr.Zero, pImagePath, IntPtr.Zero);

				pUrlDic = CoreFoundation.CFDictionaryCreateMutable(IntPtr.Zero, 2, CoreFoundation.kCFTypeDictionaryKeyCallBacks,
					CoreFoundation.kCFTypeDictionaryValueCallBacks);

				string pkgKey = "ImagePath";
				// The PackageType value is PackagePath when VersionNumber is at least 1030 and
				// ImagePath otherwise. The same dictionary goes to both the transfer call and the
				// install call.
				if (VersionNumber >= 1030)
				{
					pkgKey = "PackagePath";
				}

				CoreFoundation.CFDictionaryAddValue(pUrlDic, CoreFoundation.StringToCFString("PackageType"),
					CoreFoundation.StringToCFString(pkgKey));

				DataTransferEventArgs tEventArgs;
				// With no transfer handler, the callback stays null and its context stays zero, so
				// the secure transfer gets no progress callback. FileSize of 100 makes TransSize a
				// percentage.
				if (transFile != null)
				{
					tEventArgs = new DataTransferEventArgs(path);
					tEventArgs.FileSize = 100;
					tEventArgs.TransSize = -1;

					pTransFileFun = Marshal.GetFunctionPointerForDelegate(transFile);

					callbackFun = OnTransferProgress;
					// The delegate's function pointer is both the context given to the native
					// transfer call and the key OnTransferProgress looks up. The finally block
					// removes this entry.
					mTransferEvents[pTransFileFun] = tEventArgs;
				}

				remoteAppPath = "PublicStaging/" + Path.GetFileName(path);
                // AppByEvents picks the upload route and flips on each pass. Starting from false,
                // the first pass tries the secure transfer, and if it fails the next pass unpacks
                // over AFC. An install failure after the secure route runs the loop again on the
                // AFC route, and a failure after the AFC route ends the loop. Paths with the two
                // listed prefixes go to AFC straight away.
                while (true)
                {
                    // This clears any staged copy left from an earlier attempt before uploading.
                    DeleteDirectoryByAFC(remoteAppPath);
                    if (AppByEvents || path.StartsWith("iTunes_Control/Device", StringComparison.Ordinal) ||
                        path.StartsWith("/var/root/Media", StringComparison.OrdinalIgnoreCase))
                    {
                        AppByEvents = false;
                        DeleteDirectoryByAFC(remoteAppPath);
                        ret = UnzipFileToPhoneByAFC(path, remoteAppPath, transFile, false);
                        // A return of 1 from UnzipFileToPhoneByAFC is treated the same as 0, as
                        // success.
                        if (ret == 1)
                        {
                            ret = 0;
                        }
                    }
                    else
                    {
                        AppByEvents = true;
                        ret = MobileDevice.AMDeviceSecureTransferPath(mBackupAfcHandle, mDeviceRef, pURL, pUrlDic, callbackFun, pTransFileFun);
                        if (ret != 0)
                        {
                            continue;
                        }
                    }

                    // Only the AFC route reaches this check with a nonzero code, because a failed
                    // secure transfer continues the loop.
                    if (ret != 0)
                    {
                        result = InstallFailureType.UploadFail;
                        return result;
                    }

                    if (!TryStartServiceAndGetHandle(cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(182760), ref iSocket, false))
                    {
                        result = InstallFailureType.StartServerFail;
                        return result;
                    }

                    // On success, iSocket indexes mSocketInfos, and the finally block closes it
                    // when it is above 0.
                    IntPtr pInstallConnection = mSocketInfos[iSocket].Connection;
                    if (talkingStatus != null)
                    {
                        pTalkingStatusFun = Marshal.GetFunctionPointerForDelegate(talkingStatus);
                        talkingFun = OnInstallStatus;
                    }

                    if (installApplication != null)
                    {
                        installApplication(this, new InstallApplicationEventArgs(InstallapplicationProgress.OnInstall));
                    }

                    // The install reads pRelativeURL, built from pURL's string form. Status
                    // messages go to OnInstallStatus with the caller's handler pointer as context.
                    ret = MobileDevice.AMDeviceSecureInstallApplication(pInstallConnection, mDeviceRef, pRelativeURL, pUrlDic, talkingFun, pTalkingStatusFun);

                    // On success, result still holds None.
                    if (ret == 0)
                    {
                        InstallImageMounter(path);
                        return result;
                    }
                    if (!AppByEvents)
                    {
                        break;
                    }
                }
				// After the loop, the last nonzero code is mapped to a failure type, and any code
				// not listed becomes Unknow.
				if (ret == -402620392)
				{
					result = InstallFailureType.PackageOverdue;
				}
				else if (ret == -402636802 || ret == -402653126)
				{
					result = InstallFailureType.VerificationFailed;
				}
				else if (ret == -402620393)
				{
					result = InstallFailureType.InstallProhibited;
				}
				else if (ret == -402653056 || ret == -402620415)
				{
					result = InstallFailureType.DeviceTypeNotConform;
				}
				else if (ret != 0)
				{
					result = InstallFailureType.Unknow;
				}
            }
            catch (Exception ex)
            {
                // After an exception, a result that still reads None is reported as Unknow.
                if (result == InstallFailureType.None)
                {
                    result = InstallFailureType.Unknow;
                }
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(196394));
            }
			finally
			{
				// Cleanup runs on every exit, early returns included: the service connection, the
				// staging directory, the transfer entry, and the Core Foundation objects created
				// here. pImagePath is not released, because it comes from a Get call and is not
				// owned by this method.
				if (iSocket > 0)
				{
					CloseServiceConnectionFromSearchResult(ref iSocket);
				}

				DeleteDirectoryByAFC(remoteAppPath);
				if (mTransferEvents.ContainsKey(pTransFileFun))
				{
					mTransferEvents.Remove(pTransFileFun);
				}
				if (pUrlDic != IntPtr.Zero)
				{
					CoreFoundation.CFRelease(pUrlDic);
				}
				if (pRelativeURL != IntPtr.Zero)
				{
					CoreFoundation.CFRelease(pRelativeURL);
				}
				if (pURL != IntPtr.Zero)
				{
					CoreFoundation.CFRelease(pURL);
				}
				if (pPath != IntPtr.Zero)
				{
					CoreFoundation.CFRelease(pPath);
				}
			}
			return result;
		}
	}
}
