// Stand-in for the host application's Autodesk.DesignScript.Runtime attributes: markers only.
using System;

namespace Autodesk.DesignScript.Runtime
{
	// Hides a class from the host's node library
	public class IsVisibleInDynamoLibraryAttribute : Attribute
	{
		public IsVisibleInDynamoLibraryAttribute( bool visible ) { }
	}

	// Tells the host to hand a list input in whole, however deep it is
	[ AttributeUsage( AttributeTargets.Parameter ) ]
	public class ArbitraryDimensionArrayImportAttribute : Attribute { }
}
