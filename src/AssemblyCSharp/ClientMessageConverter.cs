/*
 * Fills a SecondScreenClientMessage from a JObject during deserialization. "cid" is read first,
 * and "tst" and "ssmt" are read only when "cid" is present. Any conversion error is logged, and
 * the partly filled message is still returned.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace AssemblyCSharp
{

    public class ClientMessageConverter : JsonCreationConverter<SecondScreenClientMessage>
    {
        protected override SecondScreenClientMessage Create(Type objectType, JObject jObject)
        {
            SecondScreenClientMessage sscm = new SecondScreenClientMessage();

            try
            {
                if (jObject["cid"] != null)
                {
                    sscm.ClientIdentificator = (string)jObject["cid"];

                    if (jObject["tst"] != null)
                    {
                        sscm.MessageTimestamp = (long)jObject["tst"];
                    }

                    if (jObject["ssmt"] != null)
                    {
                        // The number is cast through int, so values outside the enum's defined
                        // members still convert without error.
                        sscm.MessageType = (SecondScreenClientMessageType)(int)jObject["ssmt"];
                    }
                }
            }

            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
            return sscm;
        }
    }
}
