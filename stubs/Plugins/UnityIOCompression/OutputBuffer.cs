// Stand-in for Unity.IO.Compression's OutputBuffer: writes bits and bytes (least significant bit first, as
// Deflate does) into a caller's byte array.
using System;

namespace Unity.IO.Compression
{
	internal class OutputBuffer
	{
		byte[] m_ByteBuffer;
		int m_Pos;
		uint m_BitBuf;
		int m_BitCount;

		public int FreeBytes
		{
			get { return m_ByteBuffer.Length - m_Pos; }
		}

		/// <summary>
		/// The bytes that the bits not yet written will take.
		/// </summary>
		public int BitsInBuffer
		{
			get { return (m_BitCount + 7) / 8; }
		}

		public void WriteUInt16(ushort value)
		{
			m_ByteBuffer[m_Pos++] = (byte)value;
			m_ByteBuffer[m_Pos++] = (byte)(value >> 8);
		}

		public void WriteBits(int n, uint bits)
		{
			m_BitBuf |= bits << m_BitCount;
			m_BitCount += n;
			while (m_BitCount >= 8)
			{
				m_ByteBuffer[m_Pos++] = (byte)m_BitBuf;
				m_BitBuf >>= 8;
				m_BitCount -= 8;
			}
		}

		/// <summary>
		/// Writes out the pending bits, padding the last byte with zeros.
		/// </summary>
		public void FlushBits()
		{
			while (m_BitCount > 0)
			{
				m_ByteBuffer[m_Pos++] = (byte)m_BitBuf;
				m_BitBuf >>= 8;
				m_BitCount = Math.Max(0, m_BitCount - 8);
			}
			m_BitBuf = 0;
		}

		public void WriteBytes(byte[] byteArray, int offset, int count)
		{
			FlushBits();
			Buffer.BlockCopy(byteArray, offset, m_ByteBuffer, m_Pos, count);
			m_Pos += count;
		}
	}
}
