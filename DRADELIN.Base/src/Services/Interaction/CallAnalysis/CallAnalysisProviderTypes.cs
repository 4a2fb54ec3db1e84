/*
 * Call analysis providers numbered 1 to 3; no member has the value 0.
 */
namespace DRADELIN.Base.Services.Interaction.CallAnalysis
{
	public enum CallAnalysisProviderTypes
	{
		RechkaAI = 1,
		XReCall,
		Mango
	}
}
