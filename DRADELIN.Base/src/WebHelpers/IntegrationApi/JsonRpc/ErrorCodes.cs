/*
 * Internal errors are negative, with UnknownError set to int.MinValue. Top-level token errors run
 * from 0 to 3, so the zero default is InvalidApiKey. Client and contract errors sit at 2^30 =
 * 1073741824 and just below it.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    public enum ErrorCodes
    {
        #region Internal errors

        UnknownError = -2147483648,
        InvalidUserKey = -5,
        InvalidAuthType = -4,
        BodyReadError = -3,
        BodyDeserializationError = -2,
        MethodParametersDesiarizationError = -1,

        #endregion

        #region Top tokens errors

        InvalidApiKey = 0,
        UnsupportedApiVersion = 1,
        InvalidMethod = 2,
        ValidationError=3,

        #endregion

        ClientIdIsEmpty = 1073741824,
        ClientIdNotFound = 1073741825,
        ContractNotFound=1073741821
    }
}
