using Newtonsoft.Json;

namespace OpsCenter.Sources.democlient.rest
{
    /// <summary>
    /// JSON through Newtonsoft.Json, which honours [DataContract]/[DataMember]; an object kept as
    /// object stays a raw JSON object whose ToString() is its JSON.
    /// </summary>
    public class Serializer
    {
        public T Deserialize<T> (string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
