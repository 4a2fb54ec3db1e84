namespace DRADELIN.Base.Integration
{
    using System.Collections.Generic;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Print;

    /// <summary>
    /// Contract for an external accounting server used while saving contracts.
    /// </summary>
    public interface IExternalServer
    {
        /// <summary>
        /// Returns client data found by the pattern, with any failure text in error.
        /// </summary>
        ClientInfo GetClient(string searchPattern, out string error);


        string GetDogovorExternalCode(ClientInfo client);

        /// <summary>Всячески проверяет внешние договора и возвращает значения договоров</summary>
        /// <remarks>Команда вызывается механизмом версий при сохранении договора</remarks>

        bool GetArgsNumbers(BaseDogovor dogovor, Operation operation, PrintArgs arg1, PrintArgs arg2, PrintArgs arg3, List<Calculations.CalculationInfo> pays, out string error);

        /// <summary>Связывает внешний договор с внешней операцией</summary>
        /// <remarks>Команда вызывается механизмом версий при сохранении договора после получения номеров</remarks>

        bool LinkDogovor(BaseDogovor dogovor, Operation operation, out string error);

        /// <summary>
        /// The method name is kept as declared; it undoes the external operation for the contract.
        /// </summary>
        bool RollabkOperation(BaseDogovor dogovor, Operation operation, out string error);

        /// <summary>
        /// Checks that the given API url and token are reachable before any other call.
        /// </summary>
        bool Ping(string apiUrl, string token, out string error);
    }
}
