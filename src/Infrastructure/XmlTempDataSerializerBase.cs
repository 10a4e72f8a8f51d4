/*
 * Base class for temp-data serializers that convert objects to and from Redis values through an
 * XmlObjectSerializer supplied by a subclass. Serialize and Deserialize each create a new
 * serializer on every call.
 */
using StackExchange.Redis;
using System.Runtime.Serialization;

namespace CALNELIA.Web.Infrastructure
{
    abstract class XmlTempDataSerializerBase : ITempDataSerializer
    {
        protected abstract XmlObjectSerializer CreateSerializer();

        public RedisValue Serialize(object value)
        {
            var serializer = CreateSerializer();
            return Extentions.WriteObject(serializer, value);
        }

        public object Deserialize(RedisValue value)
        {
            // A null Redis value comes back as null without creating a serializer.
            if (value.IsNull)
            {
                return null;
            }

            var serializer = CreateSerializer();
            return Extentions.ReadObject(serializer, value.ToString());
        }
    }
}
