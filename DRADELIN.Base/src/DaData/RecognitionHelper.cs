/*
 * Translates raw string codes from a name-recognition response into the program's enums: the
 * quality code becomes a RecognitionResult, and a one-letter gender mark becomes Classes.Gender.
 */
namespace DRADELIN.Base.DaData
{
    public static class RecognitionHelper
    {
        public static RecognitionResult GetRecognitionResult(string qc)
        {
            switch (qc)
            {
                case "0":
                    return RecognitionResult.Success;
                case "1":
                    return RecognitionResult.Warning;
                case "2":
                    return RecognitionResult.Fail;
                // Any other value, including an empty or null code, becomes None.
                default:
                    return RecognitionResult.None;
            }
        }

        public static Classes.Gender GetGender(string gender)
        {
            switch (gender)
            {
                case @"М":
                    return Classes.Gender.Male;
                case @"Ж":
                    return Classes.Gender.Female;
                default:
                    return Classes.Gender.Unknown;
            }
        }
    }
}
