/*
 * Describes a payment calendar report as a table. ReportTable holds a list of date columns and a
 * list of rows. Each DataRow carries its own cells as DataItems, and rows link into a tree through
 * Parent, Childs and Level. Both the cell sum and the row total treat -1 as "show nothing" and
 * format every other value with CommonTools.FormatSumm.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.Utils;

namespace DRADELIN.Common.Contracts.PaymentCalendar
{
    public class DataItem
    {
        public string Class { get; set; } = "";
        public decimal Sum { get; set; }
        public string SumStr
        {
            get
            {
                // A Sum of -1 renders as an empty string, while any other value is formatted,
                // including 0 and other negatives. For example, -1 gives "" but -2 is formatted
                // normally.
                if (Sum == -1)
                {
                    return "";
                }
                return CommonTools.FormatSumm(Sum);
            }

        }

        public string Title { get; set; } = "";
        public DateTime Date { get; set; }
        public string Color { get; set; }
        public PaymentInternalStatuses PaymentState { get; set; }
    }

    public class DataRow
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public EnumDateRowType RowType { get; set; }
        /// <summary>
        /// DataItems and Childs have no initializer and start null, so code that fills a row must
        /// create the lists before adding to them.
        /// </summary>
        public List<DataItem> DataItems { get; set; }
        public DataRow Parent { get; set; }

        public List<DataRow> Childs { get; set; }
        public int Level { get; set; }

        public decimal TotlaSum { get; set; }
        public string TotalSumStr { get
            {
                // Follows the same -1 rule as DataItem.SumStr, so a row total of -1 shows as an
                // empty cell.
                if (TotlaSum == -1)
                {
                    return "";
                }
                return CommonTools.FormatSumm(TotlaSum);
            } }
        public int FirstColumnColspan { get; set; }
        public int IndexRow { get; set; }
    }

    public class DateColumn
    {
        public DateTime Date { get; set; }
        public string Class { get; set; } = "";
        public string Title { get; set; } = "";
        /// <summary>
        /// Defaults to 1, so a column spans a single column unless a caller widens it.
        /// </summary>
        public int Colpsan { get; set; } = 1;
        public string DayOfWeek { get; set; }
        public bool IsRange { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime DateFinish { get; set; }
    }

    public class ReportTable
    {
        /// <summary>
        /// Both lists have no initializer and stay null until the report builder assigns them.
        /// </summary>
        public List<DateColumn> Dates { get; set; }
        public List<DataRow> Rows { get; set; }
        

    }
}
