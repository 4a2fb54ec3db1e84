using System;

namespace DRADELIN.Base.Common.Utils.Marker.Attributes
{
	/// <summary>
	/// Marks a class with the name of the table it is stored in.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class TableAttribute : Attribute
	{
		public TableAttribute(string name, TableOptions options = TableOptions.None)
		{
			Name = name;
			Options = options;
		}

		public string Name { get; }

		public TableOptions Options { get; }
	}
}
