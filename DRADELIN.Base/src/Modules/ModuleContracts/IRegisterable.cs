/*
 * Contract for objects that take part through a parameterless Register call.
 */
namespace DRADELIN.Base.Modules.ModuleContracts
{
	public interface IRegisterable
	{
		void Register();
	}
}
