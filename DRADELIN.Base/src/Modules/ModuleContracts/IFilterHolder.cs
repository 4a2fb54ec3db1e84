/*
 * Contract for objects whose filters can be reset with one call.
 */
namespace DRADELIN.Base.Modules.ModuleContracts
{
	public interface IFilterHolder
	{
		void ResetFilters();
	}
}
