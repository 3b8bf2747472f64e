/*
 * Wraps one open file on the device's AFC service as a System.IO.Stream. The constructor is
 * private, so instances come only from the static Open methods. They map FileAccess to an AFC
 * mode, marshal the path as UTF-8 onto the unmanaged heap, and keep the AFC connection and file
 * handle pair. Every stream operation passes that pair to a MobileDevice call. Close releases the
 * file handle.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using Mono.Unix;
using quameVik.Device;
using FileMode = quameVik.Device.AfcFileMode;

namespace quameVik.Device
{
	public partial class iPhoneFile : System.IO.Stream
	{
		IntPtr m_afcHandle = IntPtr.Zero;
		iPhoneDevice m_idevice = null;
		/// <summary>
		/// Zero marks a closed file. Close resets it, so a repeated Close or Dispose does not close
		/// the handle again.
		/// </summary>
		long m_fileHandle = 0;
		string m_path = string.Empty;
		FileMode m_mode = 0;

		private iPhoneFile (iPhoneDevice phone, IntPtr afcHandle, long handle, FileMode mode, string strPath)
		{
			m_idevice = phone;
			m_mode = mode;
			m_fileHandle = handle;
			m_afcHandle = afcHandle;
			m_path = strPath;
		}

		#region Stream Methodsk

		public override void Close()
		{
			if (m_fileHandle != 0)
			{
				MobileDevice.AFCFileRefClose(m_afcHandle, m_fileHandle);
				m_fileHandle = 0;
			}
		}

		protected override void Dispose (bool disposing)
		{
			// Only an explicit dispose closes the handle. The finalizer path leaves it untouched.
			if (disposing)
				Close ();
			base.Dispose (disposing);
		}

		public override void Flush()
		{
			MobileDevice.AFCFlushData(m_afcHandle, m_fileHandle);
		}

		public iPhoneFileInfo GetFileInfo()
		{
			return m_idevice.GetFileInfo(m_afcHandle, m_path);
		}

		/// <summary>
		/// Makes up to tries attempts and sleeps 250 ms after each failure. For example, tries 4
		/// with every attempt failing waits 1000 ms. It returns without reporting whether the lock
		/// was obtained, and tries 0 makes no attempt.
		/// </summary>
		public void Lock(int tries)
		{
			for (int i = 0; i < tries; i++)
			{
				int num = (int)MobileDevice.AFCFileRefLock(m_afcHandle, m_fileHandle);
				if (num == 0) {
					break;
				} else {
					Thread.Sleep (250);
				}
			}
		}

		public static iPhoneFile Open(iPhoneDevice phone, System.IntPtr afcHandle, string path, System.IO.FileAccess openmode)
		{
            iPhoneFile ret = null;
			long handle = 0;
                FileMode fMode = 0;
                // Any value outside the three FileAccess members leaves fMode at 0.
                switch (openmode)
                {
                    case FileAccess.Read:
                        fMode = FileMode.Read;
                        break;
                    case FileAccess.ReadWrite: 
                        fMode = FileMode.ReadWrite;
                        break;
                    case FileAccess.Write: 
                        fMode = FileMode.Write;
                        break;
                        
                }
			try
			{
				IntPtr pathPtr = Mono.Unix.UnixMarshal.StringToHeap (path, System.Text.Encoding.UTF8);
                  kAMDError result = MobileDevice.AFCFileRefOpen(afcHandle, pathPtr, (int) fMode, 
					0, ref handle);
				// The native copy of the path is freed right after the open call, because AFC
				// needs it only during that call.
				UnixMarshal.FreeHeap (pathPtr);
				if (result != kAMDError.kAMDSuccess)
				{
					// Failure is logged and null is returned, not thrown, so callers of Open,
					// OpenRead and OpenWrite must check for null.
					System.Console.WriteLine(Localizer.GetString("ERR_OPEN_FILE"), result, path);
				}
                else
                {
                    ret = new  iPhoneFile(phone, afcHandle, handle, fMode, path);
                }
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine (Localizer.GetString("ERR_OPEN_FILE1"), ex.ToString ());
			}
			return ret;
		}

		public static iPhoneFile OpenByAFC (iPhoneDevice phone, string path, System.IO.FileAccess openmode)
		{
			long handle = 0;
			FileMode mode = 0;
			// Unlike Open, ReadWrite maps to Read here, so the resulting stream reports CanWrite
			// false.
			if (openmode == FileAccess.Read || openmode == FileAccess.ReadWrite)
				mode = FileMode.Read;
			else if (openmode == FileAccess.Write)
				mode = FileMode.Write;
			else
				throw new System.NotImplementedException (Localizer.GetString("ERR_OPEN_FILE2"));
			IntPtr afcHandle = IntPtr.Zero; 
            IntPtr pathPtr = IntPtr.Zero; 

			kAMDError res = kAMDError.kAMDUndefinedError;
			try {
				afcHandle = phone.MobileAfcHandle;
				pathPtr = Mono.Unix.UnixMarshal.StringToHeap (path, System.Text.Encoding.UTF8);
				res = MobileDevice.AFCFileRefOpen (afcHandle, pathPtr, (int) mode, 0, ref handle);
				Mono.Unix.UnixMarshal.FreeHeap (pathPtr);
				// On a jailbroken device, a failed open is tried once more on the default AFC
				// connection, with a localized prefix added to the path. The stream keeps the
				// handle and path that were used.
				if (res != kAMDError.kAMDSuccess && phone.Jailbreaked) {
					afcHandle = phone.DefaultAfcHandle;
					path = Localizer.GetString("S_Directory") + path;
					pathPtr = Mono.Unix.UnixMarshal.StringToHeap (path, System.Text.Encoding.UTF8);
					res = MobileDevice.AFCFileRefOpen (afcHandle, pathPtr, (int) mode, 0, ref handle);
					Mono.Unix.UnixMarshal.FreeHeap (pathPtr);
				}
			} catch {
				return null; // supress any error.
			}
			if (res != kAMDError.kAMDSuccess) {
				// Exceptions give null, while an open that fails on every tried path throws with
				// the result code and path.
				throw new System.IO.IOException (Localizer.GetString("MSG_AMFileOpenFailed") + res + ")" + path);
			}
			return new iPhoneFile (phone, afcHandle, handle, mode, path);
		}

		public static iPhoneFile OpenRead (iPhoneDevice phone, System.IntPtr afcHandle, string path)
		{
			// Opens in ReadWrite mode, so the stream reports CanWrite as well as CanRead.
			return iPhoneFile.Open (phone, afcHandle, path, FileAccess.ReadWrite);
		}

		public static iPhoneFile OpenWrite (iPhoneDevice phone, string path)
		{
			return iPhoneFile.Open (phone, phone.GetAfcHandle(), path, FileAccess.Write);
		}

		public static iPhoneFile OpenWrite (iPhoneDevice phone, IntPtr afcHandle, string path)
		{
			return iPhoneFile.Open (phone, afcHandle, path, FileAccess.Write);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] buff = buffer;
			// AFC reads from the start of the array, so a nonzero offset needs a temporary buffer.
			// For example, offset 10, count 100 and 60 bytes returned copies into buffer[10..69]
			// and returns 60.
			if (offset != 0) buff = new byte[count];
			uint byteRet = (uint)count;
			kAMDError result = MobileDevice.AFCFileRefRead(m_afcHandle, m_fileHandle, buff, ref byteRet);
			if (result != kAMDError.kAMDSuccess)
			{
				throw new System.IO.IOException(Localizer.GetString("ERR_READ_FILE") + result);
			}
			else
			{
				if(buff != buffer ) System.Buffer.BlockCopy(buff, 0, buffer, offset, (int)byteRet);
			}
			return (int)byteRet;
		}

		public override long Seek (long offset, System.IO.SeekOrigin origin)
		{
			// The origin is cast directly, relying on SeekOrigin's values 0, 1 and 2. The seek
			// result is ignored, and the returned value is re-read through Position.
			MobileDevice.AFCFileRefSeek (m_afcHandle, m_fileHandle, offset, (uint)origin);
			return Position;
		}

		public override void SetLength (long value)
		{
			// The length is cast to uint, so only the low 32 bits of the value are passed.
			MobileDevice.AFCFileRefSetFileSize (m_afcHandle, m_fileHandle, (uint)value);
		}

		public void Unlock ()
		{
			MobileDevice.AFCFileRefUnlock (m_afcHandle, m_fileHandle);
		}

		public override void Write (byte[] buffer, int offset, int count)
		{
			byte[] buff = buffer;
			// As in Read, bytes from a nonzero offset are copied to the front of a new array
			// before the write.
			if (offset != 0)
			{
				buff = new byte[count];
				System.Buffer.BlockCopy(buffer, offset, buff, 0, count);
			}
			uint size = (uint)count;
			kAMDError result = MobileDevice.AFCFileRefWrite(m_afcHandle, m_fileHandle, buff, size);
			if (result != kAMDError.kAMDSuccess)
			{
				throw new System.IO.IOException("Write failed: " + result);
			}
		}

		public override bool CanRead
		{
			get
			{
				return m_mode == FileMode.Read || m_mode == FileMode.ReadWrite;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}


		public override bool CanWrite
		{
			get
			{
                return m_mode == FileMode.Write || m_mode == FileMode.ReadWrite;
			}
		}

		public override long Length
		{
			get
			{
				// Asks the device for the file info by path on every access, so it reflects the
				// current size on the device.
				return GetFileInfo().st_size;
			}
		}

		public override long Position
		{
			get
			{
				// The offset is queried from the device on each get, not tracked locally. The
				// setter seeks from Begin.
				long position = 0;
				MobileDevice.AFCFileRefTell (m_afcHandle, m_fileHandle, ref position);
				return position;
			}
			set
			{
				Seek (value, System.IO.SeekOrigin.Begin);
			}
		}
		#endregion
	}
}
