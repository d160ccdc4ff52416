// Small working replacement for the outside PrimitiveGeometry library: points and lines in a plain
// JSON exchange form, and their conversion to and from the host's geometry.
using Autodesk.DesignScript.Geometry;
using Newtonsoft.Json;

namespace PrimitiveGeometry.Geo
{
	public abstract class Geometry { }

	public class Point : Geometry
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
	}

	public class Line : Geometry
	{
		public Point Start { get; set; }
		public Point End { get; set; }
	}
}

namespace PrimitiveGeometry
{
	public static class JsonCore
	{
		// Each object carries its "$type", so that a reader finds the type to load it as
		public static string SerializeToJson( Geo.Geometry geometry )
		{
			return JsonConvert.SerializeObject( geometry,
				new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects } );
		}
	}
}

namespace PrimitiveGeometry.DynamoConverter
{
	public static class ConvertDynamo
	{
		// Null for what has no primitive form
		public static Geo.Geometry ToPrimitive( this DesignScriptEntity entity )
		{
			switch ( entity )
			{
				case Autodesk.DesignScript.Geometry.Point point:
					return new Geo.Point { X = point.X, Y = point.Y, Z = point.Z };
				case Autodesk.DesignScript.Geometry.Line line:
					return new Geo.Line { Start = ( Geo.Point ) line.StartPoint.ToPrimitive(),
										  End = ( Geo.Point ) line.EndPoint.ToPrimitive() };
			}
			return null;
		}

		public static DesignScriptEntity FromPrimitive( Geo.Geometry geometry )
		{
			switch ( geometry )
			{
				case Geo.Point point:
					return Autodesk.DesignScript.Geometry.Point.ByCoordinates( point.X, point.Y, point.Z );
				case Geo.Line line:
					return Autodesk.DesignScript.Geometry.Line.ByStartPointEndPoint(
						( Autodesk.DesignScript.Geometry.Point ) FromPrimitive( line.Start ),
						( Autodesk.DesignScript.Geometry.Point ) FromPrimitive( line.End ) );
			}
			return null;
		}
	}
}
