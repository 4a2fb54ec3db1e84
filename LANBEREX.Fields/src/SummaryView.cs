/*
 * Describes one summary entry: a title, the field codes it draws on, a value type mnemonic and
 * display flags. CloneInfo produces a copy whose code arrays are independent of the source.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANBEREX.Fields
{
    /// <summary>
    /// SummaryView and corresponding reflection classes.
    /// </summary>
    public class SummaryView
    {
        /// <summary>
        /// Creates a copy of sSummary object
        /// </summary>
        /// <returns>Новый xСводка-объект</returns>
        public SummaryView CloneInfo()
        {
            // Codes is not copied, so the clone starts with Codes null.
            SummaryView summary = new SummaryView();
            summary.Title = Title;
            if (CodesList != null)
            {
                // Each inner array is copied element by element, so editing the clone's arrays
                // leaves the source intact; a null CodesList stays null.
                summary.CodesList = new List<string[]>();
                foreach (var itcodes in CodesList)
                {
                    summary.CodesList.Add(new string[itcodes.Length]);
                    for (int i = 0; i < itcodes.Length; i++)
                    {
                        summary.CodesList.Last()[i] = itcodes[i];
                    }
                }
            }
            summary.IsMainField = IsMainField;
            summary.ValueTypeMnemonic = ValueTypeMnemonic;
            summary.HideInRequestForm = HideInRequestForm;

            return summary;
        }

        public string Title = "";
        public string[] Codes;
        public string ValueTypeMnemonic = "string";
        public List<string[]> CodesList;
        public bool IsMainField;
        public bool HideInRequestForm;
    }
}
