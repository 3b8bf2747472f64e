/*
 * Base state shared by artwork database items: an id, an entity kind, an option number, a change
 * operation, a trash flag with its date, and a 16-byte identifier with its text and integer forms.
 * The constructor fills the identifier bytes with a fresh GUID directly. UUIDString and UUID are
 * derived only when ZUUID is assigned through its setter.
 */
using System;

namespace SharePodLib.Parsers.Artwork
{


    public class pBaseItem
    {

        protected string mUUIDString = string.Empty;


        protected int mID;
        protected pNameENT mENT = pNameENT.Album;
        /// <summary>
        /// OPT starts at 1, and ENT starts at Album, unless a caller sets them.
        /// </summary>
        protected int mOPT = 1;
        protected pChangeType mOperation;
        protected byte[] mZUUID;
        /// <summary>
        /// Both dates default to the moment the object is built.
        /// </summary>
        protected DateTime mCreateDate = DateTime.Now;
        protected bool mTrashed;
        protected DateTime mTrashedDate = DateTime.Now;

        protected int mUUID;

        public pBaseItem()
        {
            // This writes the field and not the property, so UUIDString stays empty and UUID stays
            // 0 until ZUUID is assigned.
            mZUUID = System.Guid.NewGuid().ToByteArray();
        }

        public int UUID
        {
            get
            {
                return mUUID;
            }
        }

        public pChangeType Operation
        {
            set
            {
                this.mOperation = value;
            }
            get
            {
                return this.mOperation;
            }
        }

        public string UUIDString
        {
            get
            {
                return mUUIDString;
            }
        }

        public byte[] ZUUID
        {
            set
            {
                mZUUID = value;

                // The text is cleared first, so a null or empty array leaves UUIDString empty.
                // mUUID is not cleared and keeps its earlier value.
                mUUIDString = string.Empty;

                if (mZUUID != null && mZUUID.Length > 0)
                {

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    for (int i = 0; i < mZUUID.Length; i++)
                    {

                        // Each byte becomes two uppercase hex digits, e.g. 10 gives "0A" and 255
                        // gives "FF", taken in array order.
                        sb.Append(System.Convert.ToString(mZUUID[i], 16).PadLeft(2, '0').ToUpper());

                        // Dashes after byte indexes 3, 5, 7 and 9 give 16 bytes the 8-4-4-4-12
                        // grouping.
                        switch (i)
                        {
                            case 3:
                            case 5:
                            case 7:
                            case 9:
                                sb.Append("-");
                                break;
                            default:
                                break;
                        }
                    }

                    this.mUUIDString = sb.ToString();

                    // UUID is set only when the first four bytes read as zero. It then takes the
                    // last 8 hex digits, i.e. the last four bytes, e.g. "...0000012C" gives 300
                    // and "...FFFFFFFF" gives -1.
                    if (BitConverter.ToInt32(mZUUID, 0) == 0)
                    {
                        string UUIDAsHex = this.mUUIDString.Substring(this.mUUIDString.Length - 8, 8);

                        this.mUUID = Convert.ToInt32(UUIDAsHex, 16);
                    }

                }
            }
            get
            {
                return mZUUID;
            }
        }

        public int ID
        {
            set
            {
                mID = value;
            }
            get
            {
                return mID;
            }
        }

        public pNameENT ENT
        {
            set
            {
                mENT = value;
            }
        }

        public int OPT
        {
            set
            {
                mOPT = value;
            }
            get
            {
                return mOPT;
            }
        }

        public bool Trashed
        {
            set
            {
                mTrashed = value;
            }
            get
            {
                return mTrashed;
            }
        }

        public DateTime TrashedDate
        {
            set
            {
                mTrashedDate = value;
            }
            get
            {
                return mTrashedDate;
            }
        }

    }
}
