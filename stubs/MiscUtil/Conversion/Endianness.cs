// Stands in for MiscUtil's Endianness: the byte order a converter works in. The game holds the same enum, which
// this assembly can't name, so Game.csproj builds this copy only.
namespace MiscUtil.Conversion
{
    public enum Endianness
    {
        LittleEndian,
        BigEndian
    }
}
