/*
 * Converts a ClientInfo into an XLClientDto by joining passport series and number into one string
 * and using empty strings when the address or main-passport objects are absent.
 */
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;

namespace DRADELIN.Common.IntegrationApi.V100.Dto.Helpers
{
	public static class XLClientHelper
	{
        public static XLClientDto ToDto(this ClientInfo clientInfo)
        {
            // A null client gives a null DTO instead of an exception.
            if (clientInfo == null)
                return null;

            // The space goes in only when the series is non-empty: series "AB" and number "123"
            // give "AB 123", and an empty series gives "123".
            var serial = clientInfo.PassportSeriesSt != ""
                ? clientInfo.PassportSeriesSt + " "
                : "";
            var serial_number = serial + clientInfo.PassportNumberSt;


            // Cities and birthplace are copied as they are, with no empty-string fallback.
            return new XLClientDto()
                   {
                       ID = clientInfo.ID,
                       ClientAccountBalanceSumSt = clientInfo.ClientAccountBalanceSumSt,
                       Inn = clientInfo.INN,
                       SeriesNumberPassport = serial_number,
                       PassportMainData = clientInfo.MainPassport?.DocumentSimpeDiscription() ?? "",
                       LeavingAddress = clientInfo.LeavingPlaceValue?.DisplayAddress ?? "",
                       LeavingCity = clientInfo.CityOfLeaving,
                       BirthdayPlace = clientInfo.BirthdayPlace,
                       RegistrationAddress = clientInfo.AddressValue?.DisplayAddress ?? "",
                       RegistrationCity = clientInfo.CityOfRegistration
                    };
        }
    }
}
