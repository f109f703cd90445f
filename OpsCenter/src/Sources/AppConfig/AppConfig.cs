/*
 * Holds four string settings as data-contract members, so a data-contract serializer can map them
 * to and from one serialized object.
 */
using System.Security.Cryptography;
using OpsCenter.Sources.democlient.utils;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace OpsCenter.Sources.AppConfig
{
    [DataContract]
    public class AppConfig
    {
        [DataMember] public string APPNAME;
        [DataMember] public string APPID;
        [DataMember] public string APPSECRET;
        [DataMember] public string APIURL;
    }
}
