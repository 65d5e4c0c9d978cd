using System.Collections.Generic;

namespace RenleRa.Json.Examples
{
    /// <summary>
    /// The model JNSimpleObjectSample writes to JSON and reads back.
    /// </summary>
    public class JNSimpleObjectModel
    {
        public int IntValue { get; set; }
        public float FloatValue { get; set; }
        public string StringValue { get; set; }
        public List<int> IntList { get; set; }
        public JNObjectType ObjectType { get; set; }
    }
}
