// Stand-in for UnityEngine.Networking's NetworkWriter/NetworkReader (UNet, the engine's networking): bytes really written and read back.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    // Little-endian fixed-size values, packed (LEB128) uints, strings as packed UTF-8 length + bytes.
    public class NetworkWriter
    {
        readonly List<byte> bytes = new List<byte>();

        public NetworkWriter() { }
        public byte[] ToArray() => bytes.ToArray();

        void Put(byte[] b) => bytes.AddRange(b);
        public void Write(byte value) => bytes.Add(value);
        public void Write(bool value) => bytes.Add(value ? (byte)1 : (byte)0);
        public void Write(ushort value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(int value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(uint value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(float value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(string value)
        {
            if (value == null) { WritePackedUInt32(0); return; }
            byte[] b = Encoding.UTF8.GetBytes(value);
            // Unlike UNet, which writes a ushort byte count and reads null back as an empty
            // string, the count here is packed and one higher, so null (0) and "" (1) come back
            // apart.
            WritePackedUInt32((uint)b.Length + 1);
            Put(b);
        }

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        public void WritePackedUInt64(ulong value)
        {
            // This is plain LEB128, not UNet's packed form (one byte up to 240, marker bytes above
            // that), so these bytes don't match a real UNet stream; for example, 300 gives 0xAC
            // 0x02.
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                if (value != 0) b |= 0x80;
                bytes.Add(b);
            } while (value != 0);
        }

        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Color32 value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(GameObject value)
        {
            NetworkIdentity id = value ? value.GetComponent<NetworkIdentity>() : null;
            if (value && !id) Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
            Write(id ? id.netId : NetworkInstanceId.Zero);
        }

        static byte[] Little(byte[] b) { if (!BitConverter.IsLittleEndian) Array.Reverse(b); return b; }
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int pos;

        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? new byte[0]; }

        byte[] Take(int n)
        {
            if (n < 0 || pos + n > buffer.Length) throw new IndexOutOfRangeException($"NetworkReader: read of {n} bytes at {pos} is past the end ({buffer.Length})");
            var b = new byte[n];
            Array.Copy(buffer, pos, b, 0, n);
            pos += n;
            if (!BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }

        public byte ReadByte() => Take(1)[0];
        public bool ReadBoolean() => Take(1)[0] != 0;
        public ushort ReadUInt16() => BitConverter.ToUInt16(Take(2), 0);
        public int ReadInt32() => BitConverter.ToInt32(Take(4), 0);
        public uint ReadUInt32() => BitConverter.ToUInt32(Take(4), 0);
        public float ReadSingle() => BitConverter.ToSingle(Take(4), 0);
        public string ReadString()
        {
            uint n = ReadPackedUInt32();
            if (n == 0) return null;
            byte[] b = new byte[n - 1];
            if (pos + b.Length > buffer.Length) throw new IndexOutOfRangeException("NetworkReader: string past the end");
            Array.Copy(buffer, pos, b, 0, b.Length);
            pos += b.Length;
            return Encoding.UTF8.GetString(b);
        }

        public uint ReadPackedUInt32()
        {
            ulong v = ReadPackedUInt64();
            if (v > uint.MaxValue) throw new IndexOutOfRangeException("ReadPackedUInt32 out of range: " + v);
            return (uint)v;
        }
        public ulong ReadPackedUInt64()
        {
            ulong v = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                v |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return v;
            }
        }

        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject()
        {
            var id = ReadNetworkId();
            if (id.IsEmpty()) return null;
            return NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);
        }
    }
}
