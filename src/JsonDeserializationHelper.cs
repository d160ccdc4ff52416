/*
 * Rebuilds values from the JSON cache by walking the parsed token tree. Objects naming a
 * whitelisted $type are deserialized through the converters in GenerativeDesigns.cs. Other objects
 * become dictionaries, arrays become lists and scalars become their plain values.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenerativeDesign.Dynamo.Nodes.Functions
{
	[ Autodesk.DesignScript.Runtime.IsVisibleInDynamoLibrary( false ) ]
	public static class JsonDeserializationHelper
	{
		public static object Deserialize( string json )
		{
			return ToObject( JToken.Parse( json ) );
		}

		public static object ToObject(JToken token)
		{
			switch ( token.Type )
			{
				case JTokenType.Object:
				{
					// Get the $type information field if included
					var typeName = ( token as JObject ).GetValue( "$type" );
					// Without $type, the object becomes a Dictionary<string, object> whose values
					// are converted the same way.
					if ( typeName == null )
						return token.Children<JProperty>().ToDictionary( prop => prop.Name, prop => ToObject( prop.Value ) );

					// Get the type
					var valueType  = Type.GetType( typeName.ToString() );
					bool isPrimitive = typeof( PrimitiveGeometry.Geo.Geometry ).IsAssignableFrom( valueType );
					// Refuses a type name that does not resolve, or a type that is neither
					// whitelisted nor a PrimitiveGeometry type.
					if ( valueType == null || !JsonSerializationHelper.SupportedType( valueType ) && !isPrimitive )
						throw new NotSupportedException( Properties.Resources.Exception_Deserialize_Unsupported_Type );

					// Deserialize with type information
					string jsonString = token.ToString();
					JsonSerializerSettings settings = new JsonSerializerSettings
					{
						DefaultValueHandling = DefaultValueHandling.Populate,
						NullValueHandling = NullValueHandling.Ignore,
						TypeNameHandling = TypeNameHandling.Auto,
						Converters = new JsonConverter[]
						{
							new NoConstructorConverter(),
							new DesignScriptGeometryConverter(),
							new DesignScriptMeshConverter(),
							new DesignScriptIndexGroupConverter(),
							new ImageConverter()
						}
					};
					// The dynamic result lets FromPrimitive pick its overload from the runtime
					// type of the primitive geometry.
					dynamic val = JsonConvert.DeserializeObject( jsonString, valueType, settings );

					// If primitive, convert
					return isPrimitive && val != null
						? PrimitiveGeometry.DynamoConverter.ConvertDynamo.FromPrimitive( val )
						: val;
				}

				case JTokenType.Array:
					// Each element is converted on its own, giving a List<object>.
					return token.Select( ToObject ).ToList();
			}

			// Scalars return their CLR value: for example, 3 as Int64, 2.5 as Double and null as
			// null.
			return ( ( JValue ) token ).Value;
		}
	}
}
