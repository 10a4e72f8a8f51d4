/*
 * Gives the XML temp-data serializer base a NetDataContractSerializer, which writes .NET type
 * information into the XML it produces.
 */
using System.Runtime.Serialization;

namespace CALNELIA.Web.Infrastructure
{
    class NetDataContractTempDataSerializer: XmlTempDataSerializerBase
    {
        protected override XmlObjectSerializer CreateSerializer()
        {
            return new NetDataContractSerializer();
        }
    }
}
