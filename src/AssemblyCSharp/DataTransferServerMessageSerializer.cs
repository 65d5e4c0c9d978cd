/*
 * Converts DataTransferServerMessage objects to and from compact JSON with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace AssemblyCSharp
{
    public class DataTransferServerMessageSerializer
    {
        public DataTransferServerMessageSerializer()
        {
        }

        /// <summary>
        /// Returns null instead of throwing when the JSON is invalid.
        /// </summary>
        public static DataTransferServerMessage DeSerializeDataTransferServerMessage(string ServerMessage)
        {
            // Callers must check for null: a parse error is logged here and swallowed.
            DataTransferServerMessage item = null;
            try
            {
                item = JsonConvert.DeserializeObject<DataTransferServerMessage>(ServerMessage);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.ToString());
            }
            return item;
        }

        public static string SerializeDataTransferServerMessage(DataTransferServerMessage ServerMessage)
        {
            // Formatting.None writes the whole message on one line without indentation.
            return JsonConvert.SerializeObject(ServerMessage, Formatting.None);
        }
    }
}
