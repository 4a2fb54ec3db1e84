/*
 * Contract for presenters that can refresh their view and take focus.
 */
namespace DRADELIN.Base.Modules.ModuleContracts
{
	public interface IViewPresenter
	{
		void RefreshView();

		void SetFocus();
	}
}
