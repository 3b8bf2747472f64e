/*
 * Declares Kernel32 entry points, as static members of API, for starting a process, creating an
 * anonymous pipe, reading from a handle and closing handles.
 */
using System;
using System.Runtime.InteropServices;

namespace quameVik.CoreFoundation
{
	public class API
	{
		[DllImport("Kernel32.dll")]
		public static extern bool CreateProcess(
			string lpApplicationName,
			string lpCommandLine,
			SECURITY_ATTRIBUTES lpProcessAttributes,
			SECURITY_ATTRIBUTES lpThreadAttributes,
			bool bInheritHandles,
			int dwCreationFlags,
			string lpEnvironment,
			string lpCurrentDirectory,
			ref STARTUPINFO lpStartupInfo,
			ref PROCESS_INFORMATION lpProcessInformation);

		[DllImport("Kernel32.dll")]
		public static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Both pipe handles come back through the ref arguments, and each must later be passed to
		/// CloseHandle.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern bool CreatePipe(ref IntPtr hReadPipe,
			ref IntPtr hWritePipe,
			SECURITY_ATTRIBUTES lpPipeAttributes,
			int nSize);

		/// <summary>
		/// The count actually read is written to lpNumberOfBytesRead and may be below
		/// nNumberOfBytesToRead.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern bool ReadFile(IntPtr hFile,
			Byte[] lpBuffer,
			int nNumberOfBytesToRead,
			ref int lpNumberOfBytesRead,
			IntPtr lpOverlapped);


	}
}
