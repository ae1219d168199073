// Stands in for MiscUtil's Endianness: the byte order a converter works in.
namespace MiscUtil.Conversion
{
    public enum Endianness
    {
        LittleEndian,
        BigEndian
    }
}
