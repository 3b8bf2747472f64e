/*
 * Pairs a name, a native handle and a size. Name starts empty.
 */
using System;
namespace quameVik.Internal
{
	internal class HandleInfo
	{
		public string Name;
		public IntPtr Handle;
		public int Size;
		public HandleInfo()
		{
			this.Name = string.Empty;
		}
	}
}
