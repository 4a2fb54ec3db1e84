/*
 * Switches the current input language to the first installed one whose culture has the given
 * two-letter ISO code, saving the replaced language in PreviousLng. SetLng returns true only when
 * a switch happened.
 */
using System.Windows.Forms;

namespace DRADELIN.Controls
{
    public class XTools
    {
        public class LngSwitcher
        {
            public static InputLanguage PreviousLng;

            public static bool SetLng(string twoLetterIsoName)
            {
                bool result = false;

                // Nothing changes and false is returned when the language is already current or no
                // installed language matches.
                if (InputLanguage.CurrentInputLanguage.Culture.TwoLetterISOLanguageName != twoLetterIsoName)
                {
                    foreach (InputLanguage lang in InputLanguage.InstalledInputLanguages)
                    {
                        if (lang.Culture.TwoLetterISOLanguageName == twoLetterIsoName)
                        {
                            PreviousLng = InputLanguage.CurrentInputLanguage;

                            InputLanguage.CurrentInputLanguage = lang;

                            result = true;

                            break;
                        }
                    }
                }

                return result;
            }

            public static void ResetLng()
            {
                // Only the saved language is cleared; the current input language is left as it is.
                if (PreviousLng != null)
                {
                    PreviousLng = null;
                }
            }
        }

    }
}
