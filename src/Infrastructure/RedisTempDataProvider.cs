/*
 * TempData travels through one Redis hash per user: loading reads every field back into a
 * case-insensitive dictionary, and saving replaces the whole hash. Both build the key through the
 * options' user provider, so a request's load and save reach the same hash only if it names the
 * same user both times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using CALNELIA.Utility;
using StackExchange.Redis;

namespace CALNELIA.Web.Infrastructure
{
    /// <summary>
    /// Keeps TempData in Redis, one hash a user ({KeyPrefix}{KeySeparator}{user}) with a field an entry, each
    /// value written by the options' serializer; it lives as long as a session.
    /// </summary>
    public class RedisTempDataProvider : ITempDataProvider
    {
        private readonly RedisTempDataProviderOptions _options;
        private readonly IDatabase _database;

        public RedisTempDataProvider(RedisTempDataProviderOptions options, IDatabase database)
        {
            _options = options;
            _database = database;
        }

        private string Key(ControllerContext context) =>
            _options.KeyPrefix + _options.KeySeparator + _options.UserProvider.GetUser(context);

        public IDictionary<string, object> LoadTempData(ControllerContext context)
        {
            // A missing key gives an empty hash, so the first request gets an empty dictionary.
            return _database.HashGetAll(Key(context))
                .ToDictionary(e => (string)e.Name, e => _options.Serializer.Deserialize(e.Value), StringComparer.OrdinalIgnoreCase);
        }

        public void SaveTempData(ControllerContext context, IDictionary<string, object> values)
        {
            var key = Key(context);
            // Deleting first drops entries removed since the load, and a null or empty dictionary
            // leaves no key behind.
            _database.KeyDelete(key);
            if (values == null || values.Count == 0) return;
            _database.HashSet(key, values.Select(e => new HashEntry(e.Key, _options.Serializer.Serialize(e.Value))).ToArray());
            // The expiry is set after every write, so each save restarts the hash's lifetime.
            _database.KeyExpire(key, TimeSpan.FromMinutes(ConfigHelper.SessionExpiredMinutes));
        }
    }
}
