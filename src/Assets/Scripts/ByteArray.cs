/*
 * Binary buffer for the message classes: an instance either appends values to a growing byte list
 * or reads them from a fixed array at a moving readPos, depending on the constructor. Integers go
 * in network (big-endian) order, float and double in host order, and strings and byte arrays carry
 * a UInt16 length prefix. Reads do no bounds checks of their own, so a short buffer surfaces as an
 * exception from the array access or BitConverter.
 */
using System;
using System.Collections.Generic; 
using System.Text;
using System.Net;

public class ByteArray
{
    /// <summary>
    /// Only the parameterless constructor creates writeBytes and only the other two set readBytes,
    /// so size, getBytes, insert, update and write need a writing instance, and the read members
    /// need a reading one.
    /// </summary>
    List<Byte> writeBytes;
    Byte[] readBytes;
    /// <summary>
    /// Index of the next unread byte; each read advances it by the bytes consumed, and being public
    /// it can be moved from outside.
    /// </summary>
    public int readPos; //可读取位置 

    public ByteArray()
    {
        writeBytes = new List<Byte>();
    }

    public ByteArray(Byte[] data, int pos = 0)
    {
        readBytes = data;
        readPos = pos;
    }

    public ByteArray(string data, int pos = 0)
    {
        // The string's UTF-8 bytes become the read buffer.
        readBytes = Encoding.UTF8.GetBytes(data);
        readPos = pos;
    }

    public int size
    {
        get { return writeBytes.Count; }
    }
    //读取结束
    public bool end
    {
        // Becomes true once readPos reaches or passes the buffer length, e.g. after all 6 bytes of
        // a 6-byte array are read.
        get { return readPos >= readBytes.Length; }
    }

    //获得字节
    public Byte[] getBytes()
    {
        return writeBytes.ToArray();
    }

    //HEX
    public string getStr()
    {
        string str = string.Empty;
        Byte[] bytes = getBytes();
        foreach (Byte b in bytes)
        {
            // Each byte becomes two uppercase hex digits and a space, so bytes 0x0A and 0xFF give
            // "0A FF " with a trailing space.
            str += b.ToString("X2") + " ";
        }
        return str;
    }

    //插入
    public void insert(UInt16 v, int p)
    {
        // Inserts two big-endian bytes at index p and shifts the rest, so later offsets grow by 2;
        // p equal to size appends.
        v = (ushort)IPAddress.HostToNetworkOrder((Int16)v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.InsertRange(p, buf);
    }

    public void update(UInt32 v, int p)
    {
        // Overwrites 4 bytes from p in place without changing size, so p + 4 must not exceed size.
        v = (UInt32)IPAddress.HostToNetworkOrder((Int32)v);
        Byte[] buf = BitConverter.GetBytes(v);

        for (int i = 0; i < buf.Length; i++)
        {
            writeBytes[p + i] = buf[i];
        }
    }

    public void update(UInt64 v, int p)
    {
        v = (UInt64)IPAddress.HostToNetworkOrder((Int64)v);
        Byte[] buf = BitConverter.GetBytes(v);

        for (int i = 0; i < buf.Length; i++)
        {
            writeBytes[p + i] = buf[i];
        }
    }

    //写入数据
    public void write(sbyte v)
    {
        writeBytes.Add((Byte)v);
    }

    public void write(Byte v)
    {
        writeBytes.Add(v);
    }

    public void write(Int16 v)
    {
        v = IPAddress.HostToNetworkOrder(v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(UInt16 v)
    {
        // The casts to and from Int16 only reinterpret the bits: 0x1234 goes out as 12 34 and
        // 0xFFFF as FF FF.
        v = (ushort)IPAddress.HostToNetworkOrder((Int16)v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(Int32 v)
    {
        v = IPAddress.HostToNetworkOrder(v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(UInt32 v)
    {
        v = (UInt32)IPAddress.HostToNetworkOrder((Int32)v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(Int64 v)
    {
        v = IPAddress.HostToNetworkOrder(v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(UInt64 v)
    {
        v = (UInt64)IPAddress.HostToNetworkOrder((Int64)v);
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(float v)
    {
        // No byte swap, so the 4 bytes follow the host's own order.
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(double v)
    {
        Byte[] buf = BitConverter.GetBytes(v);
        writeBytes.AddRange(buf);
    }

    public void write(string v)
    {
        // The prefix counts bytes, not characters: "é" is 2 UTF-8 bytes, so it writes 00 02 C3 A9.
        Byte[] buf = Encoding.UTF8.GetBytes(v);
        write(buf);
    }
    
    public void write(Byte[] v)
    {
        // The length is a UInt16, so one field carries at most 65535 bytes.
        write((UInt16)v.Length);
        writeBytes.AddRange(v);
    }


    //读取数据
    public void read(ref sbyte v)
    {
        v = (sbyte)readBytes[readPos];
        readPos += 1;
    }

    public void read(ref Byte v)
    {
        v = readBytes[readPos];
        readPos += 1;
    }

    public void read(ref Int16 v)
    {
        v = BitConverter.ToInt16(readBytes, readPos);
        v = IPAddress.NetworkToHostOrder(v);
        readPos += 2;
    }

    public void read(ref UInt16 v)
    {
        v = BitConverter.ToUInt16(readBytes, readPos);
        v = (ushort)IPAddress.NetworkToHostOrder((Int16)v);
        readPos += 2;
    }

    public void read(ref Int32 v)
    {
        v = BitConverter.ToInt32(readBytes, readPos);
        v = IPAddress.NetworkToHostOrder(v);
        readPos += 4;
    }

    public void read(ref UInt32 v)
    {
        v = BitConverter.ToUInt32(readBytes, readPos);
        v = (UInt32)IPAddress.NetworkToHostOrder((Int32)v);
        readPos += 4;
    }

    public void read(ref Int64 v)
    {
        v = BitConverter.ToInt64(readBytes, readPos);
        v = IPAddress.NetworkToHostOrder(v);
        readPos += 8;
    }

    public void read(ref UInt64 v)
    {
        v = BitConverter.ToUInt64(readBytes, readPos);
        v = (UInt64)IPAddress.NetworkToHostOrder((Int64)v);
        readPos += 8;
    }

    public void read(ref float v)
    {
        v = BitConverter.ToSingle(readBytes, readPos);
        readPos += 4;
    }

    public void read(ref double v)
    {
        v = BitConverter.ToDouble(readBytes, readPos);
        readPos += 8;
    }

    /// <summary>
    /// Reads the UInt16 byte count and decodes exactly that many bytes as UTF-8, leaving readPos
    /// just past the string; a count of 0 yields an empty string.
    /// </summary>
    public void read(ref string str)
    {
        UInt16 len = 0;
        read(ref len);

        str = Encoding.UTF8.GetString(readBytes, readPos, len);
        readPos += len;
    }

    /// <summary>
    /// Copies length raw bytes with no prefix, unlike read(ref string), and advances readPos by
    /// length.
    /// </summary>
    public byte[] readByteArray(int length)
    {
        byte[] array = new byte[length];

        Array.Copy(readBytes, readPos, array, 0, length);

        readPos += length;

        return array;
    }
}
