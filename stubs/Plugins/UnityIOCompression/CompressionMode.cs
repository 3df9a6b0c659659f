// Stand-in for Unity.IO.Compression's CompressionMode (a port of .NET's DeflateStream/GZipStream for Unity).
namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress = 0,
		Compress = 1,
	}
}
