/*
 * Exposes a settable static string holding the dictionary code "method_of_use".
 */
namespace DRADELIN.Base.VehicleFines {
	public class VehicleConfig {
		public static string MethodOfUseDictionaryCode = "method_of_use";
	}
}
