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
        public short Position => (short)bytes.Count;
        public byte[] ToArray() => bytes.ToArray();

        void Put(byte[] b) => bytes.AddRange(b);
        public void Write(byte value) => bytes.Add(value);
        public void Write(sbyte value) => bytes.Add((byte)value);
        public void Write(bool value) => bytes.Add(value ? (byte)1 : (byte)0);
        public void Write(char value) => Write((ushort)value);
        public void Write(short value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(ushort value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(int value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(uint value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(long value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(ulong value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(float value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(double value) => Put(Little(BitConverter.GetBytes(value)));
        public void Write(string value)
        {
            if (value == null) { WritePackedUInt32(0); return; }
            byte[] b = Encoding.UTF8.GetBytes(value);
            WritePackedUInt32((uint)b.Length + 1);
            Put(b);
        }
        public void Write(byte[] buffer, int count) { for (int i = 0; i < count; i++) bytes.Add(buffer[i]); }

        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        public void WritePackedUInt64(ulong value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                if (value != 0) b |= 0x80;
                bytes.Add(b);
            } while (value != 0);
        }

        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Vector4 value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(Color32 value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(NetworkIdentity value) => Write(value ? value.netId : NetworkInstanceId.Zero);
        public void Write(GameObject value)
        {
            NetworkIdentity id = value ? value.GetComponent<NetworkIdentity>() : null;
            if (value && !id) Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
            Write(id ? id.netId : NetworkInstanceId.Zero);
        }
        public void Write(Transform value) => Write(value ? value.gameObject : null);

        static byte[] Little(byte[] b) { if (!BitConverter.IsLittleEndian) Array.Reverse(b); return b; }
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int pos;

        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? new byte[0]; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public uint Position => (uint)pos;
        public int Length => buffer.Length;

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
        public sbyte ReadSByte() => (sbyte)Take(1)[0];
        public bool ReadBoolean() => Take(1)[0] != 0;
        public char ReadChar() => (char)ReadUInt16();
        public short ReadInt16() => BitConverter.ToInt16(Take(2), 0);
        public ushort ReadUInt16() => BitConverter.ToUInt16(Take(2), 0);
        public int ReadInt32() => BitConverter.ToInt32(Take(4), 0);
        public uint ReadUInt32() => BitConverter.ToUInt32(Take(4), 0);
        public long ReadInt64() => BitConverter.ToInt64(Take(8), 0);
        public ulong ReadUInt64() => BitConverter.ToUInt64(Take(8), 0);
        public float ReadSingle() => BitConverter.ToSingle(Take(4), 0);
        public double ReadDouble() => BitConverter.ToDouble(Take(8), 0);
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
        public byte[] ReadBytes(int count)
        {
            if (count < 0 || pos + count > buffer.Length) throw new IndexOutOfRangeException($"NetworkReader: read of {count} bytes at {pos} is past the end ({buffer.Length})");
            var b = new byte[count];
            Array.Copy(buffer, pos, b, 0, count);
            pos += count;
            return b;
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

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Vector4 ReadVector4() => new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject()
        {
            var id = ReadNetworkId();
            if (id.IsEmpty()) return null;
            return NetworkServer.active ? NetworkServer.FindLocalObject(id) : ClientScene.FindLocalObject(id);
        }
        public NetworkIdentity ReadNetworkIdentity()
        {
            var go = ReadGameObject();
            return go ? go.GetComponent<NetworkIdentity>() : null;
        }
        public Transform ReadTransform()
        {
            var go = ReadGameObject();
            return go ? go.transform : null;
        }
    }
}
