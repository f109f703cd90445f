using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OpsCenter.Sources.generated.v3
{
    /// <summary>
    /// Base of every API resource: the links that lead to related resources.
    /// </summary>
    [DataContract]
    public class Resource
    {
        [DataMember] public List<Link> links = new List<Link>();
    }

    [DataContract]
    public class Link
    {
        [DataMember] public string rel;
        [DataMember] public string uri;
    }

    /// <summary>
    /// The rel names compared with Link.rel through ToString().
    /// </summary>
    public enum LinkRel
    {
        organizations, connections, clients, farms, fields, boundaries, fieldOperations, guidanceLines,
        shapeFileAsync, nextPage, uploadFile
    }

    [DataContract]
    public class Organization : Resource
    {
        [DataMember] public string id;
        [DataMember] public string name;
        [DataMember] public bool member;
    }

    [DataContract]
    public class Client : Resource
    {
        [DataMember] public string name;
    }

    [DataContract]
    public class Farm : Resource
    {
        [DataMember] public string name;
    }

    [DataContract]
    public class Field : Resource
    {
        [DataMember] public string name;
    }

    [DataContract]
    public class FieldOperation : Resource
    {
        [DataMember] public string id;
        [DataMember] public string fieldOperationType;
        [DataMember] public string cropName;
        [DataMember] public System.DateTime startDate;
    }
}
