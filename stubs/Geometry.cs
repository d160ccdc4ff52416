// Stand-in for the host's geometry kernel (Autodesk.DesignScript.Geometry), not the kernel itself:
// each geometry only holds the points that define it, and the "SAB" form here is this stand-in's own
// binary form (each piece's kind and points), not the kernel's format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.DesignScript.Geometry
{
	public abstract class DesignScriptEntity { }

	public abstract class Geometry : DesignScriptEntity
	{
		// The points that define a single piece, and the pieces that a joined geometry is written as
		internal virtual Point[] DefiningPoints => new Point[ 0 ];
		internal virtual IEnumerable<Geometry> Pieces => new[] { this };

		public static byte[] SerializeAsSAB( IEnumerable<Geometry> geometry )
		{
			var pieces = geometry.SelectMany( g => g.Pieces ).ToList();
			using ( var stream = new MemoryStream() )
			using ( var writer = new BinaryWriter( stream ) )
			{
				writer.Write( pieces.Count );
				foreach ( Geometry piece in pieces )
				{
					Point[] points = piece.DefiningPoints;
					writer.Write( piece.GetType().Name );
					writer.Write( points.Length );
					foreach ( Point point in points )
					{
						writer.Write( point.X );
						writer.Write( point.Y );
						writer.Write( point.Z );
					}
				}
				writer.Flush();
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Only Point, Line and Surface are rebuilt here and any other kind name throws, so joined
		/// geometry comes back as its separate pieces; the kernel's own reader also restores solids
		/// and other kinds.
		/// </summary>
		public static Geometry[] DeserializeFromSAB( byte[] buffer )
		{
			using ( var reader = new BinaryReader( new MemoryStream( buffer ) ) )
			{
				var geometry = new Geometry[ reader.ReadInt32() ];
				for ( int i = 0; i < geometry.Length; i++ )
				{
					string kind = reader.ReadString();
					var points = new Point[ reader.ReadInt32() ];
					for ( int p = 0; p < points.Length; p++ )
						points[ p ] = Point.ByCoordinates( reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble() );

					switch ( kind )
					{
						case nameof( Point ): geometry[ i ] = points[ 0 ]; break;
						case nameof( Line ): geometry[ i ] = Line.ByStartPointEndPoint( points[ 0 ], points[ 1 ] ); break;
						case nameof( Surface ): geometry[ i ] = Surface.ByPerimeterPoints( points ); break;
						default: throw new InvalidDataException( "Unknown geometry kind " + kind );
					}
				}
				return geometry;
			}
		}
	}

	public class Point : Geometry
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }

		internal override Point[] DefiningPoints => new[] { this };

		public static Point ByCoordinates( double x, double y, double z )
		{
			return new Point { X = x, Y = y, Z = z };
		}
	}

	public abstract class Curve : Geometry { }

	public class Line : Curve
	{
		public Point StartPoint { get; private set; }
		public Point EndPoint { get; private set; }

		internal override Point[] DefiningPoints => new[] { StartPoint, EndPoint };

		/// <summary>
		/// There is no check here, so equal start and end points still give a Line, whereas the
		/// kernel refuses to make a zero-length line.
		/// </summary>
		public static Line ByStartPointEndPoint( Point startPoint, Point endPoint )
		{
			return new Line { StartPoint = startPoint, EndPoint = endPoint };
		}
	}

	public class PolyCurve : Curve
	{
		public Curve[] Curves { get; private set; }

		internal override IEnumerable<Geometry> Pieces => Curves.SelectMany( c => c.Pieces );

		public static PolyCurve ByJoinedCurves( IEnumerable<Curve> curves )
		{
			return new PolyCurve { Curves = curves.ToArray() };
		}
	}

	// A plain planar face bounded by its perimeter points
	public class Surface : Geometry
	{
		public Point[] PerimeterPoints { get; private set; }

		internal override Point[] DefiningPoints => PerimeterPoints;

		public static Surface ByPerimeterPoints( IEnumerable<Point> points )
		{
			return new Surface { PerimeterPoints = points.ToArray() };
		}
	}

	public class PolySurface : Surface
	{
		public Surface[] Surfaces { get; private set; }

		internal override IEnumerable<Geometry> Pieces => Surfaces.SelectMany( s => s.Pieces );

		public static PolySurface ByJoinedSurfaces( IEnumerable<Surface> surfaces )
		{
			return new PolySurface { Surfaces = surfaces.ToArray() };
		}
	}

	public class Mesh : DesignScriptEntity
	{
		public Point[] VertexPositions { get; private set; }
		public IndexGroup[] FaceIndices { get; private set; }

		public static Mesh ByPointsFaceIndices( IEnumerable<Point> vertexPositions, IEnumerable<IndexGroup> indices )
		{
			return new Mesh { VertexPositions = vertexPositions.ToArray(), FaceIndices = indices.ToArray() };
		}
	}

	// The vertex indices of a triangle (Count 3) or a quad (Count 4) face
	public class IndexGroup : DesignScriptEntity
	{
		public uint A { get; private set; }
		public uint B { get; private set; }
		public uint C { get; private set; }
		public uint D { get; private set; }
		public int Count { get; private set; }

		public static IndexGroup ByIndices( uint a, uint b, uint c )
		{
			return new IndexGroup { A = a, B = b, C = c, Count = 3 };
		}

		public static IndexGroup ByIndices( uint a, uint b, uint c, uint d )
		{
			return new IndexGroup { A = a, B = b, C = c, D = d, Count = 4 };
		}
	}
}
