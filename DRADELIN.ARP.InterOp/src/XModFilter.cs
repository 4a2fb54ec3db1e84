/*
 * Holds the option lists read by Api.GetModFilter; a list that is absent from the JSON keeps its
 * empty default rather than becoming null.
 */
using System.Collections.Generic;

namespace DRADELIN.ARP.InterOp
{
    /// <summary>
    /// Фильтр модификаций
    /// </summary>
    public class XModFilter
    {
        public List<string> Engines = new List<string>();
        public List<string> Transmissions = new List<string>();
        public List<string> V3s = new List<string>();
        public List<string> PowerLSs = new List<string>();

        public XModFilter() { }

    } // class XModFilter

} // namespace DRADELIN.ARP.InterOp
