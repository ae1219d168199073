// Stands in for MiscUtil's EndianBitConverter: BitConverter with the byte order left to the subclass.
using System;

namespace MiscUtil.Conversion
{
    public abstract class EndianBitConverter
    {
        private static readonly LittleEndianBitConverter little = new LittleEndianBitConverter();

        public static LittleEndianBitConverter Little
        {
            get { return little; }
        }

        public abstract bool IsLittleEndian();

        public abstract Endianness Endianness { get; }

        /// <summary>
        /// Writes the low <paramref name="bytes"/> bytes of value into buffer from index on.
        /// </summary>
        protected abstract void CopyBytesImpl(long value, int bytes, byte[] buffer, int index);

        /// <summary>
        /// Builds a value from bytesToConvert bytes of buffer, not sign-extended below 8 bytes.
        /// </summary>
        protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesToConvert);

        public short ToInt16(byte[] value, int startIndex)
        {
            return unchecked((short)FromBytes(value, startIndex, 2));
        }

        public int ToInt32(byte[] value, int startIndex)
        {
            return unchecked((int)FromBytes(value, startIndex, 4));
        }

        public uint ToUInt32(byte[] value, int startIndex)
        {
            return unchecked((uint)FromBytes(value, startIndex, 4));
        }

        public float ToSingle(byte[] value, int startIndex)
        {
            return BitConverter.Int32BitsToSingle(ToInt32(value, startIndex));
        }

        public void CopyBytes(short value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 2, buffer, index);
        }

        public void CopyBytes(int value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 4, buffer, index);
        }

        public void CopyBytes(uint value, byte[] buffer, int index)
        {
            CopyBytesImpl(value, 4, buffer, index);
        }

        public void CopyBytes(float value, byte[] buffer, int index)
        {
            CopyBytesImpl(BitConverter.SingleToInt32Bits(value), 4, buffer, index);
        }
    }
}
