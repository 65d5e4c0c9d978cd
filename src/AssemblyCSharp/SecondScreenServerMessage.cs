/*
 * Holds one server message: its type, server GUID, arrival time and timestamp, server name, and
 * the identification or presentation data. The arrival time defaults to the moment the object is
 * constructed.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Linq;


namespace AssemblyCSharp
{
    public class SecondScreenServerMessage
    {
        public SecondScreenServerMessageType MessageType;
        public Guid ServerGuid;
        public DateTime MessageArrivalTime = DateTime.Now;
        public long MessageTimestamp;
        public string ServerID = string.Empty;
        public IdentificationData IdData;
        public PresentationInfo PresInfo;
    }
}
