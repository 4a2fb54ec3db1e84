using System;

namespace DRADELIN.Base.Common.Utils.Marker.Attributes
{
	[Flags]
	public enum TableOptions
	{
		None = 0,

		/// <summary> The id column is an identity, and the id is written explicitly on insert. </summary>
		IdExplicitIdenity = 1
	}
}
