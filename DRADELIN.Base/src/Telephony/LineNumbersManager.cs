/*
 * Keeps a shared static list of line-number aliases loaded from a database group found by its
 * alias, creating that group when it is missing. Init must run before GetAlias or
 * GetLineNumberAlias; it rebuilds the list each time and reports failure through its result and
 * error text.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Telephony
{
    public class LineNumbersManager
    {
        protected static string _lineNumbersGroupAlias = "lineNumbers";

        public static Group _baseGroup = null;

        public static List<LineNumberAlias> Aliases = new List<LineNumberAlias>();

        public static bool Init(out string error)
        {
            error = "";
            // Reset first so repeated calls replace the list instead of appending to it.
            Aliases = new List<LineNumberAlias>();
            _baseGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17).Condition(DbItemField.Alias, _lineNumbersGroupAlias).QueryGroup();
            if (_baseGroup == null)
            {
                _baseGroup = new Group(BaseInfo.ConfigSettings.DefaultLanguage, 17);
                _baseGroup.Alias = _lineNumbersGroupAlias;
                _baseGroup.ParentId = 0;
                _baseGroup.Title = "Входящие линии";
                // A null identity means the insert failed; otherwise Select reloads the new group.
                if (_baseGroup.InsertIdentity() == null)
                    _baseGroup = null;
                else
                    _baseGroup.Select();
            }
            if (_baseGroup != null)
            {
                foreach (var item in _baseGroup.Items.Values)
                {
                    var ln = new LineNumberAlias(item);
                    // Keeps only the first item for each pair of line number and line type.
                    if (Aliases.Where(x => x.LineNumber == ln.LineNumber && x.TypeLineNumber == ln.TypeLineNumber).FirstOrDefault() == null)
                    {
                        Aliases.Add(ln);
                    }
                }
            }
            else
                error = "LineNumbersManager: base group is null";


            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Falls back to the input number when no alias matches; the first match is used regardless
        /// of line type.
        /// </summary>
        public static string GetAlias(string lineNumber)
        {
            var r = lineNumber;

            var aliasItem = Aliases.Where(x => x.LineNumber == lineNumber).FirstOrDefault();
            if (aliasItem != null)
                r = aliasItem.Alias;

            return r;
        }

        public static LineNumberAlias GetLineNumberAlias(string lineNumber)
        {
            // Null when no entry has this line number.
            return Aliases?.Where(x => x.LineNumber == lineNumber).FirstOrDefault();
        }
    }
}
