/*
 * Writes deflate stored blocks, which carry raw bytes with no compression. GetBlock emits the
 * 3-bit block header, aligns to a byte boundary, writes the length and its one's complement, then
 * copies that many input bytes and consumes them.
 */
using System;
using System.Runtime.CompilerServices;

namespace Unity.IO.Compression
{
    internal class CopyEncoder
    {
        private const int PaddingSize = 5;
        private const int MaxUncompressedBlockSize = 65536;

        public CopyEncoder()
        {
        }

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int bytes = 0;
            if (input != null)
            {
                //Calc byte to uncompress, (free space in outputBuffer)
                bytes = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);
                //Limit block size
                if (bytes > MaxUncompressedBlockSize - 5)
                {
                    // Caps a block at 65531 bytes, inside the 16-bit LEN field.
                    bytes = (MaxUncompressedBlockSize) - 5;
                }
            }

            if (isFinal)
            {
                //Write 3 bits of Header and 5 bits of padding
                output.WriteBits(3, 0x01);
            }
            else
            {
                output.WriteBits(3, 0x00);
            }

            output.FlushBits();
            // With null input bytes stays 0, giving an empty stored block with LEN 0 and NLEN
            // 65535.
            WriteLenNLen((UInt16)bytes, output);
            if (input != null && bytes > 0)
            {
                output.WriteBytes(input.Buffer, input.StartIndex, bytes);
                input.ConsumeBytes(bytes);
            }
        }

        private void WriteLenNLen(UInt16 len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            // NLEN lets a decoder check the length: LEN 100 gives NLEN 65435.
            UInt16 nlen = (UInt16)~len;
            output.WriteUInt16(nlen);
        }
    }
}
