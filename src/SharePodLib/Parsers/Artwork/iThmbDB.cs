namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// Pixel layouts of the .ithmb thumbnail files.
	/// </summary>
	public static class iThmbDB
	{
		/// <summary>
		/// 16-bit pixels in rows (a row is the buffer's length / height bytes) into the recursive order some cover
		/// formats use: a square is its top-left, bottom-left, top-right and bottom-right quarters in turn, each
		/// laid out the same way, down to single pixels. Gives width x height x 2 bytes.
		/// </summary>
		public static byte[] derange_pixels(byte[] pixels, int width, int height)
		{
			byte[] result = new byte[width * height * 2];
			int stride = pixels.Length / height;
			int next = 0;
			Derange(pixels, stride, 0, 0, width, result, ref next);
			return result;
		}

		private static void Derange(byte[] pixels, int stride, int x, int y, int size, byte[] result, ref int next)
		{
			if (size == 1)
			{
				result[next++] = pixels[y * stride + x * 2];
				result[next++] = pixels[y * stride + x * 2 + 1];
				return;
			}
			int half = size / 2;
			Derange(pixels, stride, x, y, half, result, ref next);
			Derange(pixels, stride, x, y + half, half, result, ref next);
			Derange(pixels, stride, x + half, y, half, result, ref next);
			Derange(pixels, stride, x + half, y + half, half, result, ref next);
		}
	}
}
