using System;

namespace MiscUtil.Conversion
{
    /// <summary>
    /// Equivalent of System.BitConverter, but with either endianness.
    /// </summary>
    public sealed class BigEndianBitConverter : EndianBitConverter
    {
        /// <summary>
        /// Indicates the byte order ("endianess") in which data is converted using this class.
        /// </summary>
        /// <value>
        /// Different computer architectures store data using different byte orders. "Big-endian"
        /// means the most significant byte is on the left end of a word. "Little-endian" means the 
        /// most significant byte is on the right end of a word.
        /// </value>
        /// <returns>true if this converter is little-endian, false otherwise.</returns>
        /// <remarks>
        /// <para>
        /// Different computer architectures store data using different byte orders. "Big-endian"
        /// means the most significant byte is on the left end of a word. "Little-endian" means the 
        /// most significant byte is on the right end of a word.
        /// </para>
        /// </remarks>
        public sealed override bool IsLittleEndian()
        {
            // This converter only ever works big-endian.
            return false;
        }

        public sealed override Endianness Endianness {
            get { return Endianness.BigEndian; }
        }

        /// <summary>
        /// Copies the specified number of bytes from value to buffer, starting at index.
        /// </summary>
        /// <param name="value">The value to copy.</param>
        /// <param name="bytes">The number of bytes to copy. This must be between 0 and 8
        /// inclusive, and it must be at most the size of a long.</param>
        /// <param name="buffer">The byte array to copy the bytes into.</param>
        /// <param name="index">The first index into the array to copy the bytes into.</param>
        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            // Writes the least significant byte at the last index and moves left, so the most
            // significant kept byte lands at index. For example, 0x0102 in 2 bytes at index 0
            // gives buffer[0]=0x01 and buffer[1]=0x02. Bytes of value above the count are dropped.
            int endOffset = index + bytes - 1;
            for (int i = 0; i < bytes; i++)
            {
                buffer[endOffset - i] = unchecked((byte)(value & 0xff));
                // The shift is arithmetic, so negative values fill with sign bits, but only the
                // low bytes are written.
                value >>= 8;
            }
        }

        /// <summary>
        /// Returns a value built from the specified number of bytes from the given buffer,
        /// starting at index.
        /// </summary>
        /// <param name="buffer">The data in byte array format</param>
        /// <param name="startIndex">The first index to use</param>
        /// <param name="bytesToConvert">The number of bytes to use</param>
        /// <returns>The value built from the given bytes</returns>
        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
        {
            long ret = 0;
            for (int i = 0; i < bytesToConvert; i++)
            {
                // The first byte is most significant. For example, {0x01, 0x02} gives 258. Fewer
                // than 8 bytes are not sign-extended, so {0xFF} gives 255. With 8 bytes, the top
                // bit becomes the sign of the long.
                ret = (ret << 8) | buffer[startIndex + i];
            }
            return ret;
        }
    }
}
