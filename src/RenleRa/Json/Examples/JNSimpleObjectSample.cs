/*
 * Round-trips a sample model through Newtonsoft.Json. It builds the model with fixed values,
 * serializes it to a JSON string, deserializes that string into a new instance and logs the length
 * of the list read back.
 */
using System.Collections.Generic;
using RenleRa.Json.Examples;
using UnityEngine;

namespace RenleRa.Json.Examples {
    public class JNSimpleObjectSample {
        public void Sample()
        {
            JNSimpleObjectModel modelWrite = new JNSimpleObjectModel
            {
                IntValue = 5,
                FloatValue = 4.98f,
                StringValue = "Simple Object",
                IntList = new List<int> { 4, 7, 25, 34 },
                ObjectType = JNObjectType.BaseClass
            };

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(modelWrite);

            JNSimpleObjectModel modelRead = Newtonsoft.Json.JsonConvert.DeserializeObject<JNSimpleObjectModel>(json);

            // With the four integers written above, a faithful round trip logs 4.
            Debug.Log(modelRead.IntList.Count);
        }
    }
}
