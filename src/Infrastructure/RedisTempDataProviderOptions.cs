/*
 * Holds the settings for a Redis-backed temp-data provider: key prefix, key separator, user
 * provider and serializer, with default values and a copy constructor.
 */
namespace CALNELIA.Web.Infrastructure
{
    public class RedisTempDataProviderOptions
    {
        public string KeyPrefix { get; set; }
        public string KeySeparator { get; set; }

        public ITempDataUserProvider UserProvider { get; set; }

        public ITempDataSerializer Serializer { get; set; }

        public RedisTempDataProviderOptions()
        {
            // Defaults are prefix "TempData", separator ":", the NetDataContract serializer and
            // the default user provider.
            KeyPrefix = "TempData";
            KeySeparator = ":";
            Serializer = new NetDataContractTempDataSerializer();
            UserProvider = new DefaultITempDataUserProvider();
        }
        public RedisTempDataProviderOptions(RedisTempDataProviderOptions other)
        {
            // Each property is copied by reference, so the copy shares the same serializer and
            // user provider instances, and a null argument throws.
            KeyPrefix = other.KeyPrefix;
            KeySeparator = other.KeySeparator;
            Serializer = other.Serializer;
            UserProvider = other.UserProvider;
        }
    }
}
