/*
 * Reads and writes one mhia album entry: a 20-byte header whose only payload is the id of the
 * image it shows, resolved later through SetImage.
 */
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.iTunesDB;
using BaseRecords;

namespace SharePodLib.Parsers.Artwork
{
    public class ImageAlbumItem : BaseDatabaseElement
    {
        private int unkn1 = 0;

        private List<BaseRecord> stringMhods = new List<BaseRecord>();

        private List<ImageAlbum> albumInfos = new List<ImageAlbum>();


        /// <summary>
        /// Matched against IPodImage.Id by ImageList.GetImageForIrivaId.
        /// </summary>
        private uint imageId;
        private IPodImage img = null;

        internal ImageAlbumItem()
        {
            _requiredHeaderSize = 20;
        }

        internal uint GetIrivaId()
        {
            return imageId;
        }

        internal void SetImage(IPodImage value)
        {
            img = value;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);

            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhia");
            _sectionSize = reader.ReadInt32();
            unkn1 = reader.ReadInt32();
            imageId = reader.ReadUInt32();

            ReadToHeaderEnd(reader);
        }

        internal override void Write(BinaryWriter writer)
        {
            _sectionSize = ComputeSize();
            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(_sectionSize);
            writer.Write(unkn1);
            writer.Write(imageId);
            writer.Write(_unusedHeader);
        }

        /// <summary>
        /// Returns the section size taken by Read, so Write writes back the stored value; the item
        /// has no children to add to it.
        /// </summary>
        internal override int ComputeSize()
        {
            return _sectionSize;
        }
    }
}
