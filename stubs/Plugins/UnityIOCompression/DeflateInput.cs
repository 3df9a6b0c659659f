// Stand-in for Unity.IO.Compression's DeflateInput: the window of input bytes still to be encoded.
namespace Unity.IO.Compression
{
	internal class DeflateInput
	{
		public byte[] Buffer;
		public int Count;
		public int StartIndex;

		/// <summary>
		/// Marks n bytes at the start of the window as encoded.
		/// </summary>
		public void ConsumeBytes(int n)
		{
			StartIndex += n;
			Count -= n;
		}
	}
}
