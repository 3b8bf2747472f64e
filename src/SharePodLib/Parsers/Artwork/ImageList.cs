/*
 * Holds the mhli list of images. Read parses a 12-byte header and that many IPodImage records, and
 * Write and ComputeSize emit only images whose ShouldWrite is true. Lookups find images by track
 * database id or by image id. SetImageForTrack builds a new image through IPodImage.Create with
 * the IPod stored by the IPod-taking constructor. Deletion is only a mark: Del sets the operation,
 * and Images hides marked entries.
 */
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.iTunesDB;
using quameVik.CoreFoundation;

namespace SharePodLib.Parsers.Artwork
{
    public class ImageList : BaseDatabaseElement
    {
        private List<IPodImage> images;
        private uint unkn1 = 99;

        public ImageList()
        {
            _requiredHeaderSize = 12;
            // A new list (a new ArtworkDB) is written with a 92-byte header; Read replaces these.
            _identifier = "mhli".ToCharArray();
            // 92 - 12 leaves 80 unused header bytes.
            _headerSize = 0x5C;
            _unusedHeader = new byte[_headerSize - _requiredHeaderSize];
            images = new List<IPodImage>();
        }

        /// <summary>
        /// The list of a new ArtworkDB, whose images are made for this IPod.
        /// </summary>
        internal ImageList(IPod iPod) : this()
        {
            _iPod = iPod;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);

            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhli");
            // The third header field is the image count; there is no section size.
            int childCount = reader.ReadInt32();
            
            ReadToHeaderEnd(reader);

            for (int i = 0; i < childCount; i++)
            {
                IPodImage img = new IPodImage();
                img.Read(iPod, reader);
                images.Add(img);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // Uses the same ShouldWrite filter as the loop below, so the header count matches the
            // images written.
            int cnt = 0;
            foreach (IPodImage img in images)
            {
                if (img.ShouldWrite())
                {
                    cnt++;
                }
            }

            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(cnt);
            writer.Write(_unusedHeader);

            for (int i = 0; i < images.Count; i++)
            {
                if (!images[i].ShouldWrite())
                    continue;

                images[i].Write(writer);
            }
        }

        internal override int ComputeSize()
        {
            int size = _headerSize;
            for (int i = 0; i < images.Count; i++)
            {
                if (!images[i].ShouldWrite())
                    continue;

                size += images[i].ComputeSize();
            }

            return size;
        }

        internal IPodImage GetImageForDbId(long dbId)
        {
            // Returns the first image for the track id that still has a nonzero reference count,
            // or null if there is none.
            return images.Find(
                delegate(IPodImage a)
                {
                    return (a.GetDbId() == dbId && a.GetReferences() != 0);
                });
        }

        internal IPodImage GetImageForIrivaId(uint id)
        {
            return images.Find(
                delegate(IPodImage a)
                {
                    return (a.Id == id);
                });
        }

        internal void SetImageForTrack(Track t, string file)
        {
            // Create catches its own conversion errors, so the image is added and linked even if
            // no formats were built.
            IPodImage img = new IPodImage();
            img.Create(_iPod, t, file);

            images.Add(img);
            // The track is linked both to the object and to its Id.
            img.Operation = OperationType.Add;
            t.Artwork = img;
            t.ArtworkIdLink = img.Id;
        }

        public IEnumerable<IPodImage> Images()
        {
            foreach (IPodImage img in images)
            {
                // Images marked by Del are hidden here but remain in the list.
                if(img.Operation != OperationType.Del)
                    yield return img;
            }
        }

        internal void Del(IPodImage img)
        {
            // Only marks the image; nothing is removed from the list.
            img.Operation = OperationType.Del;
        }
    }
}
