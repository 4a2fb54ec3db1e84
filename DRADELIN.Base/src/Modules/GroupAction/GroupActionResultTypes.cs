/*
 * Result forms of a group action; Bool, Link and File are 1 to 3.
 */
namespace DRADELIN.Base.Modules.GroupAction
{
	public enum GroupActionResultTypes
	{
		Untyped = -1,
		Table = 0,
		Bool,
		Link,
		File,
	}
}
