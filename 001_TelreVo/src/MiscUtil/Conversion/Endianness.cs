/*
 * Defines the two byte orders, little-endian and big-endian, as an enum.
 */
using UnityEngine;
using MiscUtil.Conversion;

namespace MiscUtil.Conversion
{
	public enum Endianness
	{
		LittleEndian,
		BigEndian
	}

}
