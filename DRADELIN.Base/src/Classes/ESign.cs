/*
 * Holds the data of one electronic signature and copies it into an ESignOutputDto for the
 * integration API.
 */
using System;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

namespace DRADELIN.Base.Classes
{
    public class ESign
    {
        public string Id;
        public string SignDate;
        public string ContractVersion;
        public string[] ContractUrl;
        public string KeyTransport;
        public string UserSignKey;
        public string UserSignHash;
        public long CompanyId = -1;

        public ESign()
        {
            // Each new instance gets a fresh GUID, in upper-case text, as its Id.
            Id = Guid.NewGuid().ToString().ToUpper();
        }

        public override string ToString()
        {
            // The text is "Подпись от " followed by SignDate exactly as stored.
            return "Подпись от " + SignDate;
        }

        public ESignOutputDto GetDto()
        {
            // ContractUrl is passed on as Documents; the array itself is shared with the DTO, not
            // copied.
            return new ESignOutputDto
            {
                Id = Id,
                SignDate = SignDate,
                ContractVersion = ContractVersion,
                Documents = ContractUrl,
                KeyTransport = KeyTransport,
                UserSignKey = UserSignKey,
                UserSignHash = UserSignHash,
                CompanyId = CompanyId
            };
        }
    }
}
