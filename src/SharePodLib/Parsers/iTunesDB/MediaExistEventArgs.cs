/*
 * Event arguments that hold a Track, which can only be set, and an AddNew flag, which can only be
 * read and stays at its default false here.
 */
using System;
namespace SharePodLib.Parsers.iTunesDB
{
    #region Delegates

    public class MediaExistEventArgs : EventArgs
    {
        private bool _addNew;
        private Track _track;
        public MediaExistEventArgs()
        {
        }

        public bool AddNew
        {
            get
            {
                return _addNew;
            }
        }
        public Track Track
        {
            set
            {
                _track = value;
            }
        }
    }
    #endregion

}
