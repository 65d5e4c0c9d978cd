// Stand-in for LiteNetLib's early NetDataWriter (Reset and raw Put of bytes).
using System;

namespace LiteNetLib.Utils
{
    public class NetDataWriter
    {
        private byte[] _data = new byte[64];
        private int _length;

        internal byte[] Data { get { return _data; } }
        internal int Length { get { return _length; } }

        public void Reset()
        {
            _length = 0;
        }

        /// <summary>Appends the bytes as they are, with no length prefix.</summary>
        public void Put(byte[] data)
        {
            if (_length + data.Length > _data.Length)
                Array.Resize(ref _data, Math.Max(_length + data.Length, _data.Length * 2));
            Buffer.BlockCopy(data, 0, _data, _length, data.Length);
            _length += data.Length;
        }
    }
}
