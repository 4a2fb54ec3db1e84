/*
 * External sources for call analysis; it has only one member, at 0.
 */
namespace DRADELIN.Base.Services.Interaction.CallAnalysis
{
	public enum CallAnalysisExternalSourcesTypes
	{
		amoCRM = 0
	}
}
