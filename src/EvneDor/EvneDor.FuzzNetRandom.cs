namespace EvneDor
{
	/// <summary>
	/// The seeded keystream of the FuzzNet traffic obfuscation (xorshift128). ExportSeedHash gives
	/// the current state as a key string; both ends feed such a key to ReSeed(string) and XOR the
	/// payload with NextAsBytes, so the server must run the same generator.
	/// </summary>
	public class FuzzNetRandom
	{
		private uint m_X;
		private uint m_Y;
		private uint m_Z;
		private uint m_W;

		public FuzzNetRandom()
		{
			ReSeed(new int[0]);
		}

		public void ReSeed(int[] lSeeds)
		{
			uint[] tState = { 123456789, 362436069, 521288629, 88675123 };
			for (int i = 0; i < lSeeds.Length; i++)
			{
				tState[i % 4] ^= (uint)lSeeds[i];
			}

			// An all-zero state would only ever give zeros.
			if ((tState[0] | tState[1] | tState[2] | tState[3]) == 0)
			{
				tState[3] = 88675123;
			}

			m_X = tState[0];
			m_Y = tState[1];
			m_Z = tState[2];
			m_W = tState[3];
		}

		/// <summary>
		/// Seeds from a key: four FNV-1a hashes of its characters, each from its own basis.
		/// </summary>
		public void ReSeed(string lKey)
		{
			int[] tSeeds = new int[4];
			for (int k = 0; k < 4; k++)
			{
				uint tHash = 2166136261u ^ ((uint)k * 0x9E3779B9u);
				for (int i = 0; i < lKey.Length; i++)
				{
					tHash = (tHash ^ lKey[i]) * 16777619u;
				}
				tSeeds[k] = (int)tHash;
			}

			ReSeed(tSeeds);
		}

		public int Next()
		{
			uint t = m_X ^ (m_X << 11);
			m_X = m_Y;
			m_Y = m_Z;
			m_Z = m_W;
			m_W = m_W ^ (m_W >> 19) ^ (t ^ (t >> 8));
			return (int)m_W;
		}

		/// <summary>
		/// The next value as four bytes, lowest byte first.
		/// </summary>
		public byte[] NextAsBytes()
		{
			uint tValue = (uint)Next();
			return new byte[] { (byte)tValue, (byte)(tValue >> 8), (byte)(tValue >> 16), (byte)(tValue >> 24) };
		}

		/// <summary>
		/// The current state as 32 hexadecimal digits.
		/// </summary>
		public string ExportSeedHash()
		{
			return m_X.ToString("x8") + m_Y.ToString("x8") + m_Z.ToString("x8") + m_W.ToString("x8");
		}
	}
}
