/*
 * Gives a value a JSON cache that can stand in for it later. Remember passes a cacheable input
 * through under the ">" key and returns its serialized form under "Cache". When the input is
 * empty, it instead rebuilds the value from the earlier cache through JsonDeserializationHelper,
 * so a downstream consumer keeps seeing the last good value.
 */
using Autodesk.DesignScript.Runtime;
using DesignScript.Builtin;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using Image = System.Drawing.Image;

namespace GenerativeDesign.Dynamo.Nodes.Functions
{
	[ IsVisibleInDynamoLibrary( false ) ]
	public static class CachingFunctions
	{
		/// <summary>
		/// Null, the literal string "null" and an empty ArrayList count as nothing to cache; any
		/// other object counts as cacheable, including an empty string or a non-empty list.
		/// </summary>
		public static bool CanInputObjectBeCached(object inputObject)
		{
			if ( inputObject == null ||
				 inputObject is string stringInput && stringInput == @"null" ||
				 inputObject is ArrayList arrayInput && arrayInput.Count == 0 )
				return false;

			return true;
		}

		public static Dictionary<string, object> Remember([ArbitraryDimensionArrayImport] object inputObject, string cachedJson)
		{
			if ( !CanInputObjectBeCached( inputObject ) )
			{
				// An empty cache string means nothing has been remembered yet, so the empty input
				// itself passes through with the cache unchanged.
				if ( cachedJson != "" )
				{
					object cachedObject = JsonDeserializationHelper.Deserialize( cachedJson );
					return new Dictionary<string, object> {
						{ ">", cachedObject },
						{ "Cache", cachedJson },
					};
				}

				return new Dictionary<string, object> {
					{ ">", inputObject },
					{ "Cache", cachedJson },
				};
			}

			// Serialize into a json string
			var serializationSettings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Objects,
				Formatting = Formatting.Indented,
				Converters = new JsonConverter[]
				{
					new TypeChecker(),
					new DesignScriptGeometryConverter(),
					new DesignScriptMeshConverter(),
					new DesignScriptIndexGroupConverter(),
					new DesignScriptDictionaryConverter(),
					new ImageConverter(),
				}
			};
			// Any object in the graph whose type is off the JsonSerializationHelper whitelist
			// makes this call throw, so no cache is produced.
			string jsonString = JsonConvert.SerializeObject( inputObject, serializationSettings );

			// Return
			return new Dictionary<string, object> {
				{ ">", inputObject },
				{ "Cache", jsonString },
			};
		}
	}
}
