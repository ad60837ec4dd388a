// Packet reader of the main assembly: big-endian like Java's DataInputStream (ReadUTF = u16 length + modified UTF-8).
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

/// <summary>
/// Reads from one byte array with a single cursor; each Read call consumes its bytes in turn, so
/// fields must be read in exactly the order they were written.
/// </summary>
public class DataInputStream
{
    private readonly byte[] data;
    private int position;

    public DataInputStream(byte[] data)
    {
        this.data = data;
    }

    private ReadOnlySpan<byte> Take(int count)
    {
        // On a short read it throws before moving position, so the cursor stays where it was; the
        // returned span is a view over the caller's array, not a copy.
        if (position + count > data.Length)
        {
            throw new EndOfStreamException();
        }
        var span = new ReadOnlySpan<byte>(data, position, count);
        position += count;
        return span;
    }

    public byte ReadByte() => Take(1)[0];

    public sbyte ReadSByte() => (sbyte)Take(1)[0];

    public bool ReadBool() => Take(1)[0] != 0;

    public short ReadShort() => BinaryPrimitives.ReadInt16BigEndian(Take(2));

    public int ReadInt() => BinaryPrimitives.ReadInt32BigEndian(Take(4));

    public long ReadLong() => BinaryPrimitives.ReadInt64BigEndian(Take(8));

    public float ReadFloat() => BitConverter.Int32BitsToSingle(ReadInt());

    // Java readUTF: unsigned 16-bit byte count, then modified UTF-8.
    public string ReadUTF()
    {
        // The cast makes the length unsigned: bytes FF FF give 65535, not -1.
        int length = (ushort)ReadShort();
        var bytes = Take(length);
        var sb = new StringBuilder(length);
        for (int i = 0; i < bytes.Length;)
        {
            int a = bytes[i];
            if (a < 0x80)
            {
                sb.Append((char)a);
                i += 1;
            }
            else if ((a & 0xE0) == 0xC0 && i + 1 < bytes.Length)
            {
                // Two-byte form, e.g. C3 A9: (0x03 << 6) | 0x29 = 0xE9, giving 'é'.
                sb.Append((char)(((a & 0x1F) << 6) | (bytes[i + 1] & 0x3F)));
                i += 2;
            }
            else if ((a & 0xF0) == 0xE0 && i + 2 < bytes.Length)
            {
                sb.Append((char)(((a & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F)));
                i += 3;
            }
            else
            {
                // A lead byte of another form, or a sequence cut off by the end of the string,
                // ends up here; the cursor already sits past the whole string.
                throw new FormatException("malformed modified UTF-8 at byte " + i);
            }
        }
        return sb.ToString();
    }
}
