/*
 * Returns CSV rows as strings, and the ListView argument is optional with a default of null.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRADELIN.Base.Utils.ExportToCsv
{
    public interface IExportCsv
    {
        List<string> GetListRowForExportToCsv(ListView listView = null);
    }
}
