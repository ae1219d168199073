/*
 * A fixed-size byte array with separate write and read cursors that stores integers and floats in
 * little-endian order. Writers append at writeOffset and readers consume from readOffset, and
 * ReadBytesAvailable is the gap between them. The array never grows, and the read methods rely on
 * callers to check ReadBytesAvailable first.
 */
using System;
using MiscUtil.Conversion;

public class ReplayStream
{
    private static LittleEndianBitConverter bitConverter = EndianBitConverter.Little;

    private byte[] buffer = null;
    private int writeOffset = 0;
    private int readOffset = 0;

    public ReplayStream(int size) : this (new byte[size], false)
    {}

    public ReplayStream(byte[] buffer, bool setWriteToEnd)
    {
        this.buffer = buffer;
        // With setWriteToEnd, every existing byte counts as written and is readable. Otherwise the
        // stream starts empty.
        this.writeOffset = setWriteToEnd ? buffer.Length : 0;
        this.readOffset = 0;
    }

    public int ReadBytesAvailable { get { return writeOffset - readOffset; } }

    /// <summary>
    /// Rewinds reading and marks the whole array as written.
    /// </summary>
    public void Reset()
    {
        // Once a buffer is assigned, it cannot be modified - only Write back.
        this.writeOffset = buffer.Length;
        this.readOffset = 0;
    }

    public byte[] ToArray()
    {
        // Only the written prefix is copied: 13 bytes written into a 131072-byte array give a
        // 13-byte result.
        byte[] frameBuffer = new byte[writeOffset];
        System.Array.Copy(buffer, frameBuffer, writeOffset);
        return frameBuffer;
    }

    /// <summary>
    /// Reads the next four bytes without moving the read cursor.
    /// </summary>
    public UInt32 PeekUint()
    {
        return bitConverter.ToUInt32(buffer, readOffset);
    }

    public void WriteUInt(UInt32 val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += 4;
    }

    public UInt32 ReadUInt()
    {
        var val = bitConverter.ToUInt32(buffer, readOffset);
        readOffset += 4;
        return val;
    }

    public void WriteInt16(Int16 val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += 2;
    }

    public Int16 ReadInt16()
    {
        var val = bitConverter.ToInt16(buffer, readOffset);
        readOffset += 2;
        return val;
    }

    public void WriteInt32(Int32 val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += 4;
    }

    public Int32 ReadInt32()
    {
        var val = bitConverter.ToInt32(buffer, readOffset);
        readOffset += 4;
        return val;
    }

    public void WriteByte(byte val)
    {
        CheckWrite();
        buffer[writeOffset++] = val;
    }

    public byte ReadByte()
    {
        return buffer[readOffset++];
    }

    public void WriteFloat(float val)
    {
        CheckWrite();
        bitConverter.CopyBytes(val, buffer, writeOffset);
        writeOffset += 4;
    }

    public float ReadFloat()
    {
        var val = bitConverter.ToSingle(buffer, readOffset);
        readOffset += 4;
        return val;
    }

    public void CheckWrite()
    {
        // Throws ArgumentOutOfRangeException once the write cursor reaches the array length.
        if (writeOffset >= buffer.Length)
        {
            throw new ArgumentOutOfRangeException("ReplayStream Write");
        }
    }
}
