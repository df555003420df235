/*
 * Defines the binary packet format for both directions on the socket. SocketReader is fed raw
 * bytes in arbitrary pieces. It first fills a 10-byte head, from which it checks a marker byte and
 * extracts a big-endian body length, a protocol ID and an error code, and then collects the body.
 * Once a packet is complete, its Read methods walk the body as fields, each prefixed by a two-byte
 * length. SocketWriter builds an outgoing packet with an 8-byte head and appends length-prefixed
 * fields in network byte order; BuildHead fills in the body length just before sending.
 */
using System;
using System.Net;
using System.Text;
using UnityEngine;


[SLua.CustomLuaClassAttribute]
public class SocketReader
{
    private const int HEAD_LENGTH = 10;

    private ushort _protocolID;
    private byte _errorCode;
    private byte[] _dataBytes = null;

    /// <summary>
    /// Counts head bytes while the head is filling, then body bytes received, and after completion
    /// serves as the read cursor.
    /// </summary>
    private int _index = 0;
    /// <summary>
    /// Stays zero until the head is parsed; a zero body length leaves it zero, but _dataBytes
    /// becoming non-null is what marks the head as done.
    /// </summary>
    private int _pkgSize = 0;
    private byte[] _headBytes = new byte[HEAD_LENGTH];

    public SocketReader()
    {
    }

    public ushort ProtocolID()
    {
        return _protocolID;
    }

    public byte Error()
    {
        return _errorCode;
    }

    public int InputRawData(byte[] bytes, int startIndex, int len)
    {
        // lastIndex is one past the last usable byte; whatever lies between startIndex and
        // lastIndex at the end is the unconsumed part.
        int lastIndex = startIndex + len;
        if (_pkgSize == 0)
        {
            int doCopyHeadLength = HEAD_LENGTH - _index;
            // Copies only what the head still lacks, so a head split across chunks is assembled
            // over several calls.
            doCopyHeadLength = Math.Min(doCopyHeadLength, len);
            Buffer.BlockCopy(bytes, startIndex, _headBytes, _index, doCopyHeadLength);
            startIndex += doCopyHeadLength;
            _index += doCopyHeadLength;

            if (_index == HEAD_LENGTH)
            {
                // Byte 1 selects which of bytes 2..6 holds the marker; e.g. 158 gives (158 - 128)
                // / 10 = 3, so byte 3 must be 166. Values below 148 or above 197 produce an index
                // outside 2..6 and are rejected.
                int skipLength = (_headBytes[1] - 128) / HEAD_LENGTH;
                if(skipLength < 2 || skipLength > 6)
                {
                    return -1;
                }
                if(_headBytes[skipLength] != 166)
                {
                    return -1;
                }

                byte[] lengthBytes = new byte[4];

                int lengthBytesIndex = 0;
                // The four bytes of 2..6 other than the marker, taken in order, form the length;
                // with the marker at byte 3 they are bytes 2, 4, 5 and 6.
                for(int i=2; i<=6; ++i)
                {
                    if(lengthBytesIndex < 4 && i != skipLength)
                    {
                        lengthBytes[lengthBytesIndex++] = _headBytes[i];
                    }
                }

                _pkgSize = BitConverter.ToInt32(lengthBytes, 0);
                // The body length is big-endian on the wire.
                _pkgSize = IPAddress.NetworkToHostOrder(_pkgSize);

                // The protocol ID is bytes 7–8, read in host byte order, unlike the length.
                _protocolID = BitConverter.ToUInt16(_headBytes, 7);

                _errorCode = _headBytes[9];
                _dataBytes = new byte[0];
                _index = 0;
                // The head is no longer needed; the empty, non-null _dataBytes now signals body
                // mode, and _index restarts at 0 to count body bytes.
                _headBytes = null;
            }
        }

        if (_dataBytes != null && _index < _pkgSize && startIndex < lastIndex)
        {
            // Never takes more than the body still needs, so bytes belonging to the next packet
            // stay in the caller's buffer.
            int doCopyBodyLength = Math.Min(_pkgSize - _index, lastIndex - startIndex);
            EnsureDataCapacity(_index + doCopyBodyLength);
            Buffer.BlockCopy(bytes, startIndex, _dataBytes, _index, doCopyBodyLength);
            startIndex += doCopyBodyLength;
            _index += doCopyBodyLength;
        }

        // Bytes consumed by this call. Example: with 4 head bytes already held, len 20 and an
        // 8-byte body, it takes 6 head bytes plus 8 body bytes, returns 14 and leaves 6 for the
        // next packet.
        return len - (lastIndex - startIndex);
    }

