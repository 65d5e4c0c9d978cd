// Stand-in for UnityEngine.JsonUtility (the engine's JSON serializer): fills the fields the engine serializes, through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Only FromJson is given in this stub, whereas the engine's JsonUtility also offers ToJson and
    /// FromJsonOverwrite.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            DateParseHandling = DateParseHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        });

        /// <summary>
        /// Makes a T and fills its fields from the JSON object. Keys are matched to field names
        /// exactly; fields without a key keep the value the constructor gave them.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException("type");
            if (type.IsAbstract || type.IsSubclassOf(typeof(Object))) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            JToken token;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    token = JToken.ReadFrom(reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("The document root must not be followed by other values.");
                    }
                }
            }
            catch (JsonReaderException e)
            {
                // The text after the prefix is Newtonsoft.Json's reader message, so its wording
                // differs from the engine's own parser errors.
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            if (token.Type != JTokenType.Object) throw new ArgumentException("JSON must represent an object type.");
            if (!(s_Serializer.ContractResolver.ResolveContract(type) is JsonObjectContract)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = EngineContractResolver.CreateInstance(type);
            EngineObjectConverter.Populate((JObject)token, target, s_Serializer);
            return target;
        }
    }

    /// <summary>
    /// Describes objects the way the engine's serializer sees them: public fields and
    /// [SerializeField] non-public fields of serializable types, base class fields first;
    /// never properties, static, readonly or [NonSerialized] fields.
    /// </summary>
    internal sealed class EngineContractResolver : DefaultContractResolver
    {
        static readonly EngineObjectConverter s_Converter = new EngineObjectConverter();

        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor != null) return constructor.Invoke(null);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            if (IsFieldContainer(objectType)) return CreateObjectContract(objectType);
            return base.CreateContract(objectType);
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            contract.Converter = s_Converter;
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            List<JsonProperty> properties = new List<JsonProperty>();
            HashSet<string> names = new HashSet<string>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(field) || !names.Add(field.Name)) continue;
                    JsonProperty property = base.CreateProperty(field, MemberSerialization.Fields);
                    property.PropertyName = field.Name;
                    property.Readable = true;
                    property.Writable = true;
                    property.Ignored = false;
                    property.ValueProvider = new ReflectionValueProvider(field);
                    properties.Add(property);
                }
            }
            return properties;
        }

        static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(field.FieldType, false);
        }

        /// <summary>Primitives, strings, enums, serializable classes and structs, and one level of T[] or List&lt;T&gt; of those.</summary>
        static bool IsSerializableType(Type type, bool isElement)
        {
            if (IsPlainValue(type)) return true;
            if (type.IsArray) return !isElement && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), true);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return !isElement && IsSerializableType(type.GetGenericArguments()[0], true);
            return IsFieldContainer(type) && (type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(Object).Assembly));
        }

        static bool IsPlainValue(Type type)
        {
            return (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr)) || type == typeof(string) || type.IsEnum;
        }

        /// <summary>A class or struct that the engine would write as an object of its fields.</summary>
        static bool IsFieldContainer(Type type)
        {
            if (IsPlainValue(type) || type.IsArray || type.IsInterface || type.IsAbstract || type.IsPointer || type.IsGenericTypeDefinition) return false;
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type)) return false;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            string space = type.Namespace ?? "";
            if (space == "System" || space.StartsWith("System.", StringComparison.Ordinal) || space.StartsWith("Newtonsoft.", StringComparison.Ordinal)) return false;
            return type.IsClass || type.IsValueType;
        }
    }

    /// <summary>Reads a JSON object into a field container, matching keys to field names exactly, as the engine does.</summary>
    internal sealed class EngineObjectConverter : JsonConverter
    {
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return false; } }
        public override bool CanConvert(Type objectType) { return true; }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return objectType.IsValueType ? EngineContractResolver.CreateInstance(objectType) : null;
            JToken token = JToken.Load(reader);
            if (token.Type != JTokenType.Object) throw new JsonSerializationException("Expected an object for " + objectType.Name + ".");
            object target = existingValue ?? EngineContractResolver.CreateInstance(objectType);
            Populate((JObject)token, target, serializer);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // This stub has no JSON writing at all, while the engine's JsonUtility.ToJson writes
            // these same fields.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets each serialized field that has a key of exactly its name. A nested object is filled in
        /// place, so its fields without a key keep their values. A value of the wrong kind leaves the
        /// field as it was.
        /// </summary>
        internal static void Populate(JObject json, object target, JsonSerializer serializer)
        {
            JsonObjectContract contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(target.GetType());
            foreach (JsonProperty property in contract.Properties)
            {
                JProperty entry = json.Property(property.PropertyName, StringComparison.Ordinal);
                if (entry == null) continue;
                try
                {
                    JsonObjectContract nested = serializer.ContractResolver.ResolveContract(property.PropertyType) as JsonObjectContract;
                    if (nested != null && entry.Value.Type == JTokenType.Object)
                    {
                        object current = property.ValueProvider.GetValue(target) ?? EngineContractResolver.CreateInstance(property.PropertyType);
                        Populate((JObject)entry.Value, current, serializer);
                        property.ValueProvider.SetValue(target, current);
                    }
                    else
                    {
                        property.ValueProvider.SetValue(target, entry.Value.ToObject(property.PropertyType, serializer));
                    }
                }
                catch (JsonException)
                {
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
                catch (OverflowException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }
    }
}
