/*
 * Pairs a received datagram's bytes with the local time it arrived.
 */
using System;

namespace Assets.Helpers
{
    public class RawMessageItem
    {
        public byte[] MessageRawData;
        public DateTime MessageArrivalTime;
    }
}
