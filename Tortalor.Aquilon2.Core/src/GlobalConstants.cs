/*
 * Empty abstract base whose protected constructor allows creation only through subclasses.
 */
namespace Tortalor.Aquilon2.Core
{
	public abstract class GlobalConstants 
	{
		protected GlobalConstants()
		{
		}

	}
}
