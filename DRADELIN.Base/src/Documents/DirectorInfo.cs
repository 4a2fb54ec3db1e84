/*
 * Parses a director string of the form position, slash, full name, splitting at the first slash
 * and trimming both parts. FIO and Position redo the split on each read, and the short-name
 * properties pass FIO to CommonTools helpers.
 */
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Documents
{
    /// <summary>
    /// Класс для работы с информацией о директоре юр.лица
    /// Форматированная строка о директоре, которая сохранена в реквизите организации,
    /// имеет вид "&lt;директор&gt; / &lt;фио директора&gt;"
    /// </summary>
    public class DirectorInfo
    {
        protected string _directorString = "";

        public DirectorInfo( string directorString )
        {
            _directorString = directorString;
        }

        public string FIO
        {
            get { 
                    string fio = "";
                    int separatorPos = _directorString.IndexOf( "/" );
                    // Everything after the first slash, trimmed: "Director / A B C" gives "A B C".
                    // Without a slash the name is empty.
                    if ( separatorPos > -1 ) fio = _directorString.Substring( separatorPos + 1, _directorString.Length - ( separatorPos + 1 ) ).Trim();
                    return fio;
            }
        }

        public string ShortFio
        {
            get
            {
                return CommonTools.GetShortFio( FIO );
            }
        }

        public string ShortFioReversed
        {
            get
            {
                return CommonTools.GetShortFioReversed( FIO );
            }
        }

        public string Position
        {
            get
            {
                string position = "";
                int separatorPos = _directorString.IndexOf( "/" );
                // Text before the first slash. With no slash the string is ignored and "Директор"
                // is returned.
                if ( separatorPos > -1 ) position = _directorString.Substring( 0, separatorPos ).Trim();
                else position = "Директор";
                return position;
            }
        }
    }
}
