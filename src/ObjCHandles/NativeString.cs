/*
 * Wraps a CoreFoundation string handle as a disposable object and converts it to and from .NET
 * strings. A managed string kept in cachedString lets length and character reads skip native
 * calls. Without that cache, reads go to the handle. Dispose or the finalizer releases the handle,
 * and equality compares handles.
 */
using System;
using System.Reflection;
using MonoMac.ObjCRuntime;
using y4SyK5Tbn8LUqOXin9;

namespace ObjCHandles
{
	[DefaultMember("Item")]
	internal class NativeString : INativeObject, IDisposable
	{
		internal NativeString (string str)
		{
			if (str == null)
				throw new System.ArgumentNullException ("x857gxBvLU7yBwe2nOu");

			// Passing str.Length copies every UTF-16 code unit, so "abc" gives a three-character
			// native string.
			handle = quameVik.Device.CoreFoundation.CFStringCreateWithCharacters (System.IntPtr.Zero, str, str.Length);
			cachedString = str;
		}

		/// <summary>
		/// Without an ownership flag, the handle is treated as borrowed and is retained.
		/// </summary>
		internal NativeString (System.IntPtr handle) : this (handle, false)
		{
		}

		internal NativeString (System.IntPtr handle, bool owns)
		{
			this.handle = handle;
			// A borrowed handle is retained so that the CFRelease in Dispose balances it; an owned
			// handle already carries its own count.
			if (owns == false)
				quameVik.Device.CoreFoundation.CFRetain(handle);
		}

		~ NativeString ()
		{
			Dispose (false);
		}

		public IntPtr Handle { get { return handle; } }

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetLength()
		{
			// Only the string constructor and the string conversion set cachedString, so an
			// instance built from a handle reads its length natively until it is converted.
			if (cachedString != null)
				return cachedString.Length;
			return quameVik.Device.CoreFoundation.CFStringGetLength(handle);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public char GetCharAt (int index)
		{
			if (cachedString != null)
				return cachedString [index];
			return quameVik.Device.CoreFoundation.CFStringGetCharacterAtIndex (handle, index);
		}

		public void Dispose ()
		{
			Dispose (true);
			System.GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Releasing the handle and then zeroing it means a repeat call, or a later finalizer,
		/// releases nothing.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			cachedString = null;
			if (handle != System.IntPtr.Zero) {
				quameVik.Device.CoreFoundation.CFRelease(handle);
				handle = System.IntPtr.Zero;
			}
		}

		internal unsafe static string ReadString (System.IntPtr stringHandle)
		{
			if (stringHandle == System.IntPtr.Zero)
				return null;

			string result = System.String.Empty;
			int length = quameVik.Device.CoreFoundation.CFStringGetLength(stringHandle);
			// A zero result means no direct character pointer was available, so the characters are
			// copied into a temporary buffer instead.
			var chars = quameVik.Device.CoreFoundation.CFStringGetCharactersPtr (stringHandle);
			IntPtr buf = System.IntPtr.Zero;

			if (chars == System.IntPtr.Zero){
				var range = new quameVik.Device.CoreFoundation.CFRange(0, length) ;
				// Two bytes are needed per UTF-16 character, so a length of 5 allocates 10 bytes.
				buf = System.Runtime.InteropServices.Marshal.AllocCoTaskMem (length * 2);
				quameVik.Device.CoreFoundation.CFStringGetCharacters (stringHandle, range, buf);
				chars = buf;
			}
			result = new string ((char *) chars, 0, length);
			if (buf != System.IntPtr.Zero)
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem (buf);
			return result;
		}

		public static implicit operator string (NativeString value)
		{
			// An empty cache also triggers a native read, so a wrapper built from "" reads its
			// handle again.
			if (System.String.IsNullOrEmpty (value.cachedString))
				value.cachedString = ReadString (value.handle);

			return value.cachedString;
		}

		public static implicit operator NativeString (string str)
		{
			return new NativeString (str);
		}

		public static bool operator == (NativeString a, NativeString b)
		{
			// Object.Equals checks references and nulls first and then calls the Equals override,
			// so two wrappers of the same handle are equal.
			return System.Object.Equals (a, b);
		}

		public static bool operator != (NativeString a, NativeString b)
		{
			return !System.Object.Equals (a, b);
		}

		public override int GetHashCode ()
		{
			return handle.GetHashCode ();
		}

		public override bool Equals (object _Obj)
		{
			NativeString o = _Obj as NativeString;
			if (o == null)
				return false;
			return (nint)o.Handle == handle;
		}

		internal nint handle;
		internal string cachedString;
	}
}
