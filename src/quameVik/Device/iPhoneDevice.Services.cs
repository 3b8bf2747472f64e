/*
 * Starts lockdown services on a connected iOS device through MobileDevice calls and exchanges
 * property-list messages with them. TryStartServiceAndGetHandle is the common entry point: it
 * connects and opens a session only when needed, starts the named service, and undoes only the
 * connection and session it opened itself, leaving a port for the caller;
 * CloseServiceConnectionFromSearchResult shuts that port and zeroes it. The screenshot,
 * springboard, backup and installation-proxy ports can be held in fields, where a positive value
 * means open. Other calls open a port for one exchange and then close it. House-arrest connections
 * are cached per HouseArrestType and yield AFC handles. GetDeviceValue and SetDeviceValue use the
 * same connect-and-session pattern for single lockdown values.
 */
#region NameSpace, Using

using quameVik.CoreFoundation;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System;
using System.Collections.Generic;

using boolean = System.Boolean;
using MonoMac.CoreFoundation;

#endregion

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction
    {

        #region Method

        /// <summary>
        /// Returns true with intPort holding the started service's port. All work runs under
        /// mServiceLock, so concurrent starts never interleave their Connect, StartSession and
        /// Disconnect calls on the shared mDeviceRef. isSession is passed on to StartSession and
        /// also keeps a secure start out of mSocketInfos.
        /// </summary>
        private Boolean TryStartServiceAndGetHandle(String strServiceName, ref Int32 intPort, Boolean isSession = false)
        {
            Boolean result = false;
            Boolean blnConnectSuccess = false;
            Boolean blnSessioned = false;
            Boolean blnSessionReady = false;

            lock (mServiceLock)
            {
                // A positive port on entry counts as already started and returns true without
                // touching the device, so callers that want a fresh start must zero the port
                // first, as HouseArrestPtConnect does.
                if (intPort > 0)
                {
                    result = true;
                    Console.WriteLine("Start Service again, intPort : {0}, result : {1}", intPort, result);
                    return result;
                }

                kAMDError startSessionError = kAMDError.kAMDSuccess;
                Boolean blnTryAgain = false;

                // The loop runs at most twice. On a first StartSession failure it disconnects and
                // tries again, and blnTryAgain ends the loop after a second failure. For example,
                // an error on pass one leads to Disconnect and pass two; an error on pass two
                // breaks out with blnSessionReady false, and the error is printed below.
                while (true)
                {
                    if (!mIsLinked)
                    {
                        if (this.Connect() == kAMDError.kAMDSuccess)
                        {
                            // Records that this call made the connection, so only such a
                            // connection is closed at the end; a connection that already existed
                            // is left open.
                            blnConnectSuccess = true;
                        }
                        else
                        {
                            Console.WriteLine("[TryStartServiceAndGetHandle] not connected");
                            return result;
                        }
                    }

                    // With mSessionStarted already set, the existing session is used and, since
                    // blnSessioned stays false, it is not stopped here.
                    if (mSessionStarted)
                    {
                        blnSessionReady = true;
                        break;
                    }

                    startSessionError = this.StartSession(isSession);

                    if (startSessionError == kAMDError.kAMDSuccess)
                    {
                        blnSessioned = true;
                        blnSessionReady = true;
                        break;
                    }

                    if (blnTryAgain)
                    {
                        break;
                    }

                    // The retry disconnects first, and the next pass calls Connect only if
                    // mIsLinked is false by then.
                    this.Disconnect();

                    Console.WriteLine("StartSession fail, Try Again : " + startSessionError.ToString());
                    blnTryAgain = true;
                }

                if (blnSessionReady)
                {
                    // Receives the service connection object from the secure start, and the port
                    // is then read from it.
                    IntPtr handleOutput = IntPtr.Zero;

                    // When AMDeviceSecureStartService fails, this condition is false, so the AMDeviceStartService route
                    // below is tried as well and the service still gets a second way to start.
                    if (mSecureStartService && (kAMDError)MobileDevice.AMDeviceSecureStartService(mDeviceRef, CoreFoundation.StringToCFString(strServiceName),
                        IntPtr.Zero, ref handleOutput) == kAMDError.kAMDSuccess)
                    {
                        // A non-positive socket leaves result false even though the secure start
                        // succeeded. AMDeviceStartService is not tried in that case, because the
                        // else branch runs only when the whole secure condition is false.
                        intPort = MobileDevice.AMDServiceConnectionGetSocket(handleOutput);

                        if (intPort > 0)
                        {
                            // Only non-session starts are recorded in mSocketInfos, keyed by port,
                            // so CloseServiceConnectionFromSearchResult can drop the entry later.
                            if (!isSession)
                            {
                                ServiceConnectionPort scPort = new ServiceConnectionPort();
                                scPort.Connection = handleOutput;
                                // The secure I/O context is stored next to the connection, under
                                // the same port key.
                                scPort.SslContext = MobileDevice.AMDServiceConnectionGetSecureIOContext(handleOutput);
                                mSocketInfos[intPort] = scPort;
                            }
                            result = true;
                        }
                    }
                    else if ((kAMDError)MobileDevice.AMDeviceStartService(mDeviceRef, CoreFoundation.StringToCFString(strServiceName), ref intPort, IntPtr.Zero) == kAMDError.kAMDSuccess)
                    {
                        // AMDeviceStartService writes the port straight into intPort through its
                        // ref argument.
                        result = true;
                    }

                    // Only a session opened by this call is stopped; one that was already running
                    // stays open for its owner.
                    if (blnSessioned)
                    {
                        this.StopSession();
                    }
                }
                else
                {
                    Console.WriteLine("StartSession fail : " + startSessionError.ToString());
                }

                if (blnConnectSuccess)
                {
                    // Runs after StopSession, so the session is closed before the connection it
                    // runs on.
                    this.Disconnect();
                }
            }

            return result;
        }


        /// <summary>
        /// For a positive port, shuts the socket down and drops its mSocketInfos entry, returning
        /// the Shutdown result cast to kAMDError. A non-positive port makes no call and returns
        /// kAMDSuccess. intPort is set to 0 in every case, including a thrown exception, which is
        /// what lets a later TryStartServiceAndGetHandle start the service anew rather than reuse
        /// the old port.
        /// </summary>
        private kAMDError CloseServiceConnectionFromSearchResult(ref Int32 intPort)
        {
            kAMDError result = kAMDError.kAMDSuccess;
            if (intPort > 0)
            {
                try
                {
                    result = (kAMDError)NativeMethods.Shutdown(intPort, 2);
                    if (mSocketInfos.ContainsKey(intPort))
                    {
                        mSocketInfos.Remove(intPort);
                    }
                }
                catch (Exception ex)
                {
                    // If Shutdown throws, the mSocketInfos entry is left in place and the error
                    // only goes to the console, but the port is still zeroed below.
                    Console.WriteLine("CloseServiceConnectionFromSearchResult Error : " + ex.ToString());
                }
            }
            intPort = 0;
            return result;
        }

        /// <summary>
        /// Sends a three-item list on handleSc (command name, "GetMediaScreenshotTimeout", 100) and
        /// returns the single reply, or null when the send fails.
        /// </summary>
        internal Object ReceiveMessageWithTimeout(Int32 handleSc, int milliSecTimeout)
        {
            Object resultGet = null;

            List<Object> lstSend = new List<object>();
            lstSend.Add("GenerealAVCommand");
            lstSend.Add("GetMediaScreenshotTimeout");
            lstSend.Add(100);

            if (this.send_message_managed(handleSc, lstSend))
            {
                resultGet = this.receive_message(handleSc);
            }

            return resultGet;
        }

        public Boolean StartScreenshot()
        {
            // mScreenshotSocket stays open across screenshots; only a positive value skips the start.
            if (this.mScreenshotSocket > 0)
            {
                return true;
            }

            // The two reads below happen only right after a successful start, so a socket that is
            // reused skips them.
            Boolean result = TryStartServiceAndGetHandle("com.apple.mobile.screenshotrd", ref mScreenshotSocket);

            if (result)
            {
                // The first message on the new connection is read and discarded before any request
                // is sent, and then the timeout command is sent, with its reply also discarded.
                this.receive_message(mScreenshotSocket);

                this.ReceiveMessageWithTimeout(mScreenshotSocket, 100);
            }

            return result;

        }

        /// <summary>
        /// Requests one screenshot over mScreenshotSocket and decodes the returned bytes into an
        /// NSImage. It returns null when the start, the send or the reply fails, and exceptions are
        /// logged rather than thrown.
        /// </summary>
        public NSImage GetScreenshotImage()
        {
            NSImage image = null;

            // Both screenshot methods take mScreenshotLock, so requests and replies on the shared
            // mScreenshotSocket connection never interleave.
            lock (mScreenshotLock)
            {
                try
                {
                    if (StartScreenshot())
                    {
                        // The request is a two-item list: the command name, then a dictionary
                        // whose MessageType is ScreenShotRequest.
                        Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();
                        dictMsg.Add("MessageType", "ScreenShotRequest");

                        List<Object> lstSend = new List<object>();
                        lstSend.Add("GenerealAVCommand");
                        lstSend.Add(dictMsg);

                        if (this.send_message_managed(mScreenshotSocket, lstSend))
                        {
                            Object resultGet = this.receive_message(mScreenshotSocket);

                            if (resultGet != null)
                            {
                                // The reply is expected to be an array whose second element is a
                                // dictionary with the image bytes under "Data". A shorter array, a
                                // second element that is not a dictionary, or a missing key
                                // throws, and the catch below logs it and returns null.
                                Object[] screenshotResult = resultGet as Object[];
                                if (screenshotResult != null)
                                {
                                    Byte[] byteImage = (screenshotResult[1] as Dictionary<Object, Object>)["Data"] as Byte[];
                                    if (byteImage != null)
                                    {
                                        // The temporary NSData is created inside a local
                                        // autorelease pool that is drained when the using block
                                        // ends. The NSImage is built from it inside that pool.
                                        using (new NSAutoreleasePool())
                                        {
                                            NSData imgData = NSData.FromArray(byteImage);

                                            if (imgData != null)
                                            {
                                                image = new NSImage(imgData);
                                            }
                                        }
                                        byteImage = null;
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.StackTrace, "iPhoneDevice:GetScreenshotImage:");
                }
            }

            return image;
        }

        /// <summary>
        /// Performs the same exchange under the same lock as GetScreenshotImage, but returns the
        /// raw image bytes as NSData without decoding them and without an autorelease pool.
        /// Exceptions are logged under the GetScreenshotImage tag.
        /// </summary>
        public NSData GetScreenshotImageOfNSData()
        {
            NSData image = null;
            lock (mScreenshotLock)
            {
                try
                {
                    if (StartScreenshot())
                    {
                        Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();
                        dictMsg.Add("MessageType", "ScreenShotRequest");

                        List<Object> lstSend = new List<object>();
                        lstSend.Add("GenerealAVCommand");
                        lstSend.Add(dictMsg);

                        if (this.send_message_managed(mScreenshotSocket, lstSend))
                        {
                            Object resultGet = this.receive_message(mScreenshotSocket);

                            if (resultGet != null)
                            {
                                Object[] screenshotResult = resultGet as Object[];
                                if (screenshotResult != null)
                                {
                                    Byte[] byteImage = (screenshotResult[1] as Dictionary<Object, Object>)["Data"] as Byte[];
                                    if (byteImage != null)
                                    {
                                        image = NSData.FromArray(byteImage);
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.StackTrace, "iPhoneDevice:GetScreenshotImage:");
                }
            }

            return image;
        }

        /// <summary>
        /// Rebuilds a house-arrest connection for strBundleId in the caller's two handles. It
        /// closes the old ones, starts the service, sends a vend command, and reads replies until
        /// one reports completion. Only then does it open AFC over the house-arrest port. If any
        /// step fails, handleAfc stays zero.
        /// </summary>
        private void HouseArrestPtConnect(String strBundleId, ref Int32 handleHouseArrest, ref IntPtr handleAfc)
        {

            // close
            this.CloseAFCConnection(ref handleAfc, false);
            // Closing first also zeroes handleHouseArrest. TryStartServiceAndGetHandle returns
            // early on any positive port, so without this an old house-arrest port would be reused
            // instead of a new one being started. The AFC handle is closed with blnInclude false,
            // so mAfcConnections is not searched.
            this.CloseServiceConnectionFromSearchResult(ref handleHouseArrest);

            // If the start fails, the method returns with handleAfc already zeroed by the close
            // above.
            if (!this.TryStartServiceAndGetHandle("com.apple.mobile.house_arrest", ref handleHouseArrest))
            {
                return;
            }

            bool blnDone = false;

            try
            {
                // With both version values at 900, for example, an app listed as Personal gets
                // VendContainer, and an app missing from mInstalledApps gets VendDocuments.
                Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();

                // An Enterprise entry with mVersionNumber at 1000 or more gets VendDocuments, even
                // though the next branch would also match it. Below that, Enterprise or Personal
                // entries, or any app when VersionNumber is under 830, get VendContainer.
                // Everything else gets VendDocuments.
                if (this.mVersionNumber >= 1000 && mInstalledApps != null && mInstalledApps.ContainsKey(strBundleId) && mInstalledApps[strBundleId].CrackedInfo == CrakedInfo.Enterprise)
                {
                    dictMsg.Add("Command", "VendDocuments");

                }
                else if (this.VersionNumber < 830 || (mInstalledApps != null && mInstalledApps.ContainsKey(strBundleId)
                    && (mInstalledApps[strBundleId].CrackedInfo == CrakedInfo.Enterprise || mInstalledApps[strBundleId].CrackedInfo == CrakedInfo.Personal)))
                {
                    dictMsg.Add("Command", "VendContainer");
                }
                else
                {
                    dictMsg.Add("Command", "VendDocuments");
                }

                dictMsg.Add("Identifier", strBundleId);

                // Replies are read until one has a Status of "complete", compared
                // case-insensitively, or until a read returns null. An Error reply leaves blnDone
                // false but reading continues. A reply that is not a dictionary throws at the
                // cast, and the catch treats that as not done.
                if (this.send_message_managed(handleHouseArrest, dictMsg))
                {
                    IDictionary<Object, Object> dictResult = null;
                    // loop
                    do
                    {
                        dictResult = (Dictionary<Object, Object>)this.receive_message(handleHouseArrest);
                        if (dictResult != null)
                        {
                            if (dictResult.ContainsKey("Status"))
                            {
                                if (dictResult["Status"].ToString().ToLowerInvariant().Equals("complete"))
                                {
                                    blnDone = true;
                                    break;
                                }
                            }
                            else if (dictResult.ContainsKey("Error"))
                            {
                                // not complete.
                                blnDone = false;
                            }
                        }
                    } while (dictResult != null);
                }

            }
            catch
            {
                blnDone = false;
            }


            if (blnDone)
            {
                // AFC is opened on the house-arrest port only after the vend command has reported
                // completion.
                handleAfc = this.OpenAFCConnection(handleHouseArrest, false);
            }

        }

        /// <summary>
        /// Returns an AFC handle for bundleId from mServiceConnections, which holds one
        /// HouseArrestInfo per type. A new bundle on the same type replaces the old connection. For
        /// example, asking for bundle A and then bundle B with type None closes A's handles and
        /// vends B. The method reconnects when the bundle differs, the handle is zero, or
        /// blnRefresh is set, and returns IntPtr.Zero if the connection fails.
        /// </summary>
        public IntPtr GetAfcByFileSharing(String bundleId, HouseArrestType type = HouseArrestType.None, Boolean blnRefresh = false)
        {
            HouseArrestInfo info = null;

            if (mServiceConnections.ContainsKey(type))
            {
                info = mServiceConnections[type];
                if (info.BundleId != bundleId || info.AfcHandle == IntPtr.Zero || blnRefresh)
                {
                    // The bundle is recorded before connecting, so a failed attempt leaves the new
                    // bundle with a zero AfcHandle, and the next call retries because of that zero
                    // handle.
                    info.BundleId = bundleId;
                    // The cached entry's fields are passed by ref, so HouseArrestPtConnect updates
                    // the stored entry directly.
                    HouseArrestPtConnect(bundleId, ref info.Socket, ref info.AfcHandle);
                }
            }
            else
            {
                // The new entry is stored before connecting, so a failed first connect leaves a
                // cached entry with a zero AfcHandle that the next call retries.
                info = new HouseArrestInfo();
                info.BundleId = bundleId;
                mServiceConnections[type] = info;

                HouseArrestPtConnect(bundleId, ref info.Socket, ref info.AfcHandle);
            }
            return info.AfcHandle;
        }

        /// <summary>
        /// Sends dictMsg on handleSc and turns the stream of progress replies into a
        /// kApplicationStatus, reporting each step to statusCallback when one is given. The loop
        /// ends on a null read, a cancel from the callback, a BrokenPipe status or an Error reply;
        /// a Complete status does not end it by itself. The value returned is the last status that
        /// parsed, or Error. pIntStatus and pStrError are written only on an Error reply.
        /// </summary>
        private kApplicationStatus GetApplicationStatus(String strBundleId, Int32 handleSc, Dictionary<Object, Object> dictMsg, TalkingStatusEventHandler statusCallback, ref Int64 pIntStatus, ref String pStrError)
        {
            kApplicationStatus result = kApplicationStatus.None;
            try
            {
                // The Command value is passed to each status event as the operation name, and it
                // stays empty when dictMsg has no Command.
                String operation = String.Empty;

                if (dictMsg.ContainsKey("Command"))
                {
                    operation = Convert.ToString(dictMsg["Command"]);
                }

                if (this.send_message_managed(handleSc, dictMsg))
                {
                    Dictionary<Object, Object> dictResult = null;
                    // loop
                    do
                    {
                        dictResult = this.receive_message(handleSc) as Dictionary<Object, Object>;
                        if (dictResult != null)
                        {
                            Int32 intPercentComplete = 0;
                            if (dictResult.ContainsKey("PercentComplete"))
                            {
                                // Percent is reset to 0 for each reply that lacks PercentComplete.
                                intPercentComplete = Convert.ToInt32(dictResult["PercentComplete"]);
                            }
                            if (dictResult.ContainsKey("Status"))
                            {
                                String strStatus = dictResult["Status"].ToString();
                                try
                                {
                                    // A status string that is not a kApplicationStatus name keeps
                                    // the previous result and is only printed.
                                    result = (kApplicationStatus)Enum.Parse(typeof(kApplicationStatus), strStatus);
                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("CommandTalk : " + strStatus);
                                }

                                if (result == kApplicationStatus.Complete)
                                {
                                    // Complete always reports 100 percent, whatever
                                    // PercentComplete said.
                                    intPercentComplete = 100;
                                }

                                if (statusCallback != null)
                                {
                                    TalkingStatusEventArgs eStatus = new TalkingStatusEventArgs(strBundleId, result, intPercentComplete, String.Empty, operation);

                                    statusCallback(eStatus);

                                    // Setting Cancel in the callback stops reading, and result
                                    // keeps the last parsed status.
                                    if (eStatus.Cancel)
                                    {
                                        break;
                                    }
                                }
                                if (strStatus == "BrokenPipe")
                                {
                                    break;
                                }
                            }
                            else if (dictResult.ContainsKey("Error"))
                            {
                                Common.LogException(CoreFoundation.CreatePlistString(dictResult));

                                // pIntStatus is left unchanged when the reply has no ErrorNumber.
                                // ApplicationVerificationFailed is turned into
                                // DeviceOSVersionTooLow, and the callback gets a separate error
                                // event with 0 percent.
                                pStrError = dictResult["Error"].ToString();
                                result = kApplicationStatus.Error;

                                if (dictResult.ContainsKey("ErrorNumber"))
                                {
                                    pIntStatus = Convert.ToInt64(dictResult["ErrorNumber"]);
                                }

                                if (pStrError != null)
                                {
                                    if (pStrError == "ApplicationVerificationFailed")
                                    {
                                        result = kApplicationStatus.DeviceOSVersionTooLow;
                                    }
                                }

                                if (statusCallback != null)
                                {
                                    statusCallback(new TalkingStatusEventArgs(kApplicationStatus.Error, 0, pStrError));
                                }
                                break;
                            }

                        }

                    } while (dictResult != null);
                }
            }
            catch (Exception exTalk)
            {
                // An exception, such as a failed Convert on a progress value, ends the exchange
                // with result holding the last status reached.
                Console.WriteLine("CommandTalk : " + exTalk.Message);
                Common.LogException(exTalk.ToString(), "CommandTalk");
            }

            return result;
        }

        public Boolean RemoveArchive(String bundleId)
        {
            // Same as the overload below, with no progress callback.
            return this.RemoveArchive(bundleId, null);
        }

        /// <summary>
        /// Opens its own installation_proxy port, runs RemoveArchive through GetApplicationStatus
        /// and closes the port. It returns true only when the final status is Complete. Events
        /// passed to statusCallback carry an empty bundle ID, because String.Empty is passed in
        /// place of bundleId.
        /// </summary>
        public Boolean RemoveArchive(String bundleId, TalkingStatusEventHandler statusCallback)
        {
            Boolean result = false;
            Int64 status = 0;
            String strErrorMessage = String.Empty;
            Int32 portMobileInstallation = 0;

            if (!this.TryStartServiceAndGetHandle("com.apple.mobile.installation_proxy", ref portMobileInstallation))
            {
                return result;
            }

            try
            {
                Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();
                dictMsg.Add("Command", "RemoveArchive");
                dictMsg.Add("ApplicationIdentifier", bundleId);

                kApplicationStatus processStatus = kApplicationStatus.None;

                processStatus = this.GetApplicationStatus(String.Empty, portMobileInstallation, dictMsg, statusCallback, ref status, ref strErrorMessage);
                result = processStatus == kApplicationStatus.Complete;
            }
            catch (Exception)
            {

            }



            // Runs whether or not the exchange threw, because the catch above swallows exceptions,
            // so the local port is always zeroed.
            this.CloseServiceConnectionFromSearchResult(ref portMobileInstallation);

            return result;
        }

        /// <summary>
        /// Opens its own installation_proxy port, sends LookupArchives, and returns the
        /// LookupResult dictionary from the first reply whose Status is "complete". It returns null
        /// if the start fails, no such reply arrives before a null read, or anything throws. The
        /// port is closed before returning in every case except a failed start.
        /// </summary>
        public Dictionary<Object, Object> LookupArchive()
        {
            Dictionary<Object, Object> result = null;
            Int32 portMobileInstallation = 0;

            if (!this.TryStartServiceAndGetHandle("com.apple.mobile.installation_proxy", ref portMobileInstallation))
            {
                return result;
            }

            try
            {
                Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();
                dictMsg.Add("Command", "LookupArchives");

                if (this.send_message_managed(portMobileInstallation, dictMsg))
                {
                    IDictionary<Object, Object> dictResult = null;
                    // loop
                    do
                    {
                        dictResult = (Dictionary<Object, Object>)this.receive_message(portMobileInstallation);
                        if (dictResult != null)
                        {
                            Int32 intPercentComplete = 0;
                            if (dictResult.ContainsKey("PercentComplete"))
                            {
                                intPercentComplete = Convert.ToInt32(dictResult["PercentComplete"]);
                            }
                            if (dictResult.ContainsKey("Status"))
                            {
                                if (dictResult["Status"].ToString().ToLower() == "complete")
                                {
                                    result = (Dictionary<Object, Object>)dictResult["LookupResult"];
                                    break;
                                }
                            }


                        }
                    } while (dictResult != null);
                }
            }
            catch (Exception)
            {

            }

            this.CloseServiceConnectionFromSearchResult(ref portMobileInstallation);
            return result;
        }

        /// <summary>
        /// Holds the springboardservices port in mSpringboardSocket until CloseSpringboardservices
        /// is called. GetIconPNGImageData and GetInterfaceOrientation borrow this port when it is
        /// positive.
        /// </summary>
        public Boolean StartSpringboardservices()
        {
            if (this.mSpringboardSocket > 0)
            {
                return true;
            }
            return this.TryStartServiceAndGetHandle("com.apple.springboardservices", ref mSpringboardSocket);
        }

        public void CloseSpringboardservices()
        {
            // Zeroes mSpringboardSocket, so the next StartSpringboardservices opens a new port.
            this.CloseServiceConnectionFromSearchResult(ref mSpringboardSocket);
        }

        /// <summary>
        /// Uses the open mSpringboardSocket when it is positive. Otherwise it opens a temporary
        /// springboardservices port for this one exchange and closes it afterward. It returns null
        /// when no port can be opened, the reply has no pngIconData bytes, or anything throws.
        /// </summary>
        public NSData GetIconPNGImageData(String bundleId)
        {
            NSData imageData = null;
            try
            {
                Boolean blnTryOpen = false;
                Int32 intPort = this.mSpringboardSocket;

                if (intPort <= 0)
                {
                    if (this.TryStartServiceAndGetHandle("com.apple.springboardservices", ref intPort))
                    {
                        blnTryOpen = true;
                    }
                    else
                    {
                        return null;
                    }
                }

                Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();
                // Springboard commands use lowercase "command" and "bundleId" keys, unlike the
                // "Command" key sent to the installation proxy and house arrest.
                dictMsg.Add("command", "getIconPNGData");
                dictMsg.Add("bundleId", bundleId);

                if (this.send_message_managed(intPort, dictMsg))
                {
                    Dictionary<Object, Object> dictResult = this.receive_message(intPort) as Dictionary<Object, Object>;
                    if (dictResult != null && dictResult.ContainsKey("pngIconData"))
                    {
                        Byte[] pngData = dictResult["pngIconData"] as Byte[];
                        if (pngData != null)
                        {
                            imageData = NSData.FromArray(pngData);
                        }
                    }
                }

                if (blnTryOpen)
                {
                    // Only a port opened by this call is closed; a borrowed mSpringboardSocket
                    // stays open.
                    this.CloseServiceConnectionFromSearchResult(ref intPort);
                }
            }
            catch
            {

            }

            return imageData;
        }


        /// <summary>
        /// Borrows or temporarily opens a springboardservices port in the same way as
        /// GetIconPNGImageData and returns the reported interface orientation. It returns -1 when
        /// the start or send fails, or when the value is missing or not boxed exactly as Int32; an
        /// Int64 value, for example, also gives -1.
        /// </summary>
        public Int32 GetInterfaceOrientation()
        {
            Int32 result = -1;
            Boolean blnTryOpen = false;
            Int32 intPort = this.mSpringboardSocket;

            if (intPort <= 0)
            {
                if (this.TryStartServiceAndGetHandle("com.apple.springboardservices", ref intPort))
                {
                    blnTryOpen = true;
                }
                else
                {
                    return result;
                }
            }


            Dictionary<Object, Object> dictMsg = new Dictionary<object, object>();
            dictMsg.Add("command", "getInterfaceOrientation");

            if (this.send_message_managed(intPort, dictMsg))
            {
                Dictionary<Object, Object> dictResult = this.receive_message(intPort) as Dictionary<Object, Object>;

                Object retVal = null;
                if (dictResult != null)
                {
                    dictResult.TryGetValue("interfaceOrientation", out retVal);
                }

                if (retVal != null && retVal.GetType() == typeof(Int32))
                {
                    result = Convert.ToInt32(retVal);
                }
            }

            if (blnTryOpen)
            {

                this.CloseServiceConnectionFromSearchResult(ref intPort);
            }
            return result;
        }


        public Boolean IsLivePhotoDevice
        {
            get
            {
                // Computed once; mLivePhotoChecked marks mLivePhoto as settled for later reads.
                if (!this.mLivePhotoChecked)
                {
                    // The character at index 6 is read as a digit: "iPhone8,1" gives "8", and 8 >
                    // 7 gives true. "iPhone10,1" gives "1", so it falls through to the version
                    // check.
                    if (ProductType.Contains("iPhone") && Convert.ToInt32(ProductType.Substring(6, 1)) > 7)
                    {
                        mLivePhoto = true;
                    }
                    else if (this.VersionNumber >= 910)
                    {
                        mLivePhoto = true;
                    }

                    this.mLivePhotoChecked = true;
                }

                return mLivePhoto;
            }
        }

        public Object GetDeviceValue(DeviceInfoKey key)
        {
            // Passes a null domain.
            return this.GetDeviceValue(null, key);
        }

        public Object GetDeviceValue(String domain, DeviceInfoKey key)
        {
            // The enum member's name is used as the key string.
            return this.GetDeviceValue(domain, key.ToString());
        }

        /// <summary>
        /// Reads one lockdown value with AMDeviceCopyValue. It connects and starts a session only
        /// if they are not already present and undoes only what it opened. It returns null when the
        /// connection fails or anything throws. If the session cannot start, no value is read, but
        /// a connection opened here is still closed. TryInstallationProxyOpen calls it with both
        /// domain and key null.
        /// </summary>
        public Object GetDeviceValue(String domain, String key)
        {
            Object result = null;
            try
            {
                Boolean blnTryConnect = false;
                Boolean blnTrySession = false;
                Boolean blnSessionReady = true;
                if (!this.mIsLinked)
                {
                    if (this.Connect() == kAMDError.kAMDSuccess)
                    {
                        blnTryConnect = true;
                    }
                    else
                    {
                        return result;
                    }
                }

                if (!this.mSessionStarted)
                {
                    if (this.StartSession(false) == kAMDError.kAMDSuccess)
                    {
                        blnTrySession = true;
                    }
                    else
                    {
                        blnSessionReady = false;
                    }
                }

                if (blnSessionReady)
                {
                    result = MobileDevice.AMDeviceCopyValue(mDeviceRef, domain, key);


                    if (blnTrySession)
                    {
                        this.StopSession();
                    }
                }

                if (blnTryConnect)
                {
                    this.Disconnect();
                }
            }
            catch
            {

            }


            return result;
        }

        /// <summary>
        /// Writes one lockdown value with AMDeviceSetValue, using the same connect-and-session
        /// pattern as GetDeviceValue. It returns false when the connection or session fails or
        /// anything throws.
        /// </summary>
        public Boolean SetDeviceValue(String strDomain, String strKey, Object objValue)
        {
            Boolean result = false;
            try
            {
                Boolean blnTryConnect = false;
                Boolean blnTrySession = false;
                Boolean blnSessionReady = true;
                if (!this.mIsLinked)
                {
                    if (this.Connect() == kAMDError.kAMDSuccess)
                    {
                        blnTryConnect = true;
                    }
                    else
                    {
                        return result;
                    }
                }

                if (!this.mSessionStarted)
                {
                    if (this.StartSession(false) == kAMDError.kAMDSuccess)
                    {
                        blnTrySession = true;
                    }
                    else
                    {
                        blnSessionReady = false;
                    }
                }

                if (blnSessionReady)
                {
                    result = MobileDevice.AMDeviceSetValue(this.mDeviceRef, strDomain, strKey, objValue);


                    if (blnTrySession)
                    {
                        this.StopSession();
                    }
                }

                if (blnTryConnect)
                {
                    this.Disconnect();
                }
            }
            catch
            {

            }

            return result;

        }

        private void TryMobileBackupOpen()
        {
            // Opens com.apple.mobilebackup and its AFC connection together; a positive mBackupSocket
            // skips both.
            if (mBackupSocket <= 0)
            {
                if (TryStartServiceAndGetHandle("com.apple.mobilebackup", ref mBackupSocket))
                {
                    // If the AFC open fails, mBackupSocket still stays positive, so later calls
                    // retry neither step.
                    mBackupAfcHandle = OpenAFCConnection(mBackupSocket, true);
                }
            }
        }

        /// <summary>
        /// Returns at once while mInstallProxySocket is positive. Otherwise it tries to start the
        /// installation proxy and its AFC connection, and sets mInstallProxyAfcOpen and
        /// mRestoreMode to match.
        /// </summary>
        private void TryInstallationProxyOpen()
        {
            if (mInstallProxySocket > 0)
            {
                return;
            }

            // Leaves springboardservices open in mSpringboardSocket. mDeviceKeys is filled from GetDeviceValue
            // only when that returns a value.
            if (this.StartSpringboardservices())
            {
                Object deviceKeys = this.GetDeviceValue((string)null, (string)null);
                if (deviceKeys != null)
                {
                    mDeviceKeys = CoreFoundation.CreatePlistString(deviceKeys);
                }
            }

            if (TryStartServiceAndGetHandle("com.apple.mobile.installation_proxy", ref mInstallProxySocket))
            {
                mInstallProxyAfcOpen = true;
                mRestoreMode = 1;
                // mInstallProxyAfcOpen is set to true before the AFC open, whatever
                // OpenAFCConnection returns.
                mInstallProxyAfcHandle = OpenAFCConnection(mInstallProxySocket, true);

            }
            else
            {
                // On failure, mRestoreMode depends on whether the mDeviceKeys text contains
                // "iPhone3,1"; on success it is always 1.
                mInstallProxyAfcOpen = false;

                // mDeviceKeys may hold text from an earlier call here, because it is overwritten
                // only when a value was read above.
                if (this.mDeviceKeys.Contains("iPhone3,1"))
                {
                    mRestoreMode = 1;
                }
                else
                {
                    mRestoreMode = 0;
                }
            }
        }

        /// <summary>
        /// Closes a non-zero AFC handle and zeroes the caller's variable; a zero handle does
        /// nothing. If the close throws, the error is printed, the mAfcConnections entry is kept,
        /// and the handle is still zeroed.
        /// </summary>
        public void CloseAFCConnection(ref IntPtr afcHandle, Boolean blnInclude = true)
        {
            if (afcHandle != IntPtr.Zero)
            {
                try
                {
                    MobileDevice.AFCConnectionClose(afcHandle);

                    // With blnInclude false the handle is closed but its mAfcConnections entry, if any,
                    // is kept. Only an entry with a positive key is removed.
                    if (blnInclude)
                    {
                        Int32 key = 0;
                        // The scan is linear and stops at the first entry whose value is this
                        // handle.
                        foreach (KeyValuePair<Int32, IntPtr> item in mAfcConnections)
                        {
                            if (item.Value == afcHandle)
                            {
                                key = item.Key;
                                break;
                            }
                        }

                        if (key > 0)
                        {
                            mAfcConnections.Remove(key);
                        }
                    }
                }

                catch (Exception ex)
                {
                    Console.WriteLine("CloseAFCConnection Error : " + ex.Message);
                }

                afcHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Links to mDeviceRef with AMDeviceConnect. If that call throws, the exception is printed
        /// and the initial kAMDSuccess is returned with mIsLinked still false.
        /// </summary>
        public kAMDError Connect()
        {
            kAMDError result = kAMDError.kAMDSuccess;
            try
            {
                // When already connected, returns kAMDSuccess without calling AMDeviceConnect.
                // mIsLinked is set only on success.
                if (!mIsLinked)
                {
                    result = MobileDevice.AMDeviceConnect(mDeviceRef);

                    if (result == kAMDError.kAMDSuccess)
                    {
                        mIsLinked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Stores the device handle and capability flags, retains the handle, and then calls
        /// connectiPhone, so connectiPhone already sees the new flags. mSecureStartService decides
        /// whether TryStartServiceAndGetHandle tries the secure route first.
        /// </summary>
        internal void SetDevice(IntPtr deviceHandle, Boolean isUDID, Boolean supportStartService, ConnectMode cMode, Boolean supportIconPNGData)
        {
            this.mDeviceRef = deviceHandle;
            // Cleared so that a newly set device handle does not carry over mSessionStarted from the
            // previous one.
            this.mSessionStarted = false;
            this.mHasFileInfoOpen = isUDID;
            this.mSecureStartService = supportStartService;
            this.mSupportIconPNGData = supportIconPNGData;
            this.mConnectMode = cMode;

            // Retains the stored device reference for as long as this object keeps it.
            MobileDevice.AMDeviceRetain(this.mDeviceRef);

            this.connectiPhone();
        }

        /// <summary>
        /// Returns true for VersionNumber below 700 without asking the device. Otherwise it reads
        /// EnableWifiDebugging from the wireless_lockdown domain through GetDeviceValue and
        /// converts it to a Boolean. A missing or empty value gives false, and a value
        /// Convert.ToBoolean cannot read throws inside the try and also gives false.
        /// </summary>
        private Boolean SupportScreenshot()
        {
            Boolean result = false;
            if (VersionNumber < 700)
            {
                result = true;
            }
            else
            {
                try
                {
                    Object value = this.GetDeviceValue("com.apple.mobile.wireless_lockdown", "EnableWifiDebugging");
                    if (value != null && !String.IsNullOrEmpty(value.ToString()))
                    {
                        result = Convert.ToBoolean(value);
                    }
                }
                catch { }
            }
            return result;
        }

        #endregion
    }
}
