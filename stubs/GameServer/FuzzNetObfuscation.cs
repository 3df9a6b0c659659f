// Stand-in for the game's server ("FuzzNet"), the server side of its traffic obfuscation: the client
// (src/EvneDor/EvneDor.EncryptedFuzzNetter.cs) sends a key in the "obfusc" header; the body is XORed
// with the keystream of EvneDor.FuzzNetRandom seeded from that key, after gzip when the key starts with
// "Z". The answer goes back the same way, with the key in the OBFUSC header.
using System.IO;
using System.IO.Compression;

namespace GameServer
{
	public static class FuzzNetObfuscation
	{
		public static byte[] Decode(byte[] bytes, string key)
		{
			bytes = Xor(bytes, key);
			if (!key.StartsWith("Z"))
			{
				return bytes;
			}
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
				{
					gzip.CopyTo(output);
				}
				return output.ToArray();
			}
		}

		public static byte[] Encode(byte[] bytes, string key)
		{
			if (key.StartsWith("Z"))
			{
				using (MemoryStream output = new MemoryStream())
				{
					using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
					{
						gzip.Write(bytes, 0, bytes.Length);
					}
					bytes = output.ToArray();
				}
			}
			return Xor(bytes, key);
		}

		private static byte[] Xor(byte[] bytes, string key)
		{
			Keystream stream = new Keystream(key.StartsWith("Z") ? key.Substring(1) : key);
			byte[] output = new byte[bytes.Length];
			byte[] block = null;
			for (int i = 0; i < bytes.Length; i++)
			{
				if (i % 4 == 0)
				{
					block = stream.NextAsBytes();
				}
				output[i] = (byte)(bytes[i] ^ block[i % 4]);
			}
			return output;
		}

		/// <summary>
		/// The same generator as EvneDor.FuzzNetRandom: xorshift128, seeded from four FNV-1a hashes of
		/// the key's characters.
		/// </summary>
		private class Keystream
		{
			private uint m_X, m_Y, m_Z, m_W;

			public Keystream(string key)
			{
				uint[] state = { 123456789, 362436069, 521288629, 88675123 };
				for (int k = 0; k < 4; k++)
				{
					uint hash = 2166136261u ^ ((uint)k * 0x9E3779B9u);
					foreach (char c in key)
					{
						hash = (hash ^ c) * 16777619u;
					}
					state[k] ^= hash;
				}
				if ((state[0] | state[1] | state[2] | state[3]) == 0)
				{
					state[3] = 88675123;
				}
				m_X = state[0];
				m_Y = state[1];
				m_Z = state[2];
				m_W = state[3];
			}

			public byte[] NextAsBytes()
			{
				uint t = m_X ^ (m_X << 11);
				m_X = m_Y;
				m_Y = m_Z;
				m_Z = m_W;
				m_W = m_W ^ (m_W >> 19) ^ (t ^ (t >> 8));
				return new byte[] { (byte)m_W, (byte)(m_W >> 8), (byte)(m_W >> 16), (byte)(m_W >> 24) };
			}
		}
	}
}
