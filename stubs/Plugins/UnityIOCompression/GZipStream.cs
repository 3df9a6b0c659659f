// Stand-in for Unity.IO.Compression's GZipStream: hands on to System.IO.Compression.GZipStream (same RFC 1952 format).
using System.IO;

namespace Unity.IO.Compression
{
	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(Stream stream, CompressionMode mode)
			: base(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress)
		{
		}
	}
}
