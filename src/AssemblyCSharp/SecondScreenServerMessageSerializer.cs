/*
 * Converts server messages between compact JSON and objects, and the shape of the JSON depends on
 * the message type. Writing always emits sid, ssmt, tst and sguid. It then adds exguid and pp for
 * start or stop presentation messages that carry PresInfo, or a nested idata object for
 * identification messages that carry IdData. Reading goes through ServerMessageConverter.Create,
 * which rebuilds the object field by field and reads only the keys that fit the type in ssmt. Both
 * directions log failures through Debug.Log instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace AssemblyCSharp
{
    public class SecondScreenServerMessageSerializer
    {
        public SecondScreenServerMessageSerializer()
        {
        }

        /// <summary>
        /// Returns null when Json.NET throws outside the converter. A failure inside Create is
        /// caught there and yields a partly filled message instead.
        /// </summary>
        public static SecondScreenServerMessage DeSerializeSecondScreenServerMessage(string ServerMessage)
        {
            SecondScreenServerMessage item = null;
            try
            {
                item = JsonConvert.DeserializeObject<SecondScreenServerMessage>(ServerMessage, new ServerMessageConverter());
            }
            catch(Exception ex)
            {
                Debug.Log(ex.ToString());
            }
            return item;
        }


        /// <summary>
        /// ServerMessage must not be null. Formatting.None keeps the whole object on one line with
        /// no whitespace.
        /// </summary>
        public static string SerializeSecondScreenServerMessage(SecondScreenServerMessage ServerMessage)
        {

    
            
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                writer.Formatting = Formatting.None;
                writer.WriteStartObject();

                writer.WritePropertyName("sid");
                writer.WriteValue(ServerMessage.ServerID);
                writer.WritePropertyName("ssmt");
                writer.WriteValue((Int32)ServerMessage.MessageType);
                writer.WritePropertyName("tst");
                writer.WriteValue(ServerMessage.MessageTimestamp);
                writer.WritePropertyName("sguid");
                // The D format writes 32 hex digits in hyphenated groups of 8-4-4-4-12, the form
                // new Guid(string) reads back.
                writer.WriteValue(ServerMessage.ServerGuid.ToString("D"));
                if (ServerMessage.MessageType == SecondScreenServerMessageType.StartPresentation
                || ServerMessage.MessageType == SecondScreenServerMessageType.StopPresentation)
                {
                    // Without PresInfo a start or stop message still goes out, just without exguid
                    // and pp. The reader then leaves those PresInfo fields at their defaults.
                    if (ServerMessage.PresInfo != null)
                    {
                        writer.WritePropertyName("exguid");
                        writer.WriteValue(ServerMessage.PresInfo.ExperienceID.ToString("D"));
                        writer.WritePropertyName("pp");
                        writer.WriteValue(ServerMessage.PresInfo.PresenterPort);
               
                    }
                }
                else if (ServerMessage.MessageType == SecondScreenServerMessageType.DeliverIdentification
                && ServerMessage.IdData != null)
                {
                    writer.WritePropertyName("idata");
                    writer.WriteStartObject();
                    // When IdData has no ApplicationInfo the output holds an empty object,
                    // idata:{}, which the reader turns into an IdentificationData with no AppInfo.
                    if (ServerMessage.IdData.ApplicationInfo != null)
                    {
                        writer.WritePropertyName("hstapp");
                        writer.WriteStartObject();
                        writer.WritePropertyName("appnm");
                        writer.WriteValue(ServerMessage.IdData.ApplicationInfo.ApplicationName);
                        writer.WritePropertyName("appvs");
                        writer.WriteValue(ServerMessage.IdData.ApplicationInfo.ApplicationVersion);
                        writer.WritePropertyName("appicn");
                        writer.WriteValue(ServerMessage.IdData.ApplicationInfo.AppIcon);
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
            return sb.ToString();
        }

    }

    /// <summary>
    /// Builds SecondScreenServerMessage objects by hand for Json.NET, choosing which keys to read
    /// from the numeric ssmt value.
    /// </summary>
    public class ServerMessageConverter: JsonCreationConverter<SecondScreenServerMessage>
    {
        /// <summary>
        /// Any exception inside, such as a malformed GUID string or a token of the wrong type, is
        /// logged. The message is then returned with whatever was set before the failure, so this
        /// method does not return null.
        /// </summary>
        protected override SecondScreenServerMessage Create(Type objectType, JObject jObject)
        {
            // MessageArrivalTime takes DateTime.Now here, so it records when the JSON was parsed.
            SecondScreenServerMessage msg = new SecondScreenServerMessage();
            try
            {
                // A message without sid is returned with every field at its default, so its type,
                // timestamp and payload keys are ignored too.
                if(jObject["sid"] != null)
                {
                    msg.ServerID = (string)jObject["sid"];

                    if (jObject["tst"] != null)
                        msg.MessageTimestamp = (long)jObject["tst"];

                    if (jObject["ssmt"] != null)
                    {
                        // The integer is cast to the enum without a range check. A number that no
                        // case matches falls to default and keeps only sid and tst.
                        msg.MessageType = (SecondScreenServerMessageType)(int)jObject["ssmt"];
                        switch (msg.MessageType)
                        {
                            case SecondScreenServerMessageType.DeliverIdentification:
                                if (jObject["idata"] != null)
                                {
                                    msg.IdData = new IdentificationData();
                                    // The cast throws if idata is not a JSON object, and that
                                    // lands in the catch below.
                                    JObject objData = (JObject)jObject["idata"];

                                    if (objData["hstapp"] != null)
                                    {
                                        msg.IdData.ApplicationInfo = new AppInfo();
                                        JObject objAppInfo = (JObject)objData["hstapp"];
                                        if (objAppInfo["appnm"] != null)
                                            msg.IdData.ApplicationInfo.ApplicationName = (string)objAppInfo["appnm"];
                                        if (objAppInfo["appvs"] != null)
                                            msg.IdData.ApplicationInfo.ApplicationVersion = (string)objAppInfo["appvs"];
                                        if (objAppInfo["appicn"] != null)
                                            msg.IdData.ApplicationInfo.AppIcon = (string)objAppInfo["appicn"];
                                    }
                                   
                                }
                                // sguid is read only in this case, so every other type leaves
                                // ServerGuid as Guid.Empty even though the writer always sends it.
                                if (jObject["sguid"] != null)
                                {
                                    msg.ServerGuid = new Guid((string)jObject["sguid"]);
                                }
                                break;
                            case SecondScreenServerMessageType.RejectIdentification:
                                // ignore: don't use the identification info from the message
                                break;
                            case SecondScreenServerMessageType.StartPresentation:
                            case SecondScreenServerMessageType.StopPresentation:
                                // PresInfo is created before any key is read, so a start or stop
                                // message that reaches this case always comes back with a non-null
                                // PresInfo.
                                msg.PresInfo = new PresentationInfo();
                                if (jObject["pp"] != null)
                                    msg.PresInfo.PresenterPort = (Int16)jObject["pp"];
                                if (jObject["exguid"] != null)
                                {
                                    msg.PresInfo.ExperienceID = new Guid((string)jObject["exguid"]);
                                }
                                break;
                            case SecondScreenServerMessageType.None:
                                break;
                            default:
                                break;
                        }
                    }
                }
            }catch(Exception ex)
            {
                Debug.Log(ex.ToString());
            }
           
            return msg;
        }
    }
}
