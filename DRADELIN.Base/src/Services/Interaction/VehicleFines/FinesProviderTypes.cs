/*
 * Fine providers numbered 1 to 6; no member has the value 0.
 */
namespace DRADELIN.Base.Services.Interaction.VehicleFines
{
	public enum FinesProviderTypes
	{
		Shtrafovnet = 1,
		Taksi_0Nalog = 2,
		Onlinegibdd = 3,
		EProkat = 4,
		ShtrafovnetV3 = 5,
        OnlinegibddV3 = 6,
	}
}
