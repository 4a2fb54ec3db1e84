/*
 * Config with a single switch for Chb uploads.
 */
namespace DRADELIN.Base.Services.Interaction.Chb
{
	public interface IConfig
	{
		bool ModulesChbsUploadEnabledBool { get; set; }
	}
}
