/*
 * Holds import check totals for three client kinds, Physical, Company and Individual, each with
 * all, valid, error and warnings counts, plus a per-row list of ImportEmulationRow. The counts are
 * plain settable values with no link to Rows, so the code filling this object keeps them in step.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Import
{
    public class ImportEmulationResult
    {
        public int CountAllPhysical { get; set; }
        public int CountValidPhysical { get; set; }
        public int CountErrorPhysical { get; set; }
        public int CountWarningsPhysical { get; set; }

        public int CountAllCompany { get; set; }
        public int CountValidCompany { get; set; }
        public int CountErrorCompany { get; set; }
        public int CountWarningsCompany { get; set; }

        public int CountAllIndividual { get; set; }
        public int CountValidIndividual { get; set; }
        public int CountErrorIndividual { get; set; }
        public int CountWarningsIndividual { get; set; }

        public List<ImportEmulationRow> Rows { get; set; } = new List<ImportEmulationRow>();
    }

    /// <summary>
    /// The three kind flags are independent booleans, and the display strings and message lists
    /// start empty, not null, unless a caller replaces them.
    /// </summary>
    public class ImportEmulationRow
    {
        public bool IsPhysical { get; set; }
        public bool IsCompany { get; set; }
        public bool IsIndividual { get; set; }
        public bool IsValid { get; set; }
        public string ClientDisplay { get; set; } = "";
        public string CompanyDisplay { get; set; } = "";
        public List<string> ErrorMessages { get; set; } = new List<string>();
        public List<string> WarningMessages { get; set; } = new List<string>();
    }
}
