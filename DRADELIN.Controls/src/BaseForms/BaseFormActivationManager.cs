/*
 * Lazily created single instance that holds the last activated ActivationManagmentForm, set and
 * cleared by those forms.
 */
namespace DRADELIN.Controls.BaseForms
{
	public class BaseFormActivationManager
	{
		private static BaseFormActivationManager _instance;
		public static BaseFormActivationManager Instance => _instance ?? (_instance = new BaseFormActivationManager());

		private BaseFormActivationManager()
		{
		}

		public ActivationManagmentForm LastActivatedForm { get; set; }
	}
}
