/*
 * Turns values to and from the RedisValue form used by StackExchange.Redis.
 */
using StackExchange.Redis;
using System.Web;

namespace CALNELIA.Web.Infrastructure
{
    public interface ITempDataSerializer
    {
        RedisValue Serialize(object value);
        object Deserialize(RedisValue value);
    }
}
