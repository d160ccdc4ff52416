/*
 * Whitelist of types the cache accepts: TypeChecker rejects anything outside it on write, and
 * JsonDeserializationHelper refuses any other $type on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using DesignScript.Builtin;
using DSCore;
using DynamoUnits;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GenerativeDesign.Dynamo.Nodes.Functions
{
	[ IsVisibleInDynamoLibrary( false ) ]
	public static class JsonSerializationHelper
	{
		public static bool SupportedType( Type objectType )
		{
			// Every value type passes. ArrayList, string, the Dynamo Dictionary and Bitmap must
			// match exactly, while DesignScript entities and entity arrays match by assignability.
			return objectType == typeof( ArrayList )   ||
				   objectType.IsValueType              ||
				   objectType == typeof( string )      ||
				   typeof( DesignScriptEntity ).IsAssignableFrom( objectType )    ||
				   typeof( DesignScriptEntity[] ).IsAssignableFrom( objectType )    ||
				   objectType == typeof( Dictionary )  ||
				   objectType == typeof( IndexGroup )  ||
				   objectType == typeof( IndexGroup[] ) ||
				   SupportedNode( objectType )         ||
				   objectType == typeof( Bitmap );
		}
		
		public static bool SupportedNode( Type objectType )
		{
			// These types are rebuilt through NoConstructorConverter.
			return objectType == typeof( DSCore.Color )   ||
				   objectType == typeof( Location );
		}
	} // class
} // namespace
