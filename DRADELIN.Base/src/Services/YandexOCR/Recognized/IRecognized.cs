/*
 * Lets a recognized document fill itself from a RecognizeResponse, passing a field list back
 * through missingFields, and list the fields that are still empty.
 */
using System.Collections.Generic;
using DRADELIN.Base.Services.YandexOCR.Models;

namespace DRADELIN.Base.Services.YandexOCR.Recognized
{
    public interface IRecognized
    {
        void FillFromResponse(RecognizeResponse response, out List<string> missingFields);

        List<string> CheckEmptyFields();
    }
}