    private void EnsureDataCapacity(int required)
    {
        if (_dataBytes.Length >= required)
        {
            return;
        }
        // Grows to at least double the size and at least the required size rounded up past the
        // next multiple of 64, but never beyond the body size rounded the same way. Example: a
        // 100-byte body gives a cap of 128; a first piece of 40 bytes allocates 64, and reaching
        // 100 bytes allocates 128.
        long padded = ((long)_pkgSize / 64 + 1) * 64;
        long size = Math.Max((long)_dataBytes.Length * 2, ((long)required / 64 + 1) * 64);
        size = Math.Min(Math.Min(size, padded), int.MaxValue);
        byte[] newData = new byte[(int)size];
        // Only the first _index bytes are valid so far.
        Buffer.BlockCopy(_dataBytes, 0, newData, 0, _index);
        _dataBytes = newData;
    }

    public bool IsInputComplete()
    {
        // Once this is true, _index equals _pkgSize, so reads start at the end of the body unless
        // Seek is called first; Seek(0) rewinds to the first field.
        if(_dataBytes != null && _index == _pkgSize)
        {
            return true;
        }

        return false;
    }

    public SocketReader Seek(int index)
    {
        int sourceIndex = _index;
        // Walks from the start of the body, skipping index fields by their length prefixes; if a
        // read fails, the cursor returns to where it was. Returns this so reads can be chained.
        _index = 0;
        while(index > 0)
        {
            try
            {
                // The length prefix is read in host byte order.
                ushort size = BitConverter.ToUInt16(_dataBytes, _index);
                _index += 2 + size;
                index--;
            }
            catch (Exception)
            {
                _index = sourceIndex;
                Debug.LogError("SocketReader: Seek failed");
                break;
            }
        }

        return this;
    }

    public byte ReadByte()
    {
        // Every Read method reads the two-byte prefix, takes the value from the bytes that follow,
        // and advances by the prefix length rather than by the value's width. On any exception it
        // logs and returns the default value, possibly with the cursor already moved past the
        // prefix.
        byte val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = _dataBytes[_index];
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read byte failure");
        }
        return val;
    }

    public ushort ReadUInt16()
    {
        ushort val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = BitConverter.ToUInt16(_dataBytes, _index);
            // Converts from network order through the signed type; the casts leave the bits
            // unchanged.
            val = (ushort)IPAddress.NetworkToHostOrder((short)val);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read uint16 failed");
        }
        return val;
    }

    public uint ReadUInt32()
    {
        uint val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = BitConverter.ToUInt32(_dataBytes, _index);
            val = (uint)IPAddress.NetworkToHostOrder((int)val);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read uint32 failed");
        }
        return val;
    }

    public ulong ReadUInt64()
    {
        ulong val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = BitConverter.ToUInt64(_dataBytes, _index);
            val = (ulong)IPAddress.NetworkToHostOrder((long)val);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read uint64 failed");
        }
        return val;
    }

    public short ReadInt16()
    {
        short val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = BitConverter.ToInt16(_dataBytes, _index);
            val = IPAddress.NetworkToHostOrder(val);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read int16 failed");
        }
        return val;
    }

    public int ReadInt32()
    {
        int val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = BitConverter.ToInt32(_dataBytes, _index);
            val = IPAddress.NetworkToHostOrder(val);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read int32 failed");
        }
        return val;
    }

    public long ReadInt64()
    {
        long val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            val = BitConverter.ToInt64(_dataBytes, _index);
            val = IPAddress.NetworkToHostOrder(val);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read int64 failed");
        }
        return val;
    }

    public string ReadString()
    {
        string val = string.Empty;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            // Decodes exactly size bytes as UTF-8; e.g. a prefix of 5 followed by the bytes of
            // "hello".
            val = Encoding.UTF8.GetString(_dataBytes, _index, size);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read string failed");
        }
        return val;
    }

    public byte[] ReadBytes()
    {
        byte[] val = null;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            // A zero-length field yields an empty array; a failure returns null.
            val = new byte[size];
            Buffer.BlockCopy(_dataBytes, _index, val, 0, size);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read bytes failed");
        }
        return val;
    }

    public float ReadFloat()
    {
        float val = 0f;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            int tmpV = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(_dataBytes, _index));
            // Converts to host order, then reinterprets the four bytes as float bits, matching
            // SocketWriter.WriteFloat.
            val = BitConverter.ToSingle(BitConverter.GetBytes(tmpV), 0);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read float failed");
        }
        return val;
    }

    public double ReadDouble()
    {
        double val = 0;
        try
        {
            ushort size = BitConverter.ToUInt16(_dataBytes, _index);
            _index += 2;
            long tmpV = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(_dataBytes, _index));
            val = BitConverter.ToDouble(BitConverter.GetBytes(tmpV), 0);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("SocketReader: read double failed");
        }
        return val;
    }
}


