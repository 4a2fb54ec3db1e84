/*
 * Base entry for reference items from the API: Json.NET fills id, title and shortTitle, and the
 * computed flags are marked JsonIgnore so they stay out of JSON. The flags sort an item with no
 * real id into empty (no title) or manual input (has a title). Clone copies the fields into a new
 * instance of the runtime type.
 */
using Newtonsoft.Json;
using System;

namespace DRADELIN.ARP.InterOp
{    

    public class XItem
    {
        public string id = "";
        public string title = "";
        public string shortTitle = ""; // значение для краткого вывода

        [JsonIgnore]
        public bool IsEmptyId
        {
            get
            {
                // An id counts as missing when it is null, empty or equal to the string form of
                // Guid.Empty.
                if (string.IsNullOrEmpty(id) || id == System.Guid.Empty.ToString())
                    return true;
                else
                    return false;

            }
        }

        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                bool result = false;
                if (IsEmptyId && string.IsNullOrEmpty(title))
                    result = true;

                return result;
            }
        }

        [JsonIgnore]
        public bool IsManualDataInput
        {
            get
            {
                bool result = false;
                if (IsEmptyId && !string.IsNullOrEmpty(title))
                    result = true;

                return result;
            }
        }

        public XItem() { }

        /// <summary>
        /// Activator needs a public parameterless constructor on the runtime type; subclasses
        /// override this to copy their own fields after it.
        /// </summary>
        public virtual XItem Clone()
        {
            object obj = Activator.CreateInstance(this.GetType());
            if (obj is XItem)
            {
                (obj as XItem).id = this.id;
                (obj as XItem).title = this.title;
                (obj as XItem).shortTitle = this.shortTitle;

                return (obj as XItem);
            }
            else
                return null;
        }

        /// <summary>
        /// XModification overrides this to return shortTitle instead.
        /// </summary>
        public override string ToString()
        {
            return title;
        }

    } // class XItem

} // namespace DRADELIN.ARP.InterOp
