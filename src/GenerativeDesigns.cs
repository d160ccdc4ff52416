/*
 * Newtonsoft.Json converters that turn Dynamo values into JSON and back for the cache. On writing,
 * TypeChecker rejects types outside the JsonSerializationHelper whitelist. Geometry becomes
 * PrimitiveGeometry JSON or a base64 SAB blob, meshes and index groups are written as their parts,
 * Dynamo dictionaries as plain objects and bitmaps as base64 JPEG. On reading,
 * JsonDeserializationHelper picks a type from $type and these converters rebuild it;
 * NoConstructorConverter builds Color and Location values by calling one of their public static
 * methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using Autodesk.DesignScript.Runtime;
using Autodesk.DesignScript.Geometry;
using DesignScript.Builtin;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GenerativeDesign.Dynamo.Nodes.Functions.Properties;
using PrimitiveGeometry.DynamoConverter;
using Color = DSCore.Color;
using DynamoUnits;
using Mesh = Autodesk.DesignScript.Geometry.Mesh;
using Point = Autodesk.DesignScript.Geometry.Point;

namespace GenerativeDesign.Dynamo.Nodes.Functions
{
	[ IsVisibleInDynamoLibrary( false ) ]
	internal class NoConstructorConverter : JsonConverter
	{
		/// <summary>
		/// Claims only the types SupportedNode lists; JsonDeserializationHelper registers it for
		/// reading.
		/// </summary>
		public override bool CanConvert( Type objectType )
		{
			return JsonSerializationHelper.SupportedNode( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			throw new NotImplementedException();
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			// The JSON object is re-keyed case-insensitively, so a property such as "Red" matches
			// a lowercased parameter name such as "red".
			Dictionary<string, object> parameterDictionary =
				JObject.Load( reader ).ToObject<Dictionary<string, object>>();
			var newParams = new Dictionary<string, object>( parameterDictionary, StringComparer.OrdinalIgnoreCase );

			// Tries each public static method of the target type in reflection order; the first
			// one whose parameters line up with the keys is invoked, and its return value is the
			// result.
			foreach ( MethodInfo factory in objectType.GetMethods( BindingFlags.Static | BindingFlags.Public ) )
			{
				List<string> paramNames = factory.GetParameters().Select( p => p.Name.ToLower() ).ToList();
				List<Type> paramTypes = factory.GetParameters().Select( p => p.ParameterType ).ToList();

				// Stop if factory doesn't have the correct parameters
				int numParams = paramNames.Count;
				// A method matches only if its parameter count equals the key count and each
				// lowercased parameter name is a key. For keys {Red, Green, Blue}, a method taking
				// (red, green, blue) matches, while one taking (r, g, b) or (red, green, blue,
				// alpha) is skipped.
				if ( newParams.Keys.Count != numParams || !paramNames.All( newParams.ContainsKey ) ) continue;

				// Try to convert some parameters
				var paramVals = new object[ numParams ];
				for ( int pIndex = 0; pIndex < numParams; pIndex++ )
				{
					newParams.TryGetValue( paramNames[ pIndex ], out paramVals[pIndex] );

					// Json.NET hands whole numbers back as Int64 and decimals as Double, so a
					// value whose type differs from the parameter's is run through
					// Convert.ChangeType; for example, 255L becomes 255 for an int parameter.
					if ( paramVals[ pIndex ].GetType() != paramTypes[ pIndex ] )
						paramVals[pIndex] = Convert.ChangeType( paramVals[pIndex], paramTypes[pIndex] );
				}

				// Invoke the first factory with matching parameter names
				return factory.Invoke( null, paramVals );
			}

			// If have no luck, throw:
			throw new NotImplementedException();
		}
	}

	[ IsVisibleInDynamoLibrary( false ) ]
	internal class DesignScriptGeometryConverter : JsonConverter
	{
		/// <summary>
		/// Meshes and index groups are excluded here. Json.NET uses the first converter in the list
		/// that claims a type, and this converter is listed before theirs.
		/// </summary>
		public override bool CanConvert( Type objectType )
		{
			return typeof( DesignScriptEntity ).IsAssignableFrom( objectType ) &&
				   !typeof( Mesh ).IsAssignableFrom( objectType ) &&
				   !typeof( IndexGroup ).IsAssignableFrom( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			// Convert DesignScript to primitive geometry
			string jsonString;
			// A Geometry value uses the Geometry overload of ToPrimitive and any other entity the
			// DesignScriptEntity overload; a null result means there is no primitive form.
			var dynamoGeometry = value as Geometry;
			var dynamoEntity = value as DesignScriptEntity;
			PrimitiveGeometry.Geo.Geometry primitiveGeometry = null;
			if ( dynamoGeometry != null ) primitiveGeometry = dynamoGeometry.ToPrimitive();
			else if ( dynamoEntity != null ) primitiveGeometry = dynamoEntity.ToPrimitive();

			// If able to convert, convert
			if ( primitiveGeometry != null )
			{
				// The primitive JSON is inserted as-is. JsonDeserializationHelper turns it back
				// into Dynamo geometry only if it carries a $type naming a PrimitiveGeometry type.
				jsonString = PrimitiveGeometry.JsonCore.SerializeToJson( primitiveGeometry );
				writer.WriteRawValue( jsonString );
			}
			// Otherwise, use SAB to convert
			else if ( dynamoGeometry != null )
			{
				// Geometry without a primitive form is stored as the base64 text of the SAB bytes
				// of a one-item list.
				jsonString =
					Convert.ToBase64String( Geometry.SerializeAsSAB( new List<Geometry> { dynamoGeometry } )
												   .ToArray() );

				Type valueType = value.GetType();
				writer.WriteStartObject();
				writer.WritePropertyName( "$type" );
				// Only the first part of the assembly's full name is kept, dropping version,
				// culture and key: type A.B.Arc in assembly "Geo, Version=..., Culture=..." is
				// written as "A.B.Arc, Geo".
				writer.WriteValue( valueType.FullName + ", " +
								   valueType.Assembly.FullName.Split( ',' ).First() );
				writer.WritePropertyName( "SAB" );
				writer.WriteValue( jsonString );
				writer.WriteEndObject();
			}
			// If not geometry, throw
			else
			{
				// A non-geometry entity with no primitive form can be written neither way.
				throw new NotSupportedException( string.Format(
													 Resources.Exception_Serialize_Unsupported_Type,
													 value.GetType().FullName ) );
			}
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			// Try to load using SAB
			JToken sabString;
			// Only objects with an SAB property are rebuilt here; any other object ends in the
			// NotSupportedException below.
			JObject.Load( reader ).TryGetValue( "SAB", out sabString );
			if  ( sabString != null )
			{
				var deserialized =
					Geometry.DeserializeFromSAB( Convert.FromBase64String( sabString.ToString() ) );
				// Several pieces mean compound geometry. They are joined into a PolyCurve if the
				// first piece is a curve, or a PolySurface if it is a surface; a failed cast or
				// join, or a first piece of another kind, falls through to the
				// NotSupportedException.
				if ( deserialized.Length > 1 )
				{
					try
					{
						if ( deserialized[ 0 ] is Curve )
						{
							var curves = new List<Curve>();
							foreach ( Geometry geom in deserialized )
								curves.Add( ( Curve ) geom );
							return PolyCurve.ByJoinedCurves( curves );
						}

						if ( deserialized[ 0 ] is Surface )
						{
							var surfaces = new List<Surface>();
							foreach ( Geometry geom in deserialized )
								surfaces.Add( ( Surface ) geom );
							return PolySurface.ByJoinedSurfaces( surfaces );
						}
					}
					catch ( Exception )
					{
						// ignored
					}
				}
				else
				{
					return deserialized[0];
				}
			}

			// Otherwise throw
			throw new NotSupportedException( Resources.Exception_Deserialize_Unsupported_Type );
		}
	}

	[ IsVisibleInDynamoLibrary( false ) ]
	internal class DesignScriptMeshConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return typeof( Mesh ).IsAssignableFrom( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			// $type holds the full assembly-qualified name. Vertices and faces go through the
			// serializer, so each point passes through DesignScriptGeometryConverter and each face
			// through DesignScriptIndexGroupConverter.
			writer.WriteStartObject();
			var mesh = value as Mesh;
			Type valueType = mesh.GetType();

			writer.WritePropertyName( "$type" );
			writer.WriteValue( valueType.AssemblyQualifiedName );

			writer.WritePropertyName("VertexPositions");
			serializer.Serialize(writer, mesh.VertexPositions);
			writer.WritePropertyName("FaceIndices");
			serializer.Serialize(writer, mesh.FaceIndices);

			writer.WriteEndObject();
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			// Load the mesh from the given json file
			JObject jsonObject = JObject.Load( reader );
 			jsonObject.TryGetValue( "VertexPositions", out JToken vertices );
			jsonObject.TryGetValue( "FaceIndices", out JToken indices );
			
			if ( vertices != null && indices != null )
			{
				try
				{

					// ToObject returns each array as a list of objects; OfType keeps only the
					// elements that rebuilt as Point or IndexGroup and drops the rest.
					var vertexPositions = ( ( IList ) JsonDeserializationHelper.ToObject( vertices ) )
						.OfType<Point>();
					var faceIndices = ( ( IList ) JsonDeserializationHelper.ToObject( indices ) )
						.OfType<IndexGroup>();
					return Mesh.ByPointsFaceIndices(vertexPositions, faceIndices);
				}
				catch ( Exception )
				{
					// ignored
				}
			}
			// Reached when either array is missing or when rebuilding or Mesh.ByPointsFaceIndices
			// throws.
			throw new NotSupportedException( Resources.Exception_Deserialize_Unsupported_Type );
		}
	}

	[ IsVisibleInDynamoLibrary( false ) ]
	internal class DesignScriptIndexGroupConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return typeof( IndexGroup ).IsAssignableFrom( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			writer.WriteStartObject();
			var indexGroup = value as IndexGroup;
			Type valueType = indexGroup.GetType();

			writer.WritePropertyName( "$type" );
			writer.WriteValue( valueType.AssemblyQualifiedName );

			writer.WritePropertyName("A");
			serializer.Serialize(writer, indexGroup.A);
			writer.WritePropertyName("B");
			serializer.Serialize(writer, indexGroup.B);
			writer.WritePropertyName("C");
			serializer.Serialize(writer, indexGroup.C);
			// D is written only for four-index faces, so a triangle gives {A, B, C} and a quad
			// gives {A, B, C, D}.
			if ( indexGroup.Count == 4 )
			{
				writer.WritePropertyName("D");
				serializer.Serialize(writer, indexGroup.D);
			}

			writer.WriteEndObject();
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			// Load the index group from the given json
			JObject jsonObject = JObject.Load( reader );
 			jsonObject.TryGetValue( "A", out JToken aToken );
			jsonObject.TryGetValue( "B", out JToken bToken );
			jsonObject.TryGetValue( "C", out JToken cToken );
			jsonObject.TryGetValue( "D", out JToken dToken );

			if ( aToken != null && bToken != null && cToken != null )
			{
				try
				{
					// A value that cannot convert to uint, such as a negative number, throws and
					// is turned into the NotSupportedException below.
					uint a = aToken.Value<uint>();
					uint b = bToken.Value<uint>();
					uint c = cToken.Value<uint>();
					// The presence of D picks the overload: {A:0, B:1, C:2} gives ByIndices(0, 1,
					// 2), and adding D:3 gives ByIndices(0, 1, 2, 3).
					if ( dToken != null )
					{
						uint d = dToken.Value<uint>();
						return IndexGroup.ByIndices(a, b, c, d);
					}
					return IndexGroup.ByIndices(a, b, c);
				}
				catch ( Exception )
				{
					// ignored
				}
			}
			throw new NotSupportedException( Resources.Exception_Deserialize_Unsupported_Type );
		}
	}

	[ IsVisibleInDynamoLibrary( false ) ]
	internal class DesignScriptDictionaryConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return typeof( Dictionary ).IsAssignableFrom( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var dictionary = value as Dictionary;
			if ( dictionary == null )
				return;

			// No $type is written, so JsonDeserializationHelper.ToObject reads this back as a
			// Dictionary<string, object> rather than a Dynamo Dictionary.
			writer.WriteStartObject();
			foreach ( string key in dictionary.Keys )
			{
				// Write the dictionary key
				writer.WritePropertyName( key );
				object val = dictionary.ValueAtKey( key );

				// If supported type, serialize normally
				if ( val != null && JsonSerializationHelper.SupportedType( val.GetType() ) )
				{
					serializer.Serialize( writer, val );
				}
				// Otherwise just serialize to string, or null
				else
				{
					writer.WriteValue( val?.ToString() );
				}
			}
			writer.WriteEndObject();
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			throw new NotImplementedException();
		}
	}

	[ IsVisibleInDynamoLibrary( false ) ]
	internal class ImageConverter : JsonConverter
	{
		public override bool CanConvert( Type objectType )
		{
			return typeof( Bitmap ).IsAssignableFrom( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			var bmp = value as Bitmap;
			byte[] bytes;
			using ( var byteStream = new MemoryStream() )
			{
				// JPEG encoding makes a reloaded image a lossy copy without transparency.
				bmp?.Save( byteStream, ImageFormat.Jpeg );
				bytes = byteStream.ToArray();
			}
			var jsonImage = Convert.ToBase64String( bytes );

			Type valueType = value.GetType();
			writer.WriteStartObject();
			writer.WritePropertyName( "$type" );
			writer.WriteValue( valueType.AssemblyQualifiedName );

			// The format name is the property key on both sides, which keeps WriteJson and
			// ReadJson in step.
			writer.WritePropertyName(ImageFormat.Jpeg.ToString());
			writer.WriteValue(jsonImage);
			writer.WriteEndObject();
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			// Load the image from the given json
			JObject jsonObject = JObject.Load( reader );
 			jsonObject.TryGetValue( ImageFormat.Jpeg.ToString(), out JToken token );

			if ( token != null )
			{
				// Convert into Image
				Bitmap bmImage;
				using ( var byteStream = new MemoryStream( Convert.FromBase64String( token.ToString() ) ) )
				{
					// Image.FromStream needs its stream open for the image's lifetime, so the
					// image is copied into a new Bitmap before the stream and the decoded image
					// are disposed.
					using ( System.Drawing.Image jsonImage = System.Drawing.Image.FromStream( byteStream ) )
					{
						bmImage = new Bitmap( jsonImage );
					}
				}
				return bmImage;
			}
			// An object without the JPEG property reads as null.
			return null;
		}
	}

	[ IsVisibleInDynamoLibrary( false ) ]
	internal class TypeChecker : JsonConverter
	{
		/// <summary>
		/// Listed first in the CachingFunctions.Remember settings, it claims every type outside the
		/// whitelist before any other converter is tried, and its WriteJson fails the write with
		/// that type's name. Whitelisted types fall through to the later converters or to default
		/// handling.
		/// </summary>
		public override bool CanConvert( Type objectType )
		{
			// Check type compatibility
			return !JsonSerializationHelper.SupportedType( objectType );
		}

		public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		{
			throw new NotSupportedException( string.Format(
												 Resources.Exception_Serialize_Unsupported_Type,
												 value.GetType().FullName ) );
		}


		// Overloaded to load more types
		public override object ReadJson( JsonReader reader, Type objectType, object existingValue,
										 JsonSerializer serializer )
		{
			// Not sure how to load this type
			// Indicate this by throwing exception
			throw new NotImplementedException();
		}
	}
} // namespace
