/*
 * Maps the dialog-creation reply. Manager.InitDialog reports any entries in errors and otherwise
 * returns data.id; the url field is not read there.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.Teletype.Models
{
    public class InitDialogResponse
    {
        public bool success { get; set; }
        public InitDialogResponseData data { get; set; }
        public List<ResponseError> errors { get; set; }
    }
    public class InitDialogResponseData
    {
        public string id { get; set; }
        public string url { get; set; }
    }
}
