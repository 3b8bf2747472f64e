/*
 * Event arguments that carry a Track, which can only be set, and an AddNew flag, which can only be
 * read.
 */
using System;

namespace SharePodLib.Parsers.iTunesDB
{
	public class MediaExistEventArgs : EventArgs
	{
		private bool addnew;

		private Track track;

		public bool AddNew
		{
			get { return addnew; }
		}

		public Track Track
		{
			set { track = value; }
		}
	}
}
