/*
 * Holds the mhla list of image albums. Read takes a 12-byte header with a child count and reads
 * that many ImageAlbum records. Write and ComputeSize include only albums whose ShouldWrite is
 * true. ConvertIdsToImages passes an ImageList to every album so their items point at images,
 * which needs that list already read.
 */
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers.Artwork
{
    public class ImageAlbumList : BaseDatabaseElement
    {
        private List<ImageAlbum> albums;

        public ImageAlbumList()
        {
            _requiredHeaderSize = 12;
            // A new list (a new ArtworkDB) is written with a 92-byte header; Read replaces these.
            _identifier = "mhla".ToCharArray();
            // The unused part after the 12 required bytes is 92 - 12 = 80 bytes.
            _headerSize = 0x5C;
            _unusedHeader = new byte[_headerSize - _requiredHeaderSize];
            albums = new List<ImageAlbum>();
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhla");
            // The mhla header has no section size; the third field is the album count.
            int childCount = reader.ReadInt32();

            ReadToHeaderEnd(reader);

            for (int i = 0; i < childCount; i++)
            {
                ImageAlbum album = new ImageAlbum();
                album.Read(iPod, reader);
                albums.Add(album);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // The count written must match the albums emitted below, so it applies the same
            // ShouldWrite filter.
            int cnt = 0;
            foreach (ImageAlbum album in albums)
            {
                if (album.ShouldWrite())
                {
                    cnt++;
                }
            }

            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(cnt);
            writer.Write(_unusedHeader);

            for (int i = 0; i < albums.Count; i++)
            {
                if (!albums[i].ShouldWrite())
                    continue;

                albums[i].Write(writer);
            }
        }

        internal override int ComputeSize()
        {
            // For example, a 92-byte header with albums of 200 and 150 bytes, where the second is
            // not to be written, gives 92 + 200 = 292.
            int size = _headerSize;
            for (int i = 0; i < albums.Count; i++)
            {
                if (!albums[i].ShouldWrite())
                    continue;

                size += albums[i].ComputeSize();
            }

            return size;
        }

        public List<ImageAlbum> Albums
        {
            get { return albums; }
        }

        internal void ConvertIdsToImages(ImageList imageList)
        {
            foreach (ImageAlbum album in albums)
            {
                album.ConvertIdToImage(imageList);
            }
        }
    }
}