[SLua.CustomLuaClassAttribute]
public class SocketWriter
{
    /// <summary>
    /// The 8-byte head holds byte 0 = 197, byte 1 a random 0–63, and bytes 5–6 the protocol ID,
    /// byte 7 the error code. BuildHead later sets byte 2 to 166 and bytes 3–4 to the body length.
    /// </summary>
    private const int HEAD_LENGTH = 8;

    private ushort _protocolID;
    private sbyte _errorCode;
    /// <summary>
    /// Grows in 1024-byte steps; only the first DataLength bytes are meaningful.
    /// </summary>
    private byte[] _data = new byte[1024];

    private int _index;

    public SocketWriter(ushort protocolID, sbyte error)
    {
        Array.Clear(_data, 0, _data.Length);

        _protocolID = protocolID;
        _errorCode = error;

        _data[0] = 197;
        // Each writer seeds its own generator from the hash of a fresh Guid.
        _data[1] = (byte)new System.Random(Guid.NewGuid().GetHashCode()).Next(0, 64);

        short ss = IPAddress.HostToNetworkOrder((short)_protocolID);
        byte[] tmp = BitConverter.GetBytes(ss);
        // HEAD_LENGTH - 3 is offset 5; the ID is written big-endian.
        Buffer.BlockCopy(tmp, 0, _data, HEAD_LENGTH - 3, tmp.Length);

        _data[HEAD_LENGTH - 1] = (byte)_errorCode;

        // Fields start right after the head.
        _index = HEAD_LENGTH;
    }

    static public SocketWriter New(ushort protocolID, sbyte error)
    {
        return new SocketWriter(protocolID, error);
    }

    public ushort ProtocolID()
    {
        return _protocolID;
    }

    public sbyte Error()
    {
        return _errorCode;
    }

    public byte[] Data()
    {
        return _data;
    }

    /// <summary>
    /// Head plus written fields; the array from Data() is longer, so senders must use this count.
    /// </summary>
    public int DataLength()
    {
        return _index;
    }

    public void BuildHead()
    {
        _data[2] = 166;

        // The body length excludes the head; e.g. one WriteInt32 makes _index 14 and writes 6 into
        // bytes 3–4 (HEAD_LENGTH - 5). An empty body leaves those bytes zero.
        ushort ss = (ushort)(_index - HEAD_LENGTH);
        if (ss > 0)
        {
            short s = IPAddress.HostToNetworkOrder((short)ss);
            byte[] tmp = BitConverter.GetBytes(s);
            Buffer.BlockCopy(tmp, 0, _data, HEAD_LENGTH - 5, tmp.Length);
        }
    }

    public void WriteByte(byte val)
    {
        // Every Write method lays down a two-byte big-endian length followed by the value in
        // big-endian order; e.g. WriteByte(7) appends 00 01 07 and advances _index by 3.
        ushort size = 1;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        _data[_index] = val;
        _index += size;
    }

