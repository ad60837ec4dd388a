// Packet writer of the main assembly: big-endian like Java's DataOutputStream (WriteUTF = u16 length + modified UTF-8).
using System;
using System.Buffers.Binary;
using System.IO;

/// <summary>
/// Appends big-endian values to a growing MemoryStream; ToByteArray returns a copy of everything
/// written so far, and writing may continue after it.
/// </summary>
public class DataOutputStream
{
    private readonly MemoryStream buffer;

    public DataOutputStream() : this(64) { }

    public DataOutputStream(int capacity)
    {
        buffer = new MemoryStream(capacity);
    }

    /// <summary>
    /// Only the low 8 bits are kept: 300 writes 0x2C.
    /// </summary>
    public void WriteByte(int value) => buffer.WriteByte((byte)value);

    public void WriteSByte(sbyte value) => buffer.WriteByte((byte)value);

    public void WriteBool(bool value) => buffer.WriteByte(value ? (byte)1 : (byte)0);

    /// <summary>
    /// Takes an int but keeps its low 16 bits, so 40000 writes 9C 40 and reads back as 40000 only
    /// through an unsigned cast like the one ReadUTF uses.
    /// </summary>
    public void WriteShort(int value)
    {
        Span<byte> b = stackalloc byte[2];
        BinaryPrimitives.WriteInt16BigEndian(b, (short)value);
        buffer.Write(b);
    }

    public void WriteInt(int value)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(b, value);
        buffer.Write(b);
    }

    public void WriteLong(long value)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteInt64BigEndian(b, value);
        buffer.Write(b);
    }

    public void WriteFloat(float value) => WriteInt(BitConverter.SingleToInt32Bits(value));

    // Java writeUTF: unsigned 16-bit byte count, then modified UTF-8 (U+0000 as C0 80, surrogates encoded one by one).
    public void WriteUTF(string value)
    {
        value ??= string.Empty;
        var bytes = new MemoryStream(value.Length);
        foreach (char c in value)
        {
            if (c >= 0x0001 && c <= 0x007F)
            {
                bytes.WriteByte((byte)c);
            }
            else if (c <= 0x07FF)
            {
                // U+0000 fails the first test and comes here, giving C0 80; 'é' U+00E9 gives C3
                // A9.
                bytes.WriteByte((byte)(0xC0 | (c >> 6)));
                bytes.WriteByte((byte)(0x80 | (c & 0x3F)));
            }
            else
            {
                // Three-byte form for U+0800 and above, with each surrogate half encoded on its
                // own: '€' U+20AC gives E2 82 AC.
                bytes.WriteByte((byte)(0xE0 | (c >> 12)));
                bytes.WriteByte((byte)(0x80 | ((c >> 6) & 0x3F)));
                bytes.WriteByte((byte)(0x80 | (c & 0x3F)));
            }
        }
        // Checked before anything reaches buffer, so a string that is too long leaves the output
        // unchanged.
        if (bytes.Length > 65535)
        {
            throw new FormatException("encoded string too long: " + bytes.Length + " bytes");
        }
        WriteShort((int)bytes.Length);
        bytes.WriteTo(buffer);
    }

    public byte[] ToByteArray() => buffer.ToArray();
}
