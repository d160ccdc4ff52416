/*
 * Checks that CachingFunctions.Remember turns a connected input into cache text and rebuilds an
 * equal value from that text once the input is gone. RoundTrip makes both calls in the order the
 * host makes them. AssertRestored counts a value as restored when its runtime type and its JSON
 * match the input's. The cases cover plain lists, empty inputs, primitive Points and Lines, SAB
 * geometry, meshes, index groups, dictionaries, factory-built colours and locations, and bitmaps,
 * plus the refusal of unsupported inputs and caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.DesignScript.Geometry;
using DynamoUnits;
using GenerativeDesign.Dynamo.Nodes.Functions;
using Newtonsoft.Json;
using Xunit;
using Color = DSCore.Color;
using Point = Autodesk.DesignScript.Geometry.Point;

namespace GenerativeDesign.Dynamo.Nodes.Functions.Tests
{
	public class CachingTests
	{
		// Caches the input as the host does while it is connected, then restores it once it is gone
		private static object RoundTrip( object input, out string cache )
		{
			// While an input is connected, Remember passes the very same object on under ">" and
			// puts the cache text under "Cache".
			var cached = CachingFunctions.Remember( input, "" );
			Assert.Same( input, cached[ ">" ] );
			cache = ( string ) cached[ "Cache" ];
			// Passing null as the input together with the saved text is the call that restores.
			return CachingFunctions.Remember( null, cache )[ ">" ];
		}

		private static void AssertRestored( object input, object restored )
		{
			// The exact type is checked first and then equal JSON, so a Line with swapped ends or
			// a Surface with reordered points would fail.
			Assert.Equal( input.GetType(), restored.GetType() );
			Assert.Equal( JsonConvert.SerializeObject( input ), JsonConvert.SerializeObject( restored ) );
		}

		/// <summary>
		/// z defaults to 0, so P(x, y) is a point on the XY plane.
		/// </summary>
		private static Point P( double x, double y, double z = 0 ) => Point.ByCoordinates( x, y, z );

		/// <summary>
		/// This is a unit square spanning x to x + 1, so Square(0) and Square(1) share the edge at
		/// x = 1.
		/// </summary>
		private static Surface Square( double x ) =>
			Surface.ByPerimeterPoints( new[] { P( x, 0 ), P( x + 1, 0 ), P( x + 1, 1 ), P( x, 1 ) } );

		[ Fact ]
		public void PlainValuesAreCachedAsIndentedJsonAndRestored()
		{
			var input = new ArrayList { 1, "two", true, new ArrayList { 2.5, "nested" } };
			object restored = RoundTrip( input, out string cache );

			// For a plain value, the cache is exactly the input's indented JSON, with no type
			// names added.
			Assert.Equal( JsonConvert.SerializeObject( input, Formatting.Indented ), cache );
			Assert.Equal( JsonConvert.SerializeObject( input ), JsonConvert.SerializeObject( restored ) );
		}

		/// <summary>
		/// These are three forms of an absent input: null, the text "null" and an empty list.
		/// </summary>
		public static IEnumerable<object[]> EmptyInputs() =>
			new[] { new object[] { null }, new object[] { "null" }, new object[] { new ArrayList() } };

		[ Theory, MemberData( nameof( EmptyInputs ) ) ]
		public void EmptyInputRestoresFromTheCacheOrPassesThroughWithoutOne( object input )
		{
			var restored = CachingFunctions.Remember( input, "[ 1, \"a\" ]" );
			// JSON integers are read back as long, so the 1 in the cache restores as 1L.
			Assert.Equal( new List<object> { 1L, "a" }, restored[ ">" ] );

			// With neither an input nor a cache there is nothing to restore, so the empty input
			// passes through unchanged and the cache stays empty.
			var passed = CachingFunctions.Remember( input, "" );
			Assert.Same( input, passed[ ">" ] );
			Assert.Equal( "", passed[ "Cache" ] );
		}

		[ Fact ]
		public void PointsAndLinesAreCachedInPrimitiveForm()
		{
			foreach ( Geometry input in new Geometry[] { P( 1, 2, 3 ), Line.ByStartPointEndPoint( P( 0, 0 ), P( 4, 5, 6 ) ) } )
			{
				object restored = RoundTrip( input, out string cache );
				// The cache carries the PrimitiveGeometry type name, such as
				// "PrimitiveGeometry.Geo.Point", in its "$type" field.
				Assert.Contains( "PrimitiveGeometry.Geo." + input.GetType().Name, cache );
				AssertRestored( input, restored );
			}
		}

		[ Fact ]
		public void OtherGeometryIsCachedAsSabAndJoinedBack()
		{
			var lines = new Curve[] { Line.ByStartPointEndPoint( P( 0, 0 ), P( 1, 0 ) ), Line.ByStartPointEndPoint( P( 1, 0 ), P( 1, 1 ) ) };
			var inputs = new Geometry[] {
				Square( 0 ),
				PolyCurve.ByJoinedCurves( lines ),
				PolySurface.ByJoinedSurfaces( new[] { Square( 0 ), Square( 1 ) } ),
			};
			foreach ( Geometry input in inputs )
			{
				object restored = RoundTrip( input, out string cache );
				// Any geometry other than a Point or a Line goes through SAB; AssertRestored also
				// shows that the PolyCurve and the PolySurface come back joined under their own
				// types, not as the loose pieces that DeserializeFromSAB returns.
				Assert.Contains( "\"SAB\"", cache );
				AssertRestored( input, restored );
			}
		}

		[ Fact ]
		public void MeshesKeepTheirVerticesAndFaces()
		{
			var input = Mesh.ByPointsFaceIndices(
				new[] { P( 0, 0 ), P( 1, 0 ), P( 1, 1 ), P( 0, 1 ), P( 2, 0 ) },
				new[] { IndexGroup.ByIndices( 0, 1, 2, 3 ), IndexGroup.ByIndices( 1, 4, 2 ) } );
			// The mix of a quad face and a triangle face checks that each face keeps its own
			// Count.
			AssertRestored( input, RoundTrip( input, out _ ) );
		}

		[ Fact ]
		public void IndexGroupsWriteDOnlyWithFourIndices()
		{
			var triangle = IndexGroup.ByIndices( 3, 4, 5 );
			var quad = IndexGroup.ByIndices( 6, 7, 8, 9 );

			AssertRestored( triangle, RoundTrip( triangle, out string triangleCache ) );
			AssertRestored( quad, RoundTrip( quad, out string quadCache ) );
			// A triangle leaves D at 0, and the cache must not write it at all.
			Assert.DoesNotContain( "\"D\"", triangleCache );
			Assert.Contains( "\"D\"", quadCache );
		}

		[ Fact ]
		public void DictionariesAreRestoredAsMapsOfRestoredValues()
		{
			var point = P( 1, 2, 3 );
			// The dictionary holds a nested Point, a null and a Version, so restoring has to go
			// value by value.
			var input = DesignScript.Builtin.Dictionary.ByKeysValues( new[] { "n", "p", "none", "version" },
				new object[] { 5, point, null, new Version( 1, 2 ) } );

			var restored = ( Dictionary<string, object> ) RoundTrip( input, out string cache );
			// A dictionary is cached as a JSON object and restored as a Dictionary<string,
			// object>.
			Assert.StartsWith( "{", cache );
			Assert.Equal( 5L, restored[ "n" ] );
			AssertRestored( point, restored[ "p" ] );
			Assert.Null( restored[ "none" ] );
			// The Version does not come back as a Version, only as its text "1.2".
			Assert.Equal( "1.2", restored[ "version" ] );
		}

		[ Fact ]
		public void ColoursAndLocationsAreRebuiltByTheirFactories()
		{
			var colour = Color.ByARGB( 255, 10, 20, 30 );
			var location = Location.ByLatitudeAndLongitude( 51.5, -0.12 );

			AssertRestored( colour, RoundTrip( colour, out _ ) );
			AssertRestored( location, RoundTrip( location, out _ ) );

			// A factory is called only when every one of its parameters is named in the cache
			string misnamed = "{ \"$type\": \"DSCore.Color, Stubs\", \"Alpha\": 255, \"Red\": 9, \"Green\": 8, \"Bleu\": 7 }";
			// "Bleu" stands where "Blue" is expected, so the blue parameter of ByARGB is not
			// named; this gives NotImplementedException, not the NotSupportedException of a
			// refusal.
			Assert.Throws<NotImplementedException>( () => CachingFunctions.Remember( null, misnamed ) );
		}

		[ Fact ]
		public void ImagesAreCachedAsJpegAndKeepTheirSize()
		{
			var input = new Bitmap( 7, 5 );
			var restored = ( Bitmap ) RoundTrip( input, out string cache );

			// Only the size is compared, because JPEG compression can change pixel values.
			Assert.Contains( "\"Jpeg\"", cache );
			Assert.Equal( input.Size, restored.Size );
		}

		[ Fact ]
		public void UnsupportedInputsAndCachesAreRefused()
		{
			var refusal = Assert.Throws<NotSupportedException>( () => CachingFunctions.Remember( new List<int> { 1 }, "" ) );
			// The refusal names the input's full type name.
			Assert.Contains( typeof( List<int> ).FullName, refusal.Message );

			// These are a Surface cache without its "SAB" entry, a Mesh with vertices but no
			// faces, and a List<int>; each must be refused with a message.
			string noSab = "{ \"$type\": \"" + typeof( Surface ).FullName + ", Stubs\" }";
			string noFaces = "{ \"$type\": \"" + typeof( Mesh ).AssemblyQualifiedName + "\", \"VertexPositions\": [] }";
			string list = "{ \"$type\": \"" + typeof( List<int> ).AssemblyQualifiedName + "\", \"$values\": [ 1 ] }";
			foreach ( string cache in new[] { noSab, noFaces, list } )
			{
				var error = Assert.Throws<NotSupportedException>( () => CachingFunctions.Remember( null, cache ) );
				Assert.False( string.IsNullOrEmpty( error.Message ) );
			}
		}
	}
}
