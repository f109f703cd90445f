/*
 * Declares a serializable data-contract type that adds nothing beyond Resource.
 */
using System.Runtime.Serialization;
using OpsCenter.Sources.generated.v3;

namespace OpsCenter.Sources.generated.v3
{
    [DataContract]
    internal class ApiCatalog : Resource
    {

        public ApiCatalog() { }
    }

}
