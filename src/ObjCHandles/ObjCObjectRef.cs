using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using l5FHpTaJVW6affGo2U;
using InstanceType = System.IntPtr;

namespace ObjCHandles
{

    /// <summary>
    /// Holds a Handle that can be shared
    /// </summary>
    internal class ObjCObjectRef : INativeObject, IDisposable {
		InstanceType handle;

		static NSObject _mt_True;
		/// <summary>
		/// Created on first call and then reused for every later call.
		/// </summary>
		internal static NSObject GetTrueObject() {
			if (_mt_True is null)
				_mt_True = new NSObject (TrueValue.Handle);
			return _mt_True;
		}

		static NSObject _mt_False;
		internal static NSObject GetFalseObject() {
			if (_mt_False is null)
				_mt_False = new NSObject (FalseValue.Handle);
			return _mt_False;
		}

		/// <summary>
		/// If the library cannot be opened, TrueValue and FalseValue stay null, and FromBool then
		/// returns null.
		/// </summary>
		static ObjCObjectRef ()
		{
			var library = Dlfcn.dlopen (StringLookup.xmADmvBPwY (234), 0);
			if (library == System.IntPtr.Zero)
				return;
			try {
				// Both values are wrapped with owns false, so each constructor calls CFRetain on
				// its handle before dlclose runs.
				TrueValue = new ObjCObjectRef (Dlfcn.GetIntPtr (library, "kCFBooleanTrue"), false);
				FalseValue = new ObjCObjectRef (Dlfcn.GetIntPtr (library, "kCFBooleanFalse"), false);
			} finally {
				Dlfcn.dlclose (library);
			}
		}

		public  ObjCObjectRef (System.IntPtr handle, bool owns)
		{
			if (handle == System.IntPtr.Zero)
				throw new System.ArgumentNullException ("X2spd7ci9cjJNpo6jwj");

			this.handle = handle;

			// Dispose always calls CFRelease, so a handle the caller does not own goes through
			// CFRetain first.
			if (!owns)
				quameVik.Device.CoreFoundation.CFRetain(handle);
		}

		~ ObjCObjectRef ()
		{
			Dispose (false);
		}

		public System.IntPtr Handle { get { return handle; }
        }

		internal System.Boolean GetValue() {
			return quameVik.Device.CoreFoundation.CFBooleanGetValue (handle);
		}

		internal static  NSObject GetObjectForBool(bool value)
		{
			return !value ? GetFalseObject() : GetTrueObject();
		}

		public void Dispose ()
		{
			Dispose (true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose (bool disposing)
		{
			// Zeroing the handle makes a repeated Dispose do nothing.
			if (handle != System.IntPtr.Zero) {
				quameVik.Device.CoreFoundation.CFRelease(handle);
				handle = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// This reports the true or false value the handle wraps (CFBooleanGetValue), and a null
		/// reference throws.
		/// </summary>
		public static implicit operator bool (ObjCObjectRef value)
		{
			return value.GetValue();
		}

		public static explicit operator ObjCObjectRef (bool value)
		{
			return FromBool (value);
		}

		internal static ObjCObjectRef FromBool(bool value)
		{
			if(!value)
				return FalseValue;
			return TrueValue;
		}

		internal static bool GetValue (IntPtr value)
		{
			return quameVik.Device.CoreFoundation.CFBooleanGetValue(value);
		}

		internal static readonly ObjCObjectRef TrueValue;

		internal static readonly ObjCObjectRef FalseValue;
	}
}
