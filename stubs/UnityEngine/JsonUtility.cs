// Stand-in for the Unity engine (UnityEngine.JsonUtility): JSON on Newtonsoft.Json with the
// engine's serialization rules: public and [SerializeField] fields only, no properties, no
// [NonSerialized] fields, no engine object references; nested [Serializable] types, arrays and
// List<T>; enums as numbers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Serializes objects to JSON and back through one shared Newtonsoft.Json serializer. Its
    /// contract resolver keeps only public or [SerializeField] instance fields of serializable
    /// types, gathered from base classes down to the type itself, and reads and writes them through
    /// reflection. ToJson(null) gives an empty string. FromJson gives default for null or empty
    /// input, and throws ArgumentException for a top-level array or a parse failure.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            using (var text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                {
                    serializer.Serialize(writer, obj);
                }
                return text.ToString();
            }
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            if (json.TrimStart().StartsWith("["))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    return serializer.Deserialize<T>(reader);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        /// <summary>Contracts that hold the fields the engine would serialize, and nothing else.</summary>
        sealed class FieldsResolver : DefaultContractResolver
        {
            static readonly Assembly engine = typeof(Object).Assembly;

            public FieldsResolver()
            {
                IgnoreSerializableInterface = true;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                contract.DefaultCreatorNonPublic = false;
                contract.DefaultCreator = () => Create(objectType);
                return contract;
            }

            /// <summary>Runs the parameterless constructor if there is one, as field initializers need it.</summary>
            static object Create(Type type)
            {
                if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    return Activator.CreateInstance(type, true);
                }
                return FormatterServices.GetUninitializedObject(type);
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineObject(t); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                var properties = new List<JsonProperty>();
                foreach (var field in chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (!Serialized(field) || properties.Any(p => p.PropertyName == field.Name))
                    {
                        continue;
                    }
                    var property = CreateProperty(field, memberSerialization);
                    property.PropertyName = field.Name;
                    property.Readable = true;
                    property.Writable = true;
                    property.Ignored = false;
                    property.ValueProvider = new FieldValue(field);
                    properties.Add(property);
                }
                return properties;
            }

            static bool IsEngineObject(Type t) => t.Assembly == engine && typeof(Object).IsAssignableFrom(t);

            static bool Serialized(FieldInfo field)
            {
                if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
                {
                    return false;
                }
                return (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && SerializableType(field.FieldType, true);
            }

            static bool SerializableType(Type t, bool allowCollection)
            {
                if (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr) || t.IsEnum || t == typeof(string))
                {
                    return true;
                }
                // A field holding an engine object reference is dropped here, whereas Unity writes
                // such a reference as an instanceID entry.
                if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer)
                {
                    return false;
                }
                if (t.IsArray)
                {
                    return allowCollection && t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), false);
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return allowCollection && SerializableType(t.GetGenericArguments()[0], false);
                }
                if (t.Assembly == typeof(object).Assembly)
                {
                    return false;
                }
                return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Assembly == engine && t.Namespace == "UnityEngine";
            }
        }

        /// <summary>Reads and writes one field; a null string or collection is written empty, as the engine does.</summary>
        sealed class FieldValue : IValueProvider
        {
            readonly FieldInfo field;

            public FieldValue(FieldInfo field)
            {
                this.field = field;
            }

            public void SetValue(object target, object value) => field.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                Type t = field.FieldType;
                if (value != null)
                {
                    return value;
                }
                if (t == typeof(string))
                {
                    return "";
                }
                if (t.IsArray)
                {
                    return Array.CreateInstance(t.GetElementType(), 0);
                }
                // A null field of a nested [Serializable] class is written as null here. Unity's
                // serializer has no null for such fields and writes an object holding the type's
                // default field values instead.
                return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t) : null;
            }
        }
    }
}
