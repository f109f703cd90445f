// Stand-in for the DotSpatial GIS library, which no package registry here serves: only the
// members that OpsCenter calls, with shapefile reading and writing handed on to
// NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DotSpatial.Projections;
using DotSpatial.Topology;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Coordinate = DotSpatial.Topology.Coordinate;

namespace DotSpatial.Topology
{
    public enum FeatureType { Point, Line, Polygon }

    public enum CoordinateType { Regular }

    public class Coordinate
    {
        public double X, Y, Z;

        public Coordinate (double x, double y) { X = x; Y = y; }
    }
}

namespace DotSpatial.Data
{
    public class Feature
    {
        public FeatureType FeatureType;
        public List<Coordinate> Coordinates;

        public Feature (FeatureType type, IEnumerable<Coordinate> coordinates)
        {
            FeatureType = type;
            Coordinates = coordinates.ToList();
        }
    }

    public interface IFeatureSet
    {
        CoordinateType CoordinateType { get; set; }
        ProjectionInfo Projection { get; set; }
        DataTable DataTable { get; }
        /// <summary>One entry per feature.</summary>
        List<Feature> ShapeIndices { get; }
        /// <summary>The Z of each feature, given to all of its points when saved.</summary>
        List<double> Z { get; }
        void AddFeature (Feature feature);
        void SaveAs (string fileName, bool overwrite);
    }

    public class FeatureSet : IFeatureSet
    {
        private static readonly GeometryFactory factory = new GeometryFactory();
        private readonly FeatureType type;

        public CoordinateType CoordinateType { get; set; }
        public ProjectionInfo Projection { get; set; }
        public DataTable DataTable { get; } = new DataTable();
        public List<Feature> ShapeIndices { get; } = new List<Feature>();
        public List<double> Z { get; } = new List<double>();

        public FeatureSet (FeatureType featureType) { type = featureType; }

        public void AddFeature (Feature feature)
        {
            ShapeIndices.Add(feature);
            Z.Add(feature.Coordinates.Count > 0 ? feature.Coordinates[0].Z : 0);
            if(DataTable.Columns.Count == 0)
                DataTable.Columns.Add("FID", typeof(int));
            DataRow row = DataTable.NewRow();
            if(DataTable.Columns.Contains("FID"))
                row["FID"] = ShapeIndices.Count - 1;
            DataTable.Rows.Add(row);
        }

        /// <summary>Reads a .shp with its .dbf; the .prj, when there is one, becomes the Projection.</summary>
        public static IFeatureSet Open (string fileName)
        {
            NetTopologySuite.Features.Feature[] read = Shapefile.ReadAllFeatures(fileName);
            Geometry first = read.FirstOrDefault()?.Geometry;
            var set = new FeatureSet(first is IPolygonal ? FeatureType.Polygon : first is ILineal ? FeatureType.Line : FeatureType.Point);
            string prj = Path.ChangeExtension(fileName, ".prj");
            if(File.Exists(prj))
                set.Projection = new ProjectionInfo(File.ReadAllText(prj));
            foreach(var f in read)
            {
                Geometry part = f.Geometry.GetGeometryN(0);
                var coords = (part is NetTopologySuite.Geometries.Polygon p ? p.ExteriorRing : part).Coordinates
                    .Select(c => new Coordinate(c.X, c.Y) { Z = double.IsNaN(c.Z) ? 0 : c.Z }).ToList();
                foreach(string name in f.Attributes.GetNames())
                    if(!set.DataTable.Columns.Contains(name))
                        set.DataTable.Columns.Add(name, f.Attributes[name]?.GetType() ?? typeof(string));
                set.ShapeIndices.Add(new Feature(set.type, coords));
                set.Z.Add(coords.Count > 0 ? coords[0].Z : 0);
                DataRow row = set.DataTable.NewRow();
                foreach(string name in f.Attributes.GetNames())
                    row[name] = f.Attributes[name] ?? DBNull.Value;
                set.DataTable.Rows.Add(row);
            }
            return set;
        }

        /// <summary>Writes the .shp, .shx, .dbf and, with a Projection, the .prj.</summary>
        public void SaveAs (string fileName, bool overwrite)
        {
            if(!overwrite && File.Exists(fileName))
                throw new IOException(fileName + " already exists");
            var features = new List<IFeature>();
            for(int i = 0; i < ShapeIndices.Count; i++)
            {
                CoordinateZ[] points = ShapeIndices[i].Coordinates.Select(c => new CoordinateZ(c.X, c.Y, Z[i])).ToArray();
                var attributes = new AttributesTable();
                foreach(DataColumn c in DataTable.Columns)
                    attributes.Add(c.ColumnName, DataTable.Rows[i][c] is DBNull ? null : DataTable.Rows[i][c]);
                features.Add(new NetTopologySuite.Features.Feature(Geometria(points), attributes));
            }
            Shapefile.WriteAllFeatures(features, fileName, Projection?.ToEsriString());
        }

        private Geometry Geometria (CoordinateZ[] points)
        {
            switch(type)
            {
                case FeatureType.Point:
                    return factory.CreatePoint(points[0]);
                case FeatureType.Line:
                    return factory.CreateLineString(points);
                default:
                    if(!points.First().Equals2D(points.Last()))
                        points = points.Concat(new[] { points.First() }).ToArray();
                    return factory.CreatePolygon(points);
            }
        }
    }
}

namespace DotSpatial.Projections
{
    public class ProjectionInfo
    {
        private readonly string esri;

        public ProjectionInfo (string esriString) { esri = esriString; }

        public string ToEsriString () { return esri; }
    }

    public static class KnownCoordinateSystems
    {
        public static readonly GeographicSystems Geographic = new GeographicSystems();
    }

    public class GeographicSystems
    {
        public readonly WorldSystems World = new WorldSystems();
    }

    public class WorldSystems
    {
        public readonly ProjectionInfo WGS1984 = new ProjectionInfo(
            "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]]," +
            "PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]");
    }
}
