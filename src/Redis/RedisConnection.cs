using System;
using CALNELIA.Utility;
using StackExchange.Redis;

namespace CALNELIA.Redis.Cache
{
    /// <summary>
    /// The one shared connection to Redis (appSetting "Redis.Connection"), made on first use.
    /// </summary>
    public static class RedisConnection
    {
        private static readonly Lazy<ConnectionMultiplexer> Connection =
            new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(ConfigHelper.RedisConnection));

        public static ConnectionMultiplexer Multiplexer => Connection.Value;

        public static IDatabase Database(int db) => Multiplexer.GetDatabase(db);

        /// <summary>The first configured server, for commands such as KEYS/SCAN.</summary>
        public static IServer Server()
        {
            var endpoints = Multiplexer.GetEndPoints();
            return Multiplexer.GetServer(endpoints[0]);
        }
    }
}
