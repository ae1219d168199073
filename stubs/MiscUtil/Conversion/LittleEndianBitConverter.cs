// Stands in for MiscUtil's LittleEndianBitConverter: least significant byte first.
namespace MiscUtil.Conversion
{
    /// <summary>
    /// Converts integers to and from bytes least significant first, eight bits per byte in both
    /// loops.
    /// </summary>
    public sealed class LittleEndianBitConverter : EndianBitConverter
    {
        public sealed override bool IsLittleEndian()
        {
            return true;
        }

        public sealed override Endianness Endianness
        {
            get { return Endianness.LittleEndian; }
        }

        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            for (int i = 0; i < bytes; i++)
            {
                buffer[index + i] = unchecked((byte)(value & 0xff));
                value >>= 8;
            }
        }

        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
        {
            long ret = 0;
            for (int i = 0; i < bytesToConvert; i++)
            {
                ret |= (long)buffer[startIndex + i] << (8 * i);
            }
            return ret;
        }
    }
}
