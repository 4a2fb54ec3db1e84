using System;

namespace DRADELIN.Base.Common.Utils.Marker.Attributes
{
	/// <summary>
	/// Marks a field that is stored with its object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FieldAttribute : Attribute
	{
	}
}
