// Plays the host application's part: a graph run with a caching node, first with its input connected,
// then with the input gone, so that the node restores what it cached.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.DesignScript.Geometry;
using DynamoUnits;
using GenerativeDesign.Dynamo.Nodes.Functions;
using Newtonsoft.Json;
using Color = DSCore.Color;
using Point = Autodesk.DesignScript.Geometry.Point;

namespace GenerativeDesign.Dynamo.Nodes.Functions.Example
{
	public static class Program
	{
		/// <summary>
		/// With a path as the first argument, the file's text is taken as a saved cache and only
		/// restored; with no arguments each sample below is cached and then restored from that
		/// cache.
		/// </summary>
		public static void Main( string[] args )
		{
			if ( args.Length > 0 )
			{
				Restore( File.ReadAllText( args[ 0 ] ) );
				return;
			}

			// A unit square and a triangle that shares its right edge, joined below into a
			// PolySurface; the Mesh reuses these corners with a quad face 0,1,2,3 and a triangle
			// face 1,4,2, which is x, (2,0,0) and xy.
			Point origin = Point.ByCoordinates( 0, 0, 0 ), x = Point.ByCoordinates( 1, 0, 0 ), xy = Point.ByCoordinates( 1, 1, 0 ), y = Point.ByCoordinates( 0, 1, 0 );
			Surface square = Surface.ByPerimeterPoints( new[] { origin, x, xy, y } );
			Surface triangle = Surface.ByPerimeterPoints( new[] { x, Point.ByCoordinates( 2, 0, 0 ), xy } );
			// The List<int> at the end is not a kind that Remember caches, so it is refused and
			// the catch below prints the reason.
			var samples = new object[] {
				new ArrayList { 1, "two", new ArrayList { 3.5, true } },
				Point.ByCoordinates( 1, 2, 3 ),
				Line.ByStartPointEndPoint( origin, xy ),
				PolyCurve.ByJoinedCurves( new[] { Line.ByStartPointEndPoint( origin, x ), Line.ByStartPointEndPoint( x, xy ) } ),
				square,
				PolySurface.ByJoinedSurfaces( new[] { square, triangle } ),
				Mesh.ByPointsFaceIndices( new[] { origin, x, xy, y, Point.ByCoordinates( 2, 0, 0 ) },
					new[] { IndexGroup.ByIndices( 0, 1, 2, 3 ), IndexGroup.ByIndices( 1, 4, 2 ) } ),
				DesignScript.Builtin.Dictionary.ByKeysValues( new[] { "count", "corner" }, new object[] { 4, xy } ),
				Color.ByARGB( 255, 200, 100, 50 ),
				Location.ByLatitudeAndLongitude( 48.85, 2.35 ),
				new Bitmap( 4, 3 ),
				new List<int> { 1, 2 },
			};

			foreach ( object input in samples )
			{
				Console.WriteLine( "== " + input.GetType().FullName );
				try
				{
					// The input is connected: the node caches it
					string cache = ( string ) CachingFunctions.Remember( input, "" )[ "Cache" ];
					Console.WriteLine( "Cache: " + cache );
					// The input is gone: the node restores it from its cache
					Restore( cache );
				}
				catch ( NotSupportedException e )
				{
					// Only refusals of an input are caught here, so any other exception from
					// caching ends the run; Restore catches every exception by itself.
					Console.WriteLine( "Refused: " + e.Message );
				}
			}
		}

		private static void Restore( string cache )
		{
			try
			{
				// A null input with a non-empty cache makes Remember rebuild the value from the
				// cache, and the rebuilt value comes out under the ">" key.
				object restored = CachingFunctions.Remember( null, cache )[ ">" ];
				// A Bitmap is shown by its width and height, and every other value is printed as
				// JSON, so lists, geometry and dictionaries show their properties.
				string values = restored is Bitmap image ? image.Width + " x " + image.Height : JsonConvert.SerializeObject( restored );
				// For a null result, restored?.GetType() adds nothing to the line.
				Console.WriteLine( "Restored: " + restored?.GetType() + " " + values );
			}
			catch ( Exception e )
			{
				Console.WriteLine( "Error: " + e.Message );
			}
		}
	}
}
