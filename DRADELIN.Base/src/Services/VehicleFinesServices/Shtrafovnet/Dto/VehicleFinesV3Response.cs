/*
 * Holds the list of fine records returned in one response, each as a VehicleFineDataV3.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    public class VehicleFinesV3Response
    {
        /// <summary> Массив штрафов </summary>
        public List<VehicleFineDataV3> fines { get; set; }
    }
}
