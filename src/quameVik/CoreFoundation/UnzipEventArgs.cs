/*
 * Event data for one unzip step: source and target paths and whether unzipping is needed or
 * already done, all fixed at construction, plus a CancelUnzip flag that handlers may set.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class UnzipEventArgs : EventArgs
	{
		public UnzipEventArgs(string sourcefile, string targetfile, bool mustUnzip, bool unziped)
		{
			this.unzipPath = string.Empty;
			this.unzipEntry = string.Empty;
			this.unzipPath = sourcefile;
			this.unzipEntry = targetfile;
			this.mustUnzip = mustUnzip;
			this.unziped = unziped;
		}

		public bool MustUnzip
		{
			get
			{
				return this.mustUnzip;
			}
		}

		/// <summary>
		/// False until some handler sets it.
		/// </summary>
		public bool CancelUnzip
		{
			get
			{
				return this.cancelUnzip;
			}
			set
			{
				this.cancelUnzip = value;
			}
		}

		private bool mustUnzip;

		private bool cancelUnzip;

		private string unzipPath;

		private string unzipEntry;

		private bool unziped;
	}
}
