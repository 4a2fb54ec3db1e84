/*
 * Declares an empty internal class with no members and no behavior.
 */
namespace DRADELIN.Base.DataScripts
{
	internal class DataScriptsManager
	{
	}
}
