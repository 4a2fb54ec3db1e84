namespace DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto
{
    /// <summary>
    /// Т.С., наиболее подходящее к штрафу (ключ "best_match_car" ответа shtrafovnet): госномер и номер СТС
    /// </summary>
    public class BestMatchCar
    {
        public string Reg { get; set; }

        public string Cert { get; set; }
    }
}
