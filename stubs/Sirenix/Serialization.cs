// Stand-in for Sirenix.Serialization (Odin serializer): JSON handed on to Newtonsoft.Json, serializing fields as Odin does.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Sirenix.Serialization
{
    public enum DataFormat { Binary = 0, JSON = 1, Nodes = 2 }

    public class SerializationContext { }
    public class DeserializationContext { }

    public static class SerializationUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            ContractResolver = new FieldResolver(),
        };

        public static byte[] SerializeValue<T>(T value, DataFormat format, SerializationContext context = null)
            => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, typeof(T), Json(format)));

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format, DeserializationContext context = null)
            => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), Json(format));

        /// <summary>
        /// DataFormat.Binary throws here, while Odin serializes it.
        /// </summary>
        private static JsonSerializerSettings Json(DataFormat format)
            => format == DataFormat.JSON ? Settings : throw new NotSupportedException("Only DataFormat.JSON is supported here");

        /// <summary>Public instance fields and non-public ones marked [SerializeField]/[OdinSerialize]; no properties.</summary>
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type t)
                => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name is "SerializeField" or "OdinSerializeAttribute"))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (!t.IsValueType && t.GetConstructor(Type.EmptyTypes) == null) c.DefaultCreator = () => FormatterServices.GetUninitializedObject(t);
                return c;
            }
        }
    }
}