    public void WriteBool(bool val)
    {
        ushort size = 1;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        _data[_index] = (byte)((val) ? 1 : 0);
        _index += size;
    }

    public void WriteUInt16(ushort val)
    {
        ushort size = 2;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        // Casting through short keeps the bits, so HostToNetworkOrder swaps the unsigned value
        // correctly.
        byte[] tmpVal = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)val));
        Buffer.BlockCopy(tmpVal, 0, _data, _index, size);
        _index += size;
    }

    public void WriteUInt32(uint val)
    {
        ushort size = 4;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        byte[] tmpVal = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)val));
        Buffer.BlockCopy(tmpVal, 0, _data, _index, size);
        _index += size;
    }

    public void WriteUInt64(ulong val)
    {
        ushort size = 8;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        byte[] tmpVal = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((long)val));
        Buffer.BlockCopy(tmpVal, 0, _data, _index, size);
        _index += size;

        tmpVal = null;
    }

    public void WriteInt16(short val)
    {
        ushort size = 2;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        val = IPAddress.HostToNetworkOrder(val);
        byte[] tmpVal = BitConverter.GetBytes(val);
        Buffer.BlockCopy(tmpVal, 0, _data, _index, size);
        _index += size;
    }

    public void WriteInt32(int val)
    {
        ushort size = 4;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        byte[] tmpVal = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(val));
        Buffer.BlockCopy(tmpVal, 0, _data, _index, size);
        _index += size;
    }

    public void WriteInt64(long val)
    {
        ushort size = 8;

        IncreaseCapacity(2 + size);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        val = IPAddress.HostToNetworkOrder(val);
        byte[] tmpVal = BitConverter.GetBytes(val);
        Buffer.BlockCopy(tmpVal, 0, _data, _index, size);
        _index += size;

        tmpVal = null;
    }

    public void WriteFloat(float val)
    {
        byte[] tmpVal = BitConverter.GetBytes(val);
        // Reinterprets the float's bits as an int so it is sent as a 4-byte big-endian field.
        int tmpV = BitConverter.ToInt32(tmpVal, 0);
        WriteInt32(tmpV);
    }

    public void WriteDouble(double val)
    {
        byte[] tmpVal = BitConverter.GetBytes(val);
        long tmpV = BitConverter.ToInt64(tmpVal, 0);
        WriteInt64(tmpV);
    }

    public void WriteString(string val)
    {
        try
        {
            byte[] bytesVal = Encoding.UTF8.GetBytes(val);
            // The length is the UTF-8 byte count, not the character count; a null string throws
            // inside GetBytes, which is only logged, and nothing is written.
            ushort size = (ushort)bytesVal.Length;

            IncreaseCapacity(2 + size);

            byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
            Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
            _index += lbyte.Length;

            Buffer.BlockCopy(bytesVal, 0, _data, _index, size);
            _index += size;
        }
        catch (Exception)
        {
            Debug.LogError("NetWriter : write string failed");
        }
    }

    public void WriteBytes(byte[] val)
    {
        // A null array writes nothing, not even a length prefix.
        if (val == null)
        {
            return;
        }

        ushort size = (ushort)val.Length;

        IncreaseCapacity(size + 4);

        byte[] lbyte = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)size));
        Buffer.BlockCopy(lbyte, 0, _data, _index, lbyte.Length);
        _index += lbyte.Length;

        Buffer.BlockCopy(val, 0, _data, _index, size);
        _index += size;

        val = null;
    }

    private void IncreaseCapacity(int length)
    {
        int tmpLength = _index + length;
        if (tmpLength > _data.Length)
        {
            // Rounds up past the next multiple of 1024; e.g. _index 1020 plus 10 needs 1030 and
            // allocates 2048.
            int size = ((tmpLength / 1024) + 1) * 1024;
            byte[] newData = new byte[size];
            Buffer.BlockCopy(_data, 0, newData, 0, _index);
            _data = null;
            _data = newData;
        }
    }
}
