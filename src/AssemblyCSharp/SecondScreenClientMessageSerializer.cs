/*
 * Turns client messages into compact JSON and back. Reading passes the text to Json.NET together
 * with a ClientMessageConverter, and if anything throws it logs the exception and returns null
 * instead of rethrowing. Writing builds the object by hand with the short keys cid, cdm, ssmt and
 * tst, so the property names on the class never appear in the output.
 */
using System;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;

namespace AssemblyCSharp
{
    public class SecondScreenClientMessageSerializer
    {
        public SecondScreenClientMessageSerializer()
        {
        }

        public static SecondScreenClientMessage DeSerializeSecondScreenClientMessage(string ClientMessage)
        {
            SecondScreenClientMessage item = null;
            try
            {
                item = JsonConvert.DeserializeObject<SecondScreenClientMessage>(ClientMessage, new ClientMessageConverter());
            }
            catch(Exception ex)
            {
                Debug.Log(ex.ToString());
            }
            return item;
        }

        /// <summary>
        /// Message must not be null: the first property read would throw, and nothing here catches
        /// that.
        /// </summary>
        public static string SerializeSecondScreenClientMessage(SecondScreenClientMessage Message)
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.None;
                writer.WriteStartObject();

                writer.WritePropertyName("cid");
                writer.WriteValue(Message.ClientIdentificator);
                writer.WritePropertyName("cdm");
                writer.WriteValue(Message.ClientDeviceModel);
                // type
                writer.WritePropertyName("ssmt");
                // The enum goes out as its integer value rather than its name.
                writer.WriteValue((Int32)Message.MessageType);
                // timestamp
                writer.WritePropertyName("tst");
                writer.WriteValue(Message.MessageTimestamp);

             

                writer.WriteEndObject();
            }
            return sb.ToString();
        }
    }
}
