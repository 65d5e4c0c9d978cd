// Stand-in for LiteNetLib's early NetDataReader (AvailableBytes and GetBytes over one received message).
using System;

namespace LiteNetLib.Utils
{
    /// <summary>Holds its own copy of the message, so the callee may read it at any time.</summary>
    public class NetDataReader
    {
        private readonly byte[] _data;
        private int _position;

        internal NetDataReader(byte[] data)
        {
            _data = data;
        }

        public int AvailableBytes { get { return _data.Length - _position; } }

        public void GetBytes(byte[] destination, int count)
        {
            Buffer.BlockCopy(_data, _position, destination, 0, count);
            _position += count;
        }
    }
}
