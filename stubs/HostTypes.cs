// Stand-ins for the host application's DesignScript.Builtin.Dictionary, DSCore.Color and
// DynamoUnits.Location: plain value holders with the factories that the host offers.
using System.Collections.Generic;

namespace DesignScript.Builtin
{
	public class Dictionary
	{
		private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

		public IEnumerable<string> Keys => entries.Keys;

		public object ValueAtKey( string key ) => entries[ key ];

		public static Dictionary ByKeysValues( IList<string> keys, IList<object> values )
		{
			var dictionary = new Dictionary();
			for ( int i = 0; i < keys.Count; i++ )
				dictionary.entries[ keys[ i ] ] = values[ i ];
			return dictionary;
		}
	}
}

namespace DSCore
{
	public class Color
	{
		public int Alpha { get; private set; }
		public int Red { get; private set; }
		public int Green { get; private set; }
		public int Blue { get; private set; }

		public static Color ByARGB( int alpha, int red, int green, int blue )
		{
			return new Color { Alpha = alpha, Red = red, Green = green, Blue = blue };
		}
	}
}

namespace DynamoUnits
{
	public class Location
	{
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }

		public static Location ByLatitudeAndLongitude( double latitude, double longitude )
		{
			return new Location { Latitude = latitude, Longitude = longitude };
		}
	}
}
