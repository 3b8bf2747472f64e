// Stand-in for ZipInputStream.UpdateParamters, a member only the vendor's modified SharpZipLib had: it
// set up reading of the vendor's own encrypted packages (the "ATHX" and "cHHE" trailers). Its algorithm
// is in no served package and not in this code, so such packages are unsupported: the call refuses.
using System;

namespace ICSharpCode.SharpZipLib.Zip
{
	public static class EncryptedZipParameters
	{
		public static void UpdateParamters(this ZipInputStream stream, long length, byte[] key)
		{
			throw new NotSupportedException("The vendor's encrypted packages are not supported.");
		}
	}
}
