#region Using Directives


#endregion

namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// A structure that describes the information for encoding an image in an ithmb file.
	/// </summary>
	public class ArtworkFormatInfo
	{
		/// <summary>
		/// The ID of the format.
		/// </summary>
		public int FormatID;

		/// <summary>
		/// The offset of the artwork.
		/// </summary>
		public int Offset;

		/// <summary>
		/// The length of the artwork.
		/// </summary>
		public int Length;
	}
}
