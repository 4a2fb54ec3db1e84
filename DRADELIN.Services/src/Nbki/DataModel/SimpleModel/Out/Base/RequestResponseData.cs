/*
 * Holds the request code, member code and optional timestamp that identify one response.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class RequestResponseData
    {
        public string RequestCode { get; set; }
        public string MemberCode { get; set; }
        public DateTime? ResponseDateTime { get; set; }
    }
}
