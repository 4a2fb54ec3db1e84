/*
 * Carries a report id and a begin and end date, both dates starting at the library's minimum
 * system date.
 */
using OBBELOR.Libs;
using System;

namespace DRADELIN.Base.Analytics
{
    public class AnaliticsTabDto
    {
        public long ReportId { get; set; }
        public DateTime BeginDate { get; set; } = DateTime2.MinSystemDate;
        public DateTime EndDate { get; set; } = DateTime2.MinSystemDate;
    }
}
