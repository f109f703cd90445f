using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OpsCenter.Sources.generated.v3
{
    [DataContract]
    public class Boundary : Resource
    {
        [DataMember] public List<Polygon> multipolygons;
    }

    [DataContract]
    public class Polygon
    {
        [DataMember] public List<Ring> rings;
    }

    [DataContract]
    public class Ring
    {
        [DataMember] public List<Point> points;
    }

    [DataContract]
    public class Point
    {
        [DataMember] public double lat;
        [DataMember] public double lon;
    }

    /// <summary>
    /// A guidance line as listed; type (ABLine, ABCurve, AdaptiveCurve) says which class reads it whole.
    /// </summary>
    [DataContract]
    public class Guidance : Resource
    {
        [DataMember] public string name;
        [DataMember] public string type;
    }

    [DataContract]
    public class ABLine : Guidance
    {
        [DataMember] public Point aPoint;
        [DataMember] public Point bPoint;
    }

    [DataContract]
    public class ABCurve : Guidance
    {
        [DataMember] public List<Shapes> shapes;
    }

    [DataContract]
    public class AdaptiveCurve : Guidance
    {
        [DataMember] public List<Shapes> shapes;
    }

    [DataContract]
    public class Shapes
    {
        [DataMember] public List<Point> points;
    }

    /// <summary>
    /// The token endpoint's answer, under its JSON names.
    /// </summary>
    [DataContract]
    public class Token
    {
        [DataMember(Name = "access_token")] public string AccessToken;
        [DataMember(Name = "refresh_token")] public string RefreshToken;
        [DataMember(Name = "token_type")] public string TokenType;
        [DataMember(Name = "scope")] public string Scope;
        [DataMember(Name = "expires_in")] public int ExpiresIn;
    }
}
