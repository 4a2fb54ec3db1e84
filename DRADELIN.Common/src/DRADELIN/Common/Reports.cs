/*
 * Computes figures for loan and sale reports by reading contract items (table items_16 and the
 * item query API) and payment records, then folding them into totals, per-contract-type
 * dictionaries, manager activity counters and balance snapshots. PeriodData does all its work from
 * its main constructor: it stores the dates and the reserved end date, then calls InitData_3,
 * which fills the public fields step by step and records a timing line after each step in TimeLog.
 * GetStatArray and GetStatArrayForContractType then flatten those results into double lists that
 * share one index layout. PercentCalculatons and KassaSumm also load their data inside their
 * constructors, and ManagerData counts each manager's actions through its static
 * AppendManagersData helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRADELIN.Base.Money;

namespace DRADELIN.Common
{
    /// <summary>
    /// Groups the report helper types as nested classes; Reports itself holds no state.
    /// </summary>
    public class Reports
    {
        /// <summary>
        /// Loads, at construction time, the contracts of type 'zalog' that count as open on a given
        /// day, optionally for one filial, into DogovorItems as DogovorInfo wrappers.
        /// </summary>
        public class PercentCalculatons
        {
            /// <summary>
            /// Holds the requested day; it is overwritten by the constructor before InitData runs.
            /// </summary>
            protected DateTime _date = OBBELOR.Libs.DateTime2.MinSystemDate;
            /// <summary>
            /// A value of zero or less means all filials; only a positive id adds a filial filter
            /// to the query.
            /// </summary>
            protected long _filialId = -1;

            /// <summary>
            /// Constructing the object opens a database connection and runs the queries
            /// synchronously, so building it costs two database round trips.
            /// </summary>
            public PercentCalculatons(DateTime date, long filialId)
            {
                _date = date;
                _filialId = filialId;

                // Must run after both fields are set, because InitData reads _date for the @date
                // parameter and FilialId for the filter.
                InitData();
            }

            public DateTime Date { get { return _date; } }
            public long FilialId { get { return _filialId; } }

            /// <summary>
            /// Filled only by InitData, in ascending creation date order; it stays empty when no
            /// contract matches.
            /// </summary>
            public List<RennoLio.Dogovor.DogovorInfo> DogovorItems = new List<RennoLio.Dogovor.DogovorInfo>();

            /// <summary>
            /// Works in two phases: a raw SQL query returns only the matching ids, and the item
            /// query API then loads the full items for those ids. Any exception is caught and not
            /// rethrown, so a caller sees an empty or partly filled DogovorItems instead of an
            /// error.
            /// </summary>
            protected void InitData()
            {
                try
                {
                    using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString))
                    {

                        conn.Open();

                        // The four property ids are looked up by alias in catalog 16 for the
                        // default language; each id becomes part of a column name such as
                        // property_1_<id> in the SQL below.
                        long numberProp = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][16].AliasProperties["DogovorFullNumber"].ID;
                        long clientProp = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][16].AliasProperties["fullClientFIO"].ID;
                        long dayPercentProp = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][16].AliasProperties["dayPercent"].ID;
                        long autoTypeProp = Tortalor.Aquilon2.Core.CatalogsCache.Catalogs[Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage.ID][16].AliasProperties["auto_type"].ID;
                        // DATEADD(dd, DATEDIFF(dd, 0, x), 0) drops the time of day, so a contract
                        // created at 15:00 on the requested day still passes the <= @date test.
                        // Rows pass the last test when property_1_78 equals 1900.01.01 or its day
                        // is on or after @date.
                        string sqlQuery = "select ID 'dogId', description_1 'docPack', property_1_" + autoTypeProp + " 'autoType', property_1_" + numberProp + " 'dogNumber', " +
                                          "creationDate 'openedDate', property_1_52 'filialId', property_1_" + clientProp + " 'clientFio', property_1_72 'dogSumm', " +
                                          "property_1_71 'percent', property_1_" + dayPercentProp + " 'dayPercent', property_1_81 'countDays' from items_16" +
                                          " where property_1_48 >= " + (int)DRADELIN.Base.Dogovors.DogovorState.ReadyToSign + " and property_1_70 = 'zalog' " +
                                          "and DATEADD(dd, DATEDIFF(dd, 0, creationDate), 0)  <= @date and (property_1_78 = '1900.01.01' or DATEADD(dd, DATEDIFF(dd, 0, property_1_78), 0) >= @date)";

                        // The filial id is appended as a number, so the clause only ever compares
                        // property_1_52 with a long value.
                        if (FilialId > 0)
                        {
                            sqlQuery += " and property_1_52 = " + FilialId;
                        }
                        // The ordering here matters little, since the second query below orders by
                        // creation date again.
                        sqlQuery += " order by creationDate asc";
                        System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(sqlQuery, conn);
                        // The date goes in as a parameter rather than as text, which keeps SQL
                        // Server's date parsing independent of the current culture.
                        comm.Parameters.AddWithValue("@date", _date);

                        System.Data.SqlClient.SqlDataReader reader = comm.ExecuteReader();

                        // Only ids are read here; the full items come from the item query once the
                        // reader and connection are closed.
                        List<long> dogIds = new List<long>();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                dogIds.Add(Convert.ToInt64(reader["dogId"]));
                            }
                        }
                        // The reader is closed before the connection, and the follow-up query runs
                        // after both are closed, so it does not share this connection.
                        reader.Close();

                        conn.Close();

                        // Skipping the second query when no ids were found avoids running an In
                        // condition with an empty array.
                        if (dogIds.Count > 0)
                        {
                            // The In condition loads every collected id in one query, and
                            // OrderBy(CreationDate) keeps DogovorItems oldest first.
                            var dogovors = new Tortalor.Aquilon2.Core.Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 16).Condition(Tortalor.Aquilon2.Core.DbItemField.ID, Tortalor.Aquilon2.Core.SearchSign.In, dogIds.ToArray()).OrderBy(Tortalor.Aquilon2.Core.DbItemField.CreationDate).QueryItems().Values;

                            foreach (var di in dogovors)
                            {
                                RennoLio.Dogovor.DogovorInfo item = new RennoLio.Dogovor.DogovorInfo(di);
                                DogovorItems.Add(item);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Snapshot of cash balances for one day, filial and company, computed in the constructor.
        /// </summary>
        public class KassaSumm
        {
            /// <summary>
            /// Sum returned by GetOstatokSumm, which also reports its cash and bank parts through
            /// the two out fields below.
            /// </summary>
            public double TotalOstatok = 0d;
            public double TotalKassaOstatok = 0d;
            public double TotalBankOstatok = 0d;
            public double TotalImprest = 0d;

            public DateTime Date = OBBELOR.Libs.DateTime2.MinSystemDate;
            public long FilialId = -1;
            public long CompanyId = -1;

            /// <summary>
            /// Fields are assigned before the factory calls because both calls read Date, FilialId
            /// and CompanyId.
            /// </summary>
            public KassaSumm(DateTime date, long filialId, long companyId)
            {
                FilialId = filialId;
                CompanyId = companyId;
                Date = date;

                // GetOstatokSumm fills TotalKassaOstatok and TotalBankOstatok through out
                // parameters and returns the overall total.
                TotalOstatok = (new DRADELIN.Base.Payments.PaymentItemsFactory()).GetOstatokSumm(Date, FilialId, CompanyId, out TotalKassaOstatok, out TotalBankOstatok);
            
                // The factory result is negated, so a summary imprest balance of -1200 is stored
                // here as 1200.
                TotalImprest = -1d * new DRADELIN.Base.Clients.ClientItemsFactory().GetSymmaryImprestBalancesByDate(Date, FilialId, CompanyId);
            }
        }

        /// <summary>
        /// Plain holder pairing a date range with a list of values; the list is kept by reference,
        /// so later changes to it show here too.
        /// </summary>
        public class PeriodInfo
        {
            public PeriodInfo(DateTime beginDate, DateTime endDate, List<double> vals)
            {
                BeginDate = beginDate;
                EndDate = endDate;
                Values = vals;
            }

            public DateTime BeginDate { get; set; }
            public DateTime EndDate { get; set; }
            public List<double> Values { get; set; }
        }

        /// <summary>
        /// Builds every period figure for one filial and company between two dates, including the
        /// whole EndDate day, and exposes the results as public fields, properties and
        /// per-contract-type dictionaries keyed by type name.
        /// </summary>
        public class PeriodData
        {
            /// <summary>
            /// ReservedInitEndDate is stored before InitData_3 runs because that method reads it to
            /// pick the reserve snapshot day. Only the listed dates, filial and company feed the
            /// calculation.
            /// </summary>
            public PeriodData(DateTime beginDate, DateTime endDate, long filialId, long companyId, Dictionary<long, Tortalor.Aquilon2.Core.Item> dogovorsCache, bool v3, DateTime reservedEndDate)
            {
                ReservedInitEndDate = reservedEndDate;

                FilialId = filialId;
                CompanyId = companyId;

                // Both dates are cut to midnight; upper bounds later use EndDate.AddDays(1) as an
                // exclusive limit, so a range of 1 to 31 March covers every moment up to 1 April
                // 00:00.
                BeginDate = beginDate.Date;
                EndDate = endDate.Date;

                InitData_3();
            }

            #region Variables

            public DateTime BeginDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
            public DateTime EndDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
            /// <summary>
            /// Derived from ReservedInitEndDate inside InitData_3 and moved back one day when it
            /// equals today.
            /// </summary>
            public DateTime ReservedEndDate { get; private set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
            public DateTime ReservedInitEndDate { get; private set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
            public long CompanyId { get; set; } = -1;
            public long FilialId { get; set; } = -1;
            /// <summary>
            /// Signed total of base-sum payments up to EndDate, negated so a payment sum of -250000
            /// becomes 250000, and then reduced by the balances of contracts carrying excluded
            /// flags.
            /// </summary>
            public long TotalSumm { get; set; }
        
            /// <summary>
            /// Sum of TotalBalance over every source that is not blocked and not hidden, at
            /// EndDate.
            /// </summary>
            public double TotalOstatok = 0;
            public double TotalImprest = 0;
            /// <summary>
            /// Weighted average tariff percent of loans issued in the period, each contract
            /// weighted by its original sum; rounded to 2 decimals.
            /// </summary>
            public double SvsByPeriod = 0;
            /// <summary>
            /// Same weighted percent as SvsByPeriod but over contracts open at EndDate and divided
            /// by TotalSumm.
            /// </summary>
            public double SvsByTotal = 0;
            public double ReservedSumToEndDate = 0;
            public double ReservedSumToBeginDate = 0;
            /// <summary>
            /// Math.Round uses banker's rounding by default, so with TotalSumm 1000, TotalSalon
            /// 200, TotalOstatok 50.5 and TotalImprest -10.4 the result is 1000 + 200 + 50 - 10 =
            /// 1240.
            /// </summary>
            public long TotalOborotSumm { get { return TotalSumm + TotalSalon + Convert.ToInt64(Math.Round(TotalOstatok, 0)) + Convert.ToInt64(Math.Round(TotalImprest, 0)); } }
            /// <summary>
            /// Accumulated as a sum per issued loan and divided by ZaymCountInPeriod at the end of
            /// the first payment pass.
            /// </summary>
            public double AvgPercent { get; set; }
            public long TotalZaymClosedCount { get; set; }
            public long TotalZaymClosedWithProlongationCount { get; set; }
            /// <summary>
            /// Derived value: with 10 closed and 4 closed with prolongation this returns 6.
            /// </summary>
            public long TotalZaymClosedWithotProlongationCount { get { return TotalZaymClosedCount - TotalZaymClosedWithProlongationCount; } }
            /// <summary>
            /// Sum of the first-contract and second-contract openings counted in the contract loop.
            /// </summary>
            public long TotalZaymOpenedDogovorCount { get { return TotalZaymOpenedNewDogovorCount + TotalZaymOpenedSecondDogovorCount; } }
            public long ZaimDogorsCount { get; set; }
            public long TotalZaymOpenedNewDogovorCount { get; set; }
            public long TotalZaymOpenedSecondDogovorCount { get; set; }

            /// <summary>
            /// Integer average; the long division drops the fraction, so 95 days over 2 loans gives
            /// 47.
            /// </summary>
            public long AvgDays { get; set; }
            public long AvgSummInPeriod { get; set; }
            public long ZaymCountInPeriod { get; set; }
            public long TotalSummInPeriod { get; set; }
            public long SaledInSumm { get; set; }
            /// <summary>
            /// Percent, penalty and extra-service income minus discounts, as a share of TotalSumm:
            /// (30000 + 5000 + 2000 - 1000) / 400000 * 100 = 9.0. The division is done in double,
            /// so a zero TotalSumm yields NaN or infinity rather than an exception.
            /// </summary>
            public double ZaimProfitability { get { return Math.Round(((double)SummPercentFact + (double)BanSumm + (double)AddServicesSumm - (double)DiscountSumm) / (double)TotalSumm * 100, 2); } }
            public long SalonPrognoz { get; set; }
            public long TotalSalon { get; set; }
            public long SummPercentFact { get; set; }
            public double SummPercentPrognoz { get; set; }
            public double SummPercentPrognozTotal { get; set; }
            public long BanSumm { get; set; }
            public long AddServicesSumm { get; set; }
            public long DiscountSumm { get; set; }
            public long SaledSumm { get; set; }
            public long RealizationProfit { get; set; }
            /// <summary>
            /// Because TotalProfit already includes RealizationProfit, this equals
            /// TotalProfitWithotRealization minus the percent, penalty and extra-service sums plus
            /// DiscountSumm.
            /// </summary>
            public long TotalOherProfit { get { return TotalProfit - RealizationProfit - BanSumm - SummPercentFact - AddServicesSumm + DiscountSumm; } }
            public long TotalProfit { get { return TotalProfitWithotRealization + RealizationProfit; } }
            public long TotalExpense { get; set; }
            public long TotalProfitWithotRealization { get; set; }
            /// <summary>
            /// Profit including realization minus TotalExpense; TotalExpense is stored as a
            /// positive amount after negation.
            /// </summary>
            public long TotalBalance { get { return TotalProfit - TotalExpense; } }

            /// <summary>
            /// Per-type base-sum totals keyed by the payment's FirstSlaveObjectDescriptor2; values
            /// for types with excluded-flag contracts are reduced in the contract loop.
            /// </summary>
            public Dictionary<string, long> TotalSummTypes = new Dictionary<string, long>();
            /// <summary>
            /// One StringBuilder per contract type holding lines of
            /// number;sum;percent;denominator;weighted; for the per-period weighted percent.
            /// </summary>
            public Dictionary<string, System.Text.StringBuilder> SvsByPeriodDetalizationWithTypes = new Dictionary<string, System.Text.StringBuilder>();
            public Dictionary<string, double> SvsByPeriodTypes = new Dictionary<string, double>();
            /// <summary>
            /// Same semicolon-separated line format as the per-type builders, but for the overall
            /// SvsByPeriod figure.
            /// </summary>
            public string SvsByPeriodDetalization = "";

            public Dictionary<string, System.Text.StringBuilder> SvsByTotalDetalizationWithTypes = new Dictionary<string, System.Text.StringBuilder>();
            public Dictionary<string, double> SvsByTotalTypes = new Dictionary<string, double>();
            public string SvsByTotalDetalization = "";

            /// <summary>
            /// Each InitData_3 step appends "label - seconds" with a line break; the final TOTAL
            /// line measures from the start of the method.
            /// </summary>
            public string TimeLog = "";

            /// <summary>
            /// Set to the day before BeginDate; the reserve sum at the start of the period is read
            /// for that day.
            /// </summary>
            public DateTime ReservedBeginDate = OBBELOR.Libs.DateTime2.MinSystemDate;

            public Dictionary<string, double> AvgPercentTypes = new Dictionary<string, double>();
            public Dictionary<string, long> TotalZaymClosedCountTypes = new Dictionary<string, long>();
            public Dictionary<string, long> TotalZaymClosedWithProlongationCountTypes = new Dictionary<string, long>();
            public Dictionary<string, long> ZaimDogovorsCountTypes = new Dictionary<string, long>();

            public Dictionary<string, long> TotalZaymOpenedNewDogovorCountTypes = new Dictionary<string, long>();
            public Dictionary<string, long> TotalZaymOpenedSecondDogovorCountTypes = new Dictionary<string, long>();

            public Dictionary<string, long> AvgDaysTypes = new Dictionary<string, long>();
            public Dictionary<string, long> AvgSummInPeriodTypes = new Dictionary<string, long>();
            public Dictionary<string, long> ZaymCountInPeriodTypes = new Dictionary<string, long>();
            public Dictionary<string, long> TotalSummInPeriodTypes = new Dictionary<string, long>();
            public Dictionary<string, long> SummPercentFactTypes = new Dictionary<string, long>();
            public Dictionary<string, double> SummPercentPrognozTypes = new Dictionary<string, double>();
            public Dictionary<string, double> SummPercentPrognozTotalTypes = new Dictionary<string, double>();
            public Dictionary<string, long> BanSummTypes = new Dictionary<string, long>();
            public Dictionary<string, long> AddServicesSummTypes = new Dictionary<string, long>();
            public Dictionary<string, long> DiscountSummTypes = new Dictionary<string, long>();

            /// <summary>
            /// Keyed by user id; entries are created and incremented by
            /// ManagerData.AppendManagersData during the contract loop.
            /// </summary>
            public Dictionary<long, ManagerData> Managers = new Dictionary<long, ManagerData>();

            #endregion Variables

            /// <summary>
            /// Creates an instance without running any query; every value keeps its field default
            /// until set by the caller.
            /// </summary>
            public PeriodData()
            {

            }

            /// <summary>
            /// Uses the dictionary as a set: each key is added once, so repeated names across
            /// dictionaries collapse to one entry.
            /// </summary>
            private void AddKeysToList(Dictionary<string, string> vals, ICollection<string> keys)
            {
                foreach (var key in keys)
                {
                    if (!vals.ContainsKey(key))
                    {
                        vals.Add(key, key);
                    }
                }
            }
            
            /// <summary>
            /// Returns the union of type names found in every per-type dictionary that
            /// GetStatArrayForContractType reads. The order follows the dictionary's enumeration
            /// and is not sorted.
            /// </summary>
            public List<string> GetContractTypes()
            {
                var vals = new Dictionary<string, string>();

                AddKeysToList(vals, TotalSummTypes.Keys);
                AddKeysToList(vals, TotalSummInPeriodTypes.Keys);
                AddKeysToList(vals, ZaymCountInPeriodTypes.Keys);
                AddKeysToList(vals, AvgPercentTypes.Keys);
                AddKeysToList(vals, AvgDaysTypes.Keys);
                AddKeysToList(vals, AvgSummInPeriodTypes.Keys);
                AddKeysToList(vals, AvgPercentTypes.Keys);
                AddKeysToList(vals, SummPercentPrognozTypes.Keys);
                AddKeysToList(vals, SummPercentPrognozTotalTypes.Keys);
                AddKeysToList(vals, TotalZaymOpenedSecondDogovorCountTypes.Keys);
                AddKeysToList(vals, TotalZaymOpenedNewDogovorCountTypes.Keys);

                AddKeysToList(vals, TotalZaymClosedCountTypes.Keys);
                AddKeysToList(vals, TotalZaymClosedWithProlongationCountTypes.Keys);
                AddKeysToList(vals, ZaimDogovorsCountTypes.Keys);
                AddKeysToList(vals, SummPercentFactTypes.Keys);
                AddKeysToList(vals, BanSummTypes.Keys);
                AddKeysToList(vals, AddServicesSummTypes.Keys);
                AddKeysToList(vals, DiscountSummTypes.Keys);
                AddKeysToList(vals, SvsByPeriodTypes.Keys);
                AddKeysToList(vals, SvsByTotalTypes.Keys);

                // A type that appears in several dictionaries is listed once because AddKeysToList
                // skips known keys.
                return vals.Keys.ToList();
            }

            /// <summary>
            /// Builds the same index layout as GetStatArray for one contract type, up to index 32,
            /// with 0 where no per-type figure is kept. A type missing from a dictionary
            /// contributes 0 at that index rather than throwing.
            /// </summary>
            public List<double> GetStatArrayForContractType(string contractType)
            {
                var res = new List<double>();
                res.Add(Convert.ToDouble(TotalSummInPeriodTypes.ContainsKey(contractType) ? TotalSummInPeriodTypes[contractType] : 0L, System.Globalization.CultureInfo.InvariantCulture));
                res.Add(Convert.ToDouble(SummPercentFactTypes.ContainsKey(contractType) ? SummPercentFactTypes[contractType] : 0L, System.Globalization.CultureInfo.InvariantCulture));

                var _banSumm = Convert.ToDouble(BanSummTypes.ContainsKey(contractType) ? BanSummTypes[contractType] : 0L, System.Globalization.CultureInfo.InvariantCulture);
                res.Add(_banSumm);

                // Index 3 is the salon sum in GetStatArray; no per-type value exists, so 0 holds
                // the position.
                res.Add(0);
                res.Add(AvgSummInPeriodTypes.ContainsKey(contractType) ? AvgSummInPeriodTypes[contractType] : 0);
                res.Add(AvgPercentTypes.ContainsKey(contractType) ? AvgPercentTypes[contractType] : 0d);
                res.Add(AvgDaysTypes.ContainsKey(contractType) ? AvgDaysTypes[contractType] : 0);
                res.Add(0);

                res.Add(0);

                res.Add(0);

                // Index 10 matches TotalSumm in GetStatArray; indices 11 to 17 below are kept as
                // zeros to preserve the shared layout.
                res.Add(TotalSummTypes.ContainsKey(contractType) ? TotalSummTypes[contractType] : 0);

                var _totalProfit = 0;

                res.Add(_totalProfit);

                res.Add(0);

                res.Add(0);

                res.Add(0);

                res.Add(0);
                res.Add(0);
                res.Add(0);

                // Index 18 is the extra-services sum, which the formula at index 28 reads back by
                // position.
                res.Add(AddServicesSummTypes.ContainsKey(contractType) ? AddServicesSummTypes[contractType] : 0);
                var _TotalZaymOpenedNewDogovorCount = TotalZaymOpenedNewDogovorCountTypes.ContainsKey(contractType) ? TotalZaymOpenedNewDogovorCountTypes[contractType] : 0;
                var _TotalZaymOpenedSecondDogovorCount = TotalZaymOpenedSecondDogovorCountTypes.ContainsKey(contractType) ? TotalZaymOpenedSecondDogovorCountTypes[contractType] : 0;

                // Index 19 is the sum of new and second openings, followed by each part at 20 and
                // 21.
                res.Add(_TotalZaymOpenedNewDogovorCount + _TotalZaymOpenedSecondDogovorCount);
                res.Add(_TotalZaymOpenedNewDogovorCount);
                res.Add(_TotalZaymOpenedSecondDogovorCount);
                var _totalZaymClosedCount = TotalZaymClosedCountTypes.ContainsKey(contractType) ? TotalZaymClosedCountTypes[contractType] : 0;
                var _TotalZaymClosedWithProlongationCount = TotalZaymClosedWithProlongationCountTypes.ContainsKey(contractType) ? TotalZaymClosedWithProlongationCountTypes[contractType] : 0;

                res.Add(_totalZaymClosedCount);
                // Index 23 is closings without prolongation, derived as closed minus closed with
                // prolongation: 7 - 3 = 4.
                res.Add(_totalZaymClosedCount - _TotalZaymClosedWithProlongationCount);
                res.Add(_TotalZaymClosedWithProlongationCount);

                res.Add(ZaimDogovorsCountTypes.ContainsKey(contractType) ? ZaimDogovorsCountTypes[contractType] : 0);

                var _totalSummJP = TotalSummTypes.ContainsKey(contractType) ? TotalSummTypes[contractType] : 0;
                var _banSummJP = BanSummTypes.ContainsKey(contractType) ? BanSummTypes[contractType] : 0;
                var _summPercentFactJP = SummPercentFactTypes.ContainsKey(contractType) ? SummPercentFactTypes[contractType] : 0;

                // The per-type profitability uses only percent and penalty income: (9000 + 1000) /
                // 200000 * 100 = 5.0; a type with no positive base total gets 0.
                if (_totalSummJP > 0)
                {
                    res.Add(Math.Round(((double)_summPercentFactJP + (double)_banSummJP) / _totalSummJP * 100, 2));
                }
                else
                {
                    res.Add(0);
                }

                res.Add(DiscountSummTypes.ContainsKey(contractType) ? DiscountSummTypes[contractType] : 0);
                // Reads values back by index: percent (1) plus penalties (2) minus discount (27)
                // plus extra services (18), so 9000 + 1000 - 500 + 300 = 9800. Inserting or
                // removing an entry before index 28 shifts these positions and changes the result.
                res.Add(res[1] + res[2] - res[27] + res[18]);

                res.Add(0);
                res.Add(0);

                // Indices 31 and 32 hold the per-type weighted percents for the period and for
                // contracts open at EndDate.
                res.Add(SvsByPeriodTypes.ContainsKey(contractType) ? SvsByPeriodTypes[contractType] : 0);
                res.Add(SvsByTotalTypes.ContainsKey(contractType) ? SvsByTotalTypes[contractType] : 0);

                return res;
            }

            /// <summary>
            /// Flattens the period totals into a fixed 35-entry list; callers depend on each index
            /// position, and GetStatArrayForContractType uses the same layout for indices 0 to 32.
            /// </summary>
            public List<double> GetStatArray()
            {
                var res = new List<double>();
                res.Add(Convert.ToDouble(TotalSummInPeriod, System.Globalization.CultureInfo.InvariantCulture));
                res.Add(Convert.ToDouble(SummPercentFact, System.Globalization.CultureInfo.InvariantCulture));

                var _banSumm = Convert.ToDouble(BanSumm, System.Globalization.CultureInfo.InvariantCulture);
                res.Add(_banSumm);

                res.Add(TotalSalon);
                res.Add(AvgSummInPeriod);
                res.Add(AvgPercent);
                res.Add(AvgDays);

                res.Add(SaledSumm);
                res.Add(SaledInSumm);

                res.Add(RealizationProfit);
                // Index 10 is TotalSumm and index 11 the derived TotalProfit; both are computed
                // properties read at call time.
                res.Add(TotalSumm);

                res.Add(TotalProfit);

                res.Add(TotalBalance);

                res.Add(TotalExpense);

                res.Add(TotalOborotSumm);
                res.Add(TotalOstatok);
                // Index 16 is always 0 here, keeping TotalImprest at index 17.
                res.Add(0);
                res.Add(TotalImprest);

                res.Add(AddServicesSumm);
                res.Add(TotalZaymOpenedDogovorCount);
                res.Add(TotalZaymOpenedNewDogovorCount);
                res.Add(TotalZaymOpenedSecondDogovorCount);
                res.Add(TotalZaymClosedCount);
                res.Add(TotalZaymClosedWithotProlongationCount);
                res.Add(TotalZaymClosedWithProlongationCount);

                res.Add(ZaimDogorsCount);
                res.Add(ZaimProfitability);
                res.Add(DiscountSumm);
                // Same positional formula as the per-type array: percent plus penalties minus
                // discount plus extra services, computed from indices 1, 2, 27 and 18.
                res.Add(res[1] + res[2] - res[27] + res[18]);

                res.Add(ReservedSumToBeginDate);
                res.Add(ReservedSumToEndDate);

                res.Add(SvsByPeriod);
                res.Add(SvsByTotal);

                // The two reserve dates are encoded as their tick counts so they fit into the
                // numeric list at indices 33 and 34.
                res.Add((double)ReservedBeginDate.Ticks);
                res.Add((double)ReservedEndDate.Ticks);

                return res;
            }

            /// <summary>
            /// Adds a contract to the list for its type, creating the list on first use; a contract
            /// whose ID is already in that list is not added again, so a contract matched by
            /// several rules appears once.
            /// </summary>
            private void AppendContractToTypesArray(Dictionary<string, List<RennoLio.Dogovor.DogovorInfo>> conractsByTypes, string contractType, RennoLio.Dogovor.DogovorInfo di)
            {
                if (!conractsByTypes.ContainsKey(contractType))
                {
                    conractsByTypes.Add(contractType, new List<RennoLio.Dogovor.DogovorInfo>());
                }

                // Count scans the whole list, so each append costs time proportional to the list
                // length.
                if (conractsByTypes[contractType].Count(x => x.ID == di.ID) == 0)
                {
                    conractsByTypes[contractType].Add(di);
                }
            }

            /// <summary>
            /// Item ids of contracts collected as salon or sale contracts; set at the end of
            /// InitData_3.
            /// </summary>
            public List<long> SalonContractsIds { get; set; }

            /// <summary>
            /// Adds the contract unless one with the same ID is already in the list, so contracts
            /// matched both as in-salon and as sold appear once.
            /// </summary>
            private void AppendSalonContracts(List<RennoLio.Dogovor.DogovorInfo> salonContracts, RennoLio.Dogovor.DogovorInfo di)
            {
                if (salonContracts.Count(x => x.ID == di.ID) == 0)
                {
                    salonContracts.Add(di);
                }
            }

            public List<long> ExpencePaymentsIds { get; set; }
            public List<long> ProfitPaymentsIds { get; set; }
            public List<long> MovingPaymentsIds { get; set; }

            /// <summary>
            /// Per-type lists of item ids built from conractsByTypes at the end of InitData_3,
            /// covering contracts counted as closed or as open at EndDate.
            /// </summary>
            public Dictionary<string, List<long>> ConractsByTypesIds { get; set; }

            /// <summary>
            /// Runs the whole period calculation in order: payments, contract ids, issued-loan
            /// figures, base totals, a pass over every loaded contract, category sums, expenses,
            /// profit, balances, reserves and weighted percents. Later steps read fields set by
            /// earlier ones, such as TotalSummInPeriodTypes in the weighted-percent step, so the
            /// order cannot change freely.
            /// </summary>
            protected void InitData_3()
            {
                // dt1 is reset after every step to time that step alone; dt2 keeps the start for
                // the TOTAL line.
                TimeLog = "";
                var dt1 = DateTime.Now;
                var dt2 = dt1;

                // Local lists gathered during the run and reduced to id lists at the end, so only
                // ids are kept on the object.
                List<RennoLio.Dogovor.DogovorInfo> salonContracts = new List<RennoLio.Dogovor.DogovorInfo>();

                #region Получим операции
                List<DRADELIN.Base.Payments.PayTask> allPayments = new List<DRADELIN.Base.Payments.PayTask>();
                List<DRADELIN.Base.Payments.PayTask> profitPayments = new List<DRADELIN.Base.Payments.PayTask>(),
                               expensePayments = new List<DRADELIN.Base.Payments.PayTask>(),
                               movingPayments = new List<DRADELIN.Base.Payments.PayTask>();

                Dictionary<string, List<RennoLio.Dogovor.DogovorInfo>> conractsByTypes = new Dictionary<string, List<RennoLio.Dogovor.DogovorInfo>>();

                // Payments of the period with ProfitType None; only their ids are kept, in
                // MovingPaymentsIds.
                movingPayments = (new DRADELIN.Base.Payments.PaymentItemsFactory()).GetPaysAll(DRADELIN.Base.Money.MoneyDirection.Undefined, null, BeginDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, -1, -1, null, null, 1, "", null, -1, -1, null, FilialId).Where(x => x.ProfitType == DRADELIN.Base.Money.ProfitTypes.None).ToList();
                #endregion

                TimeLog += "Get MovingPayments, count: " + movingPayments.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // Incoming base-sum payments from MinSystemDate up to EndDate, so entries before
                // the period are included; later loops filter by AccountingDate where only the
                // period counts.
                List<DRADELIN.Base.Payments.PayTask> pays = (new DRADELIN.Base.Payments.PaymentItemsFactory()).GetPaysAll(DRADELIN.Base.Money.MoneyDirection.In, null, OBBELOR.Libs.DateTime2.MinSystemDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, -1, -1, new List<long>() { DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay }, null, 1, "", null, -1, -1, null, FilialId);

                TimeLog += "Get pays, count:  " + pays.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                #region Получим договора

                // Optional filial clause built as text and inserted into the contract id query.
                string fId = FilialId > 0 ? " and property_1_52 = " + FilialId : "";
                // Property id of SaledDateSt in catalog 16, used below as the column
                // property_1_<id>.
                var actualDogovorsProp = DRADELIN.Base.Common.CoreLink.CoreValues.GetPropertyId(16, "SaledDateSt");

                // Selects ids of contracts with state at least ReadyToSign (and the filial when
                // set) that match any of six OR-ed groups of state, type and date rules.
                // @endDatePlusDay makes the upper bound exclusive so the whole EndDate day is
                // included.
                string query = string.Format("select id from items_16 where property_1_48 >= {0} ", (int)DRADELIN.Base.Dogovors.DogovorState.ReadyToSign) + fId + " and (" +
                    string.Format("(property_1_102 = 0 and property_1_48 in ({0},{1},{2}))", (int)DRADELIN.Base.Dogovors.DogovorState.Closed, (int)DRADELIN.Base.Dogovors.DogovorState.Terminated, (int)DRADELIN.Base.Dogovors.DogovorState.Terminated) + " or " +
                    "((property_1_70 = 'zalog' or property_1_70 = 'plainLeasing') and property_1_111 <= 0 and CreationDate >= @beginDate and CreationDate < @endDatePlusDay) or " +
                "" + string.Format("((property_1_70 = 'zalog' or property_1_70 = 'plainLeasing') and property_1_48 = {0} and property_1_78 >= @beginDate and property_1_78 < @endDatePlusDay)", (int)DRADELIN.Base.Dogovors.DogovorState.Extended) + " or " +
                    "((property_1_70 = 'zalog' or property_1_70 = 'plainLeasing') and ((property_1_57 <= @endDate and (property_1_78 = @minDate or property_1_78 > @endDate)) or (property_1_57 >= @beginDate and property_1_57 <= @endDate and property_1_111 = 0) or (property_1_78 > @minDate and property_1_78 >= @beginDate and property_1_78 < @endDatePlusDay ))) or " +
                    "" + string.Format("((property_1_70 = 'zalog' or property_1_70 = 'plainLeasing' or property_1_70 = 'buyauto') and ( (property_1_48 = {0} and property_1_{1} > @endDate and property_1_78 <= @endDate) or ((property_1_48 = {2} and property_1_78 <= @endDate and CreationDate <= @endDate))))",
                                        (int)DRADELIN.Base.Dogovors.DogovorState.Realisation, actualDogovorsProp, (int)DRADELIN.Base.Dogovors.DogovorState.Realisation) + " or " +
                    "" + string.Format("(property_1_{0} > @beginDate and property_1_{1} < @endDatePlusDay and property_1_48 in ({2}, {3} ))", actualDogovorsProp, actualDogovorsProp, (int)DRADELIN.Base.Dogovors.DogovorState.Realisation, (int)DRADELIN.Base.Dogovors.DogovorState.Sold) +
                    ")";


                // With this registration key, contracts whose filial column equals 78 are left out
                // of the id query; the same exclusion is repeated on payments, contracts and
                // history below.
                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    query += " and property_1_52 <> 78";
                }

                // Used as a set of contract ids; the key and value are the same id, so a contract
                // returned twice is kept once.
                Dictionary<long, long> ids = new Dictionary<long, long>();

                // Runs the id query inside a transaction provided by TransactionHelper; the
                // command is bound to that transaction's connection and transaction.
                DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction((t) =>
                {
                    System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(query, t.Connection as System.Data.SqlClient.SqlConnection);
                    comm.Transaction = t as System.Data.SqlClient.SqlTransaction;
                    comm.Parameters.AddWithValue("@beginDate", BeginDate);
                    comm.Parameters.AddWithValue("@endDate", EndDate);
                    // Exclusive upper bound: with EndDate of 31 March this is 1 April 00:00,
                    // covering everything on 31 March.
                    comm.Parameters.AddWithValue("@endDatePlusDay", EndDate.AddDays(1));
                    comm.Parameters.AddWithValue("@minDate", OBBELOR.Libs.DateTime2.MinSystemDate);

                    System.Data.SqlClient.SqlDataReader reader = comm.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var contractId = Convert.ToInt64(reader[0]);
                            if (!ids.ContainsKey(contractId))
                            {
                                ids.Add(contractId, contractId);
                            }
                        }
                    }

                    reader.Close();
                });
               
                #endregion

                TimeLog += "Get contracts ids, count: " + ids.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // Adds contracts that received a base-sum payment during the period even when the
                // SQL rules did not select them; ids of 0 or less are skipped.
                foreach (var pay in pays.Where(x => x.AccountingDate >= BeginDate))
                {
                    if (pay.ContractId > 0 && !ids.ContainsKey(pay.ContractId))
                    {
                        ids.Add(pay.ContractId, pay.ContractId);
                    }
                }

                TimeLog += "Add ids items from pays: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;
                // Maps contract id to its database item; filled from the collected ids and later
                // extended with realisation contracts.
                Dictionary<long, Tortalor.Aquilon2.Core.Item> _allDogs = new Dictionary<long, Tortalor.Aquilon2.Core.Item>();

                // One bulk load of every collected contract id.
                foreach (var baseDogovor in new DRADELIN.Base.Dogovors.ContractItemsFactory().GetByIds(ids.Values.ToList(), null))
                {
                    _allDogs.Add(baseDogovor.ID, baseDogovor.DBItem);
                }

                TimeLog += "Get _allDogs, count: " + _allDogs.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;

                #region Calculate sum for group

                // Loans issued in the period, keyed by the payment's ContractId; used later as the
                // set for SvsByPeriod.
                Dictionary<long, RennoLio.Dogovor.DogovorInfo> _zaymsCache = new Dictionary<long, RennoLio.Dogovor.DogovorInfo>();
                // Contracts open at EndDate, filled in the contract loop and used later for
                // SvsByTotal.
                Dictionary<long, RennoLio.Dogovor.DogovorInfo> _zaymsWithoutBanCache = new Dictionary<long, RennoLio.Dogovor.DogovorInfo>();

                dt1 = DateTime.Now;
                // The base-sum payments become part of allPayments; category sums later append
                // their payments to the same list.
                allPayments.AddRange(pays);
                TimeLog += "Get AllPayments add range: " + _allDogs.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // First pass over incoming base-sum payments: each in-period payment of a loan or
                // plain-leasing contract counts as one issued loan, adding its sum, count and
                // tariff figures.
                foreach (DRADELIN.Base.Payments.PayTask payment in pays)
                {
                    if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                    {
                        if (payment.FilialId == 78)
                        {
                            continue;
                        }
                    }

                    // Payments are matched to contracts through FirstSlaveObjectId; payments whose
                    // contract was not loaded are skipped.
                    if (_allDogs.ContainsKey(payment.FirstSlaveObjectId))
                    {
                        RennoLio.Dogovor.DogovorInfo _currentDogovorInfo = new RennoLio.Dogovor.DogovorInfo(_allDogs[payment.FirstSlaveObjectId]);
                        if (_currentDogovorInfo.Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || _currentDogovorInfo.Family == DRADELIN.Base.Dogovors.DogovorFamily.PlainLeasing)
                        {
                            var paymentAccountingDate = payment.AccountingDate;

                            // Compares the date part only, so a payment at 10:00 on BeginDate
                            // counts.
                            if (paymentAccountingDate.Date >= BeginDate)//первичный займ рассчитывается по сумме выданных денег
                            {

                                if (!_zaymsCache.ContainsKey(payment.ContractId))
                                {
                                    _zaymsCache.Add(payment.ContractId, _currentDogovorInfo);
                                }

                                // The payment sum is cast to long, dropping any fractional part.
                                TotalSummInPeriod += (long)payment.Sum;
                                // Per-type sum and count are keyed by FirstSlaveObjectDescriptor2,
                                // while the percent and day figures below are keyed by
                                // ContractTypeName.
                                if (!TotalSummInPeriodTypes.ContainsKey(payment.FirstSlaveObjectDescriptor2))
                                {
                                    TotalSummInPeriodTypes.Add(payment.FirstSlaveObjectDescriptor2, 0);
                                }
                                TotalSummInPeriodTypes[payment.FirstSlaveObjectDescriptor2] += (long)payment.Sum;

                                ZaymCountInPeriod++;
                                if (!ZaymCountInPeriodTypes.ContainsKey(payment.FirstSlaveObjectDescriptor2))
                                {
                                    ZaymCountInPeriodTypes.Add(payment.FirstSlaveObjectDescriptor2, 0);
                                }
                                ZaymCountInPeriodTypes[payment.FirstSlaveObjectDescriptor2]++;

                                // Contracts whose tariff has zero periods add to the count and sum
                                // but not to the percent or day totals, yet still count in the
                                // divisor used for the averages.
                                if (_currentDogovorInfo.Tarif.CountPeriods > 0)
                                {
                                    // The branch depends on whether the contract's paymentGraph
                                    // property text is empty.
                                    if (string.IsNullOrEmpty(_currentDogovorInfo.DBItem.AliasProperties["paymentGraph"].StringValue))
                                    {

                                        // Without a payment graph the period percent is spread
                                        // over the period count and scaled by 30: 6 over 60
                                        // periods gives 6 / 60 * 30 = 3.0, and CountPeriods itself
                                        // is added as days.
                                        AvgPercent += Math.Round(_currentDogovorInfo.Tarif.PeriodPercent / _currentDogovorInfo.Tarif.CountPeriods * 30d, 2);
                                        if (!AvgPercentTypes.ContainsKey(_currentDogovorInfo.ContractTypeName))
                                        {
                                            AvgPercentTypes.Add(_currentDogovorInfo.ContractTypeName, 0);
                                        }
                                        AvgPercentTypes[_currentDogovorInfo.ContractTypeName] += Math.Round(_currentDogovorInfo.Tarif.PeriodPercent / _currentDogovorInfo.Tarif.CountPeriods * 30d, 2);

                                        AvgDays += _currentDogovorInfo.Tarif.CountPeriods;
                                        if (!AvgDaysTypes.ContainsKey(_currentDogovorInfo.ContractTypeName))
                                        {
                                            AvgDaysTypes.Add(_currentDogovorInfo.ContractTypeName, 0);
                                        }
                                        AvgDaysTypes[_currentDogovorInfo.ContractTypeName] += _currentDogovorInfo.Tarif.CountPeriods;
                                    }
                                    else
                                    {
                                        // With a payment graph the period percent is taken as is,
                                        // and the period count is multiplied by 30 for days, so 3
                                        // periods add 90.
                                        AvgPercent += Math.Round(_currentDogovorInfo.Tarif.PeriodPercent, 2);
                                        if (!AvgPercentTypes.ContainsKey(_currentDogovorInfo.ContractTypeName))
                                        {
                                            AvgPercentTypes.Add(_currentDogovorInfo.ContractTypeName, 0);
                                        }
                                        AvgPercentTypes[_currentDogovorInfo.ContractTypeName] += Math.Round(_currentDogovorInfo.Tarif.PeriodPercent, 2);

                                        AvgDays += _currentDogovorInfo.Tarif.CountPeriods * 30;
                                        if (!AvgDaysTypes.ContainsKey(_currentDogovorInfo.ContractTypeName))
                                        {
                                            AvgDaysTypes.Add(_currentDogovorInfo.ContractTypeName, 0);
                                        }
                                        AvgDaysTypes[_currentDogovorInfo.ContractTypeName] += _currentDogovorInfo.Tarif.CountPeriods * 30;
                                    }
                                }
                            }
                        }
                    }
                }

                TimeLog += "pays foreach 1: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // Averages are computed only when at least one loan was issued, so the divisions
                // below never divide by zero.
                if (ZaymCountInPeriod > 0)
                {
                    // Long division truncates: 1000001 over 2 loans gives 500000.
                    AvgSummInPeriod = TotalSummInPeriod / ZaymCountInPeriod;
                    foreach (var key in TotalSummInPeriodTypes.Keys)
                    {
                        if (!AvgSummInPeriodTypes.ContainsKey(key))
                        {
                            AvgSummInPeriodTypes.Add(key, 0);
                        }
                        // Every key in TotalSummInPeriodTypes was added together with the same key
                        // in ZaymCountInPeriodTypes, so this lookup finds a count of at least 1.
                        AvgSummInPeriodTypes[key] = TotalSummInPeriodTypes[key] / ZaymCountInPeriodTypes[key];
                    }

                    // The summed percent of all issued loans divided by their count and rounded to
                    // 2 decimals, for example 7.5 over 3 loans gives 2.5.
                    AvgPercent = Math.Round(AvgPercent / ZaymCountInPeriod, 2);
                    foreach (var key in ZaymCountInPeriodTypes.Keys)
                    {
                        if (!AvgPercentTypes.ContainsKey(key))
                        {
                            AvgPercentTypes.Add(key, 0d);
                        }
                        // Only keys present in ZaymCountInPeriodTypes are averaged; a missing
                        // AvgPercentTypes entry is created as 0 first, so its average is 0.
                        AvgPercentTypes[key] = Math.Round(AvgPercentTypes[key] / ZaymCountInPeriodTypes[key], 2);
                    }

                    // Integer average of the accumulated days, truncated toward zero.
                    AvgDays = AvgDays / ZaymCountInPeriod;
                    foreach (var key in ZaymCountInPeriodTypes.Keys)
                    {
                        if (!AvgDaysTypes.ContainsKey(key))
                        {
                            AvgDaysTypes.Add(key, 0);
                        }
                        AvgDaysTypes[key] = AvgDaysTypes[key] / ZaymCountInPeriodTypes[key];
                    }
                }

                TimeLog += "_zaymCountInPeriod: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // All base-sum payments in any direction up to EndDate; their signed sum gives
                // TotalSumm and they are added to allPayments.
                var basePays = (new DRADELIN.Base.Payments.PaymentItemsFactory()).GetPaysAll(DRADELIN.Base.Money.MoneyDirection.Undefined, null, OBBELOR.Libs.DateTime2.MinSystemDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, -1, -1, new List<long>() { DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay }, null, 1, "", null, -1, -1, null, FilialId);

                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    basePays = basePays.Where(x => x.FilialId != 78).ToList();
                }

                TimeLog += "basePays, count: " + basePays.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // Car-payment category entries up to EndDate with the same filial and
                // registration-key filtering; TimeLog records how many were found.
                var salonPayments = (new DRADELIN.Base.Payments.PaymentItemsFactory()).GetPaysAll(DRADELIN.Base.Money.MoneyDirection.Undefined, null, OBBELOR.Libs.DateTime2.MinSystemDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, -1, -1, new List<long>() { DRADELIN.Base.PaymentCategories.Config.PaysCategoryCarPay }, null, 1, "", null, -1, -1, null, FilialId);

                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    salonPayments = salonPayments.Where(x => x.FilialId != 78).ToList();
                }

                TimeLog += "salonPayments, count: " + salonPayments.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                //базовый платеж
                allPayments.AddRange(basePays);

                TimeLog += "AllPayments AddRange: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                #region Итоги

                // The signed total is negated, so a sum of -250000 yields TotalSumm 250000;
                // excluded contracts are subtracted after the contract loop.
                TotalSumm = -1 * Convert.ToInt64(basePays.PaymentsSum());
                // Per-type totals use plain assignment, since GroupBy yields each key once.
                foreach (var group in basePays.GroupBy(x => x.FirstSlaveObjectDescriptor2))
                {
                    if (!TotalSummTypes.ContainsKey(group.Key))
                    {
                        TotalSummTypes.Add(group.Key, 0);
                    }
                    var sum = -1 * Convert.ToInt64(group.PaymentsSum());

                    TotalSummTypes[group.Key] = sum;
                }

                TimeLog += "calc total sum: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                // The excluded flag template ids come from a comma-separated setting; "12,,34"
                // becomes [12, 34] because empty entries are removed.
                var excludedContractTMIds = new List<long>();
                if (!string.IsNullOrEmpty(RennoLio.Config.ReportsExcludedFlags))
                {
                    excludedContractTMIds = RennoLio.Config.ReportsExcludedFlags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => DRADELIN.Base.Utils.CommonTools.GetLong(x)).ToList();
                }

                #endregion

                #region Получим кол-во договоров

                dt1 = DateTime.Now;

                // Loads realisation contracts whose column 78 is on or before EndDate, filtered by
                // filial when one is set, and adds them to _allDogs if not already present.
                Tortalor.Aquilon2.Core.Query q = new Tortalor.Aquilon2.Core.Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 16);
                q.Condition((long)DRADELIN.Base.Dogovors.WellKnownContractTableFields.DogovorType, Tortalor.Aquilon2.Core.SearchSign.In, new List<long>() { (int)DRADELIN.Base.Dogovors.DogovorState.Realisation, (int)DRADELIN.Base.Dogovors.DogovorState.Realisation });
                q.Condition(78L, Tortalor.Aquilon2.Core.SearchSign.LowerOrEqual, EndDate);
                if (FilialId > 0)
                {
                    q.Condition(DRADELIN.Base.Dogovors.DogovorFields.FILIAL, FilialId);
                }
                var salonItems = q.QueryItems();

                TimeLog += "get salonItems, count: " + salonItems.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;

                foreach (var salonItem in salonItems.Values)
                {
                    if (!_allDogs.ContainsKey(salonItem.ID))
                    {
                        _allDogs.Add(salonItem.ID, salonItem);
                    }
                }

                dt1 = DateTime.Now;

                // Running total of balances of contracts carrying an excluded flag; subtracted
                // from TotalSumm after the loop.
                long removedSumm = 0;

                // Second pass over every loaded contract, computing excluded sums, forecasts,
                // opening and closing counts, open-contract counts, manager actions and salon and
                // sale figures. Each contract is wrapped in its own try block, so an exception
                // skips the rest of that contract only and the loop continues.
                foreach (var dogItem in _allDogs.Values)
                {
                    RennoLio.Dogovor.DogovorInfo dog = new RennoLio.Dogovor.DogovorInfo(dogItem);

                    if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                    {
                        if (dog.FilialId == 78)
                        {
                            continue;
                        }
                    }

                    // Only contracts created by EndDate with at least one flag are checked, and
                    // only when the excluded list is not empty.
                    if (dog.CreationDate <= EndDate && excludedContractTMIds.Count > 0 && dog.Flags.Count() > 0)
                    {
                        foreach (var flag in dog.Flags)
                        {
                            if (excludedContractTMIds.Contains(flag.TemplateId))
                            {
                                // The balance is added once per contract, because the loop breaks
                                // after the first matching flag.
                                removedSumm += Convert.ToInt64(dog.BalanceBaseSumSt);

                                // When the contract's type name is not a TotalSummTypes key, the
                                // balance still reduces the overall TotalSumm but no per-type
                                // figure changes.
                                if (!TotalSummTypes.ContainsKey(dog.ContractTypeName))
                                {
                                    break;
                                }

                                TotalSummTypes[dog.ContractTypeName] = TotalSummTypes[dog.ContractTypeName] - Convert.ToInt64(dog.BalanceBaseSumSt);
                                break;
                            }
                        }
                    }


                    try
                    {
                        // Contracts below ReadyToSign are skipped entirely; every counter below
                        // needs at least that state.
                        if (dog.StateNumber >= (int)DRADELIN.Base.Dogovors.DogovorState.ReadyToSign)
                        {
                            #region Закрытие на период
                            // Payment forecasts are computed only for closed or terminated
                            // contracts whose CASH_STATUS boolean property is false.
                            if (dog.State == DRADELIN.Base.Dogovors.DogovorState.Closed || dog.State == DRADELIN.Base.Dogovors.DogovorState.Terminated || dog.State == DRADELIN.Base.Dogovors.DogovorState.Terminated)
                            {
                                if (!((Tortalor.Aquilon2.Core.BooleanProperty)dog.DBItem.Properties[DRADELIN.Base.Dogovors.DogovorFields.CASH_STATUS]).TypedValue)
                                {
                                    //Прогнозируемые к оплате
                                    if (dog.CurrentPaymentGraph == null)
                                    {
                                        // The setting selects between two rules: when it is not
                                        // "1", contracts closing in the period or with a negative
                                        // DaysToPaymentSt are included; when it is "1", a contract
                                        // must close in the period and be overdue no more than the
                                        // configured number of days.
                                        if (RennoLio.Config.CalcPercentPrognozForOverdueBeforDays != "1")
                                        {
                                            // && binds tighter than ||, so this reads (closed
                                            // within the period) or (DaysToPaymentSt below zero).
                                            if (dog.ClosedDate >= BeginDate && dog.ClosedDate < EndDate.AddDays(1) || dog.DaysToPaymentSt < 0)
                                            {
                                                SummPercentPrognoz += dog.EndPaymentsSumm;
                                                if (!SummPercentPrognozTypes.ContainsKey(dog.ContractTypeName))
                                                {
                                                    SummPercentPrognozTypes.Add(dog.ContractTypeName, 0);
                                                }
                                                SummPercentPrognozTypes[dog.ContractTypeName] += dog.EndPaymentsSumm;

                                                SummPercentPrognoz += dog.NotPaymentBanSumm;
                                                SummPercentPrognozTypes[dog.ContractTypeName] += dog.NotPaymentBanSumm;
                                            }
                                        }
                                        else
                                        {
                                            // A missing or unparsable setting falls back to 1 day,
                                            // and values below 1 are raised to 1.
                                            int days = DRADELIN.Base.Utils.CommonTools.GetInt(RennoLio.Config.CalcPercentPrognozForOverdueBeforDaysCount, 1);

                                            if (days <= 0)
                                            {
                                                days = 1;
                                            }

                                            // Example: with days 3, a contract closing in the
                                            // period with 2 overdue days is included; one with 5
                                            // overdue days is left out of the period forecast.
                                            if (dog.ClosedDate >= BeginDate && dog.ClosedDate < EndDate.AddDays(1) && dog.OverdueDaysCount <= days)
                                            {
                                                SummPercentPrognoz += dog.EndPaymentsSumm;
                                                if (!SummPercentPrognozTypes.ContainsKey(dog.ContractTypeName))
                                                {
                                                    SummPercentPrognozTypes.Add(dog.ContractTypeName, 0);
                                                }
                                                SummPercentPrognozTypes[dog.ContractTypeName] += dog.EndPaymentsSumm;

                                                SummPercentPrognoz += dog.NotPaymentBanSumm;
                                                SummPercentPrognozTypes[dog.ContractTypeName] += dog.NotPaymentBanSumm;
                                            }
                                        }

                                        // The total forecast ignores the date and overdue rules
                                        // and adds every contract that reached this branch.
                                        SummPercentPrognozTotal += dog.EndPaymentsSumm;
                                        if (!SummPercentPrognozTotalTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            SummPercentPrognozTotalTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        SummPercentPrognozTotalTypes[dog.ContractTypeName] += dog.EndPaymentsSumm;

                                        SummPercentPrognozTotal += dog.NotPaymentBanSumm;
                                        SummPercentPrognozTotalTypes[dog.ContractTypeName] += dog.NotPaymentBanSumm;
                                    }
                                    else
                                    {
                                        // Required payments are taken as of today's date rather
                                        // than EndDate, so the forecast depends on the day the
                                        // report runs.
                                        System.Collections.Generic.List<DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphItem> paymentItems = dog.CurrentPaymentGraph.GetRequiredPaymentsByDate(DateTime.Now.Date);
                                        var kassaPayment = new DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo();
                                        kassaPayment.PaymentItems = paymentItems;

                                        // Same two rules as the branch without a graph, but using
                                        // PaymentDate and OverdueDaysCount > 0, and adding the
                                        // graph's percent sum.
                                        if (RennoLio.Config.CalcPercentPrognozForOverdueBeforDays != "1")
                                        {

                                            if (dog.PaymentDate >= BeginDate && dog.PaymentDate < EndDate.AddDays(1) || dog.OverdueDaysCount > 0)
                                            {
                                                SummPercentPrognoz += Convert.ToInt64(kassaPayment.TotalPercentSum);
                                                if (!SummPercentPrognozTypes.ContainsKey(dog.ContractTypeName))
                                                {
                                                    SummPercentPrognozTypes.Add(dog.ContractTypeName, 0);
                                                }
                                                SummPercentPrognozTypes[dog.ContractTypeName] += Convert.ToInt64(kassaPayment.TotalPercentSum);
                                            }
                                        }
                                        else
                                        {
                                            // Here the fallback is 0 days and negative values are
                                            // raised to 0, so with the setting at "1" only
                                            // contracts not overdue are included by default.
                                            int days = DRADELIN.Base.Utils.CommonTools.GetInt(RennoLio.Config.CalcPercentPrognozForOverdueBeforDaysCount, 0);

                                            if (days < 0)
                                            {
                                                days = 0;
                                            }

                                            if (dog.PaymentDate >= BeginDate && dog.PaymentDate < EndDate.AddDays(1) && dog.OverdueDaysCount <= days)
                                            {
                                                SummPercentPrognoz += Convert.ToInt64(kassaPayment.TotalPercentSum);
                                                if (!SummPercentPrognozTypes.ContainsKey(dog.ContractTypeName))
                                                {
                                                    SummPercentPrognozTypes.Add(dog.ContractTypeName, 0);
                                                }
                                                SummPercentPrognozTypes[dog.ContractTypeName] += Convert.ToInt64(kassaPayment.TotalPercentSum);
                                            }
                                        }

                                        //Итого по каждому договору
                                        SummPercentPrognozTotal += Convert.ToInt64(kassaPayment.TotalPercentSum);
                                        if (!SummPercentPrognozTotalTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            SummPercentPrognozTotalTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        SummPercentPrognozTotalTypes[dog.ContractTypeName] += Convert.ToInt64(kassaPayment.TotalPercentSum);
                                    }
                                }
                            }
                            #endregion

                            //Кол-во открытых договоров
                            if (dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.PlainLeasing)
                            {
                                // Openings count only contracts with no parent contract created
                                // within the period; IsSecondDogovor splits them into second and
                                // new contracts.
                                if (dog.ParentContractId <= 0 && dog.CreationDate >= BeginDate && dog.CreationDate < EndDate.AddDays(1))
                                {
                                    if (dog.IsSecondDogovor)
                                    {
                                        TotalZaymOpenedSecondDogovorCount++;

                                        if (!TotalZaymOpenedSecondDogovorCountTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            TotalZaymOpenedSecondDogovorCountTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        TotalZaymOpenedSecondDogovorCountTypes[dog.ContractTypeName]++;
                                    }
                                    else
                                    {
                                        TotalZaymOpenedNewDogovorCount++;

                                        if (!TotalZaymOpenedNewDogovorCountTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            TotalZaymOpenedNewDogovorCountTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        TotalZaymOpenedNewDogovorCountTypes[dog.ContractTypeName]++;
                                    }
                                }
                            }

                            //Кол-во закрытых договоров
                            if (dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.PlainLeasing)
                            {
                                // A loan counts as closed in the period when its state is Extended
                                // and FactClosedDate falls in the period; it is also added to its
                                // type's contract list.
                                if (dog.State == DRADELIN.Base.Dogovors.DogovorState.Extended && dog.FactClosedDate >= BeginDate && dog.FactClosedDate < EndDate.AddDays(1))
                                {
                                    TotalZaymClosedCount++;

                                    AppendContractToTypesArray(conractsByTypes, dog.ContractTypeName, dog);

                                    if (!TotalZaymClosedCountTypes.ContainsKey(dog.ContractTypeName))
                                    {
                                        TotalZaymClosedCountTypes.Add(dog.ContractTypeName, 0);
                                    }
                                    TotalZaymClosedCountTypes[dog.ContractTypeName]++;

                                    // Contracts without a parent count as closed with prolongation
                                    // when their prolongation list holds at least one entry not
                                    // marked IsBan; contracts with a parent always count.
                                    if (dog.ParentContractId <= 0)
                                    {
                                        if (dog.ProlongationsInfo.PList.Count > 0)
                                        {
                                            // The last entry is checked first; if it is a ban
                                            // entry the loop below searches for any non-ban entry
                                            // and counts the contract once at most.
                                            if (!(dog.ProlongationsInfo.PList[dog.ProlongationsInfo.PList.Count - 1].IsBan))
                                            {
                                                TotalZaymClosedWithProlongationCount++;

                                                if (!TotalZaymClosedWithProlongationCountTypes.ContainsKey(dog.ContractTypeName))
                                                {
                                                    TotalZaymClosedWithProlongationCountTypes.Add(dog.ContractTypeName, 0);
                                                }
                                                TotalZaymClosedWithProlongationCountTypes[dog.ContractTypeName]++;
                                            }
                                            else
                                            {
                                                foreach (var prolongation in dog.ProlongationsInfo.PList)
                                                {
                                                    if (!prolongation.IsBan)
                                                    {
                                                        TotalZaymClosedWithProlongationCount++;

                                                        if (!TotalZaymClosedWithProlongationCountTypes.ContainsKey(dog.ContractTypeName))
                                                        {
                                                            TotalZaymClosedWithProlongationCountTypes.Add(dog.ContractTypeName, 0);
                                                        }
                                                        TotalZaymClosedWithProlongationCountTypes[dog.ContractTypeName]++;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        TotalZaymClosedWithProlongationCount++;

                                        if (!TotalZaymClosedWithProlongationCountTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            TotalZaymClosedWithProlongationCountTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        TotalZaymClosedWithProlongationCountTypes[dog.ContractTypeName]++;
                                    }
                                }
                            }

                            if (dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.PlainLeasing)
                            {
                                // A loan created by EndDate is counted as open at EndDate when it
                                // has no close date or closes after EndDate's day, and it is then
                                // added to the open-contract cache and its type's list.
                                if (dog.FactCreationDate <= EndDate)
                                {
                                    // MinSystemDate in FactClosedDate marks a contract with no
                                    // close date.
                                    if (dog.FactClosedDate == OBBELOR.Libs.DateTime2.MinSystemDate)
                                    {
                                        AppendContractToTypesArray(conractsByTypes, dog.ContractTypeName, dog);
                                        ZaimDogorsCount++;

                                        if (!_zaymsWithoutBanCache.ContainsKey(dog.ID))
                                        {
                                            _zaymsWithoutBanCache.Add(dog.ID, dog);
                                        }

                                        if (!ZaimDogovorsCountTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            ZaimDogovorsCountTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        ZaimDogovorsCountTypes[dog.ContractTypeName]++;
                                    }
                                    else if (dog.FactClosedDate >= EndDate.AddDays(1))
                                    {
                                        // Closing on 1 April with EndDate 31 March counts as still
                                        // open at EndDate, since the test is against 1 April
                                        // 00:00.
                                        AppendContractToTypesArray(conractsByTypes, dog.ContractTypeName, dog);
                                        ZaimDogorsCount++;

                                        if (!_zaymsWithoutBanCache.ContainsKey(dog.ID))
                                        {
                                            _zaymsWithoutBanCache.Add(dog.ID, dog);
                                        }

                                        if (!ZaimDogovorsCountTypes.ContainsKey(dog.ContractTypeName))
                                        {
                                            ZaimDogovorsCountTypes.Add(dog.ContractTypeName, 0);
                                        }
                                        ZaimDogovorsCountTypes[dog.ContractTypeName]++;
                                    }
                                }

                                // A manager opening is recorded only for contracts with
                                // ParentContractId equal to 0 created between BeginDate and
                                // EndDate.
                                if (dog.FactCreationDate >= BeginDate && dog.FactCreationDate <= EndDate && dog.ParentContractId == 0)
                                {
                                    ManagerData.AppendManagersData(Managers, dog.GetContractUser("OpenManagerId", true), ManagerData.ActionType.Open);
                                }

                                // Closings in the period are credited to the closing manager:
                                // state Extended counts as a close, state ExtendedClosed as a
                                // prolongation; other states record nothing.
                                if (dog.FactClosedDate > OBBELOR.Libs.DateTime2.MinSystemDate && dog.FactClosedDate >= BeginDate && dog.FactClosedDate < EndDate.AddDays(1))
                                {
                                    if (dog.State == DRADELIN.Base.Dogovors.DogovorState.Extended)
                                    {
                                        ManagerData.AppendManagersData(Managers, dog.GetContractUser("closedDogovorManager", true), ManagerData.ActionType.Close);
                                    }
                                    else if (dog.State == DRADELIN.Base.Dogovors.DogovorState.ExtendedClosed)
                                    {
                                        ManagerData.AppendManagersData(Managers, dog.GetContractUser("closedDogovorManager", true), ManagerData.ActionType.Prolong);
                                    }
                                }
                            }

                            // Contracts in realisation count as in the salon at EndDate when sold
                            // after EndDate and closed by EndDate, or when closed and created by
                            // EndDate.
                            if (dog.State == DRADELIN.Base.Dogovors.DogovorState.Realisation && dog.CarSaleInfo.SaledDate > EndDate && dog.FactClosedDate.Date <= EndDate || (dog.State == DRADELIN.Base.Dogovors.DogovorState.Realisation && dog.FactClosedDate <= EndDate && dog.CreationDate.Date <= EndDate))
                            {
                                if (dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.PlainLeasing || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Purchase)
                                {
                                    TotalSalon += Convert.ToInt64(dog.InSalonSumSt);
                                    AppendSalonContracts(salonContracts, dog);

                                    // Expected gain from a planned sale price: 500000 planned
                                    // minus 420000 in the salon adds 80000; contracts without a
                                    // positive planned price add nothing.
                                    if (dog.CarSaleInfo.PreSaleSumm > 0)
                                    {
                                        SalonPrognoz += (long)dog.CarSaleInfo.PreSaleSumm - Convert.ToInt64(dog.InSalonSumSt);
                                    }
                                }
                            }
                            // A sale is counted when its sale date falls in the period and the
                            // contract is in realisation or sold, crediting the sale manager and
                            // adding the sale sum and income.
                            if ((dog.CarSaleInfo.SaledDate >= BeginDate) && (dog.CarSaleInfo.SaledDate) < EndDate.AddDays(1))
                            {
                                if (dog.State == DRADELIN.Base.Dogovors.DogovorState.Realisation || dog.State == DRADELIN.Base.Dogovors.DogovorState.Sold)
                                {
                                    ManagerData.AppendManagersData(Managers, dog.CarSaleInfo.SaledManager, ManagerData.ActionType.Sale);

                                    SaledSumm += (long)dog.CarSaleInfo.SaleSumm;
                                    RealizationProfit += dog.SaleIncomeSt;

                                    AppendSalonContracts(salonContracts, dog);

                                    if (dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Loan || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.PlainLeasing || dog.Family == DRADELIN.Base.Dogovors.DogovorFamily.Purchase)
                                    {
                                        SaledInSumm += Convert.ToInt64(dog.InSalonSumSt);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                }

                TimeLog += "_allDogs foreach, count: " + _allDogs.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // Applies the excluded-flag balances collected in the loop to the overall base
                // total.
                TotalSumm = TotalSumm - removedSumm;

                #endregion

                #endregion

                #region Сумма по категориям

                // Each category sum fetches its own payments for the period and appends them to
                // allPayments while accumulating totals and per-type values.
                long percentFactSum = 0;
                CalculateSumForCategory(allPayments, DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorPercentPay, SummPercentFactTypes, ref percentFactSum);
                SummPercentFact = percentFactSum;

                // Bill, penalty and commission bill categories accumulate into the same sum and
                // the same per-type dictionary, so BanSumm is their combined total.
                long sumBan = 0;
                CalculateSumForCategory(allPayments, DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBill, BanSummTypes, ref sumBan);
                CalculateSumForCategory(allPayments, DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorPeny, BanSummTypes, ref sumBan);
                CalculateSumForCategory(allPayments, DRADELIN.Base.PaymentCategories.PaysStandartCategories.KomissiaBill, BanSummTypes, ref sumBan);
                BanSumm = sumBan;


                long discountSumm = 0;
                CalculateSumForCategory(allPayments, DRADELIN.Base.PaymentCategories.PaysStandartCategories.ClientDiscount, DiscountSummTypes, ref discountSumm);
                DiscountSumm = discountSumm;
                // The discount sum is negated, so a category total of -500 is stored as 500; the
                // per-type values are negated the same way below.
                DiscountSumm = -1 * DiscountSumm;

                // ToList copies the entries first, so writing to the dictionary inside the loop
                // does not break its enumeration.
                foreach (var item in DiscountSummTypes.ToList())
                {
                    DiscountSummTypes[item.Key] = -1 * item.Value;
                }

                long addServicesSumm = 0;
                CalculateSumForCategory(allPayments, DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices, AddServicesSummTypes, ref addServicesSumm);
                AddServicesSumm = addServicesSumm;

                TimeLog += "CalculateSumForCategory: " + allPayments.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;
                #endregion

                #region Получим все расходные операции

                DRADELIN.Base.Payments.PaymentItemsFactory paymentFactory = new DRADELIN.Base.Payments.PaymentItemsFactory();

                // Expense payments of the period; a filial id of zero or less passes null, which
                // leaves the filial filter off.
                var expenseFilter = paymentFactory.GetPaysFilter(DRADELIN.Base.Money.MoneyDirection.Undefined, BeginDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, default(DRADELIN.Base.Common.BaseObjects.BaseObjectTypes), -1, null, null, FilialId <= 0 ? null : new List<long>() { FilialId }, null, null, null, "", null, -1, -1, null, null, null, new List<DRADELIN.Base.Money.ProfitTypes?>() { DRADELIN.Base.Money.ProfitTypes.Expense }, null, -1, "");
                List<DRADELIN.Base.Payments.PayTask> paysExp = paymentFactory.GetByFilter(expenseFilter).ToList();

                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    paysExp = paysExp.Where(x => x.FilialId != 78).ToList();
                }

                // When this setting is "1", car-payment expenses are removed, except those dated
                // before SalonInSummPlusPaysDate when that date is set.
                if (RennoLio.Config.SalonInSummPlusPays == "1")
                {
                    var allExpensePays = paysExp;
                    paysExp = paysExp.Where(x => x.CategoryId != DRADELIN.Base.PaymentCategories.Config.PaysCategoryCarPay).ToList();

                    if (RennoLio.Config.SalonInSummPlusPaysDate > OBBELOR.Libs.DateTime2.MinSystemDate)
                    {
                        paysExp.AddRange(allExpensePays.Where(x => x.AccountingDate < RennoLio.Config.SalonInSummPlusPaysDate && x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryCarPay));
                    }
                }

                // Car purchases and client debt cancellations never count as expenses.
                paysExp = paysExp.Where(x => x.CategoryId != DRADELIN.Base.PaymentCategories.PaysStandartCategories.BuyCar && x.CategoryId != DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDebtCancellation).ToList();

                expensePayments = paysExp;

                // The expense sum is negated into a positive amount, so TotalBalance subtracts it.
                TotalExpense = Convert.ToInt64(paysExp.PaymentsSum()) * -1;

                TimeLog += "_totalExpence, count: " + paysExp.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                #endregion

                #region Получим все приходные операции

                var profitFilter = paymentFactory.GetPaysFilter(DRADELIN.Base.Money.MoneyDirection.Undefined, BeginDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, default(DRADELIN.Base.Common.BaseObjects.BaseObjectTypes), -1, null, null, FilialId <= 0 ? null : new List<long>() { FilialId }, null, null, null, "", null, -1, -1, null, null, null, new List<DRADELIN.Base.Money.ProfitTypes?>() { DRADELIN.Base.Money.ProfitTypes.Profit }, null, -1, "");
                List<DRADELIN.Base.Payments.PayTask> paysIn = paymentFactory.GetByFilter(profitFilter).ToList();
                // Sale income is removed here because realization profit is added separately
                // through RealizationProfit.
                paysIn = paysIn.Where(x => x.CategoryId != DRADELIN.Base.PaymentCategories.PaysStandartCategories.Saled).ToList();

                profitPayments = paysIn;

                TotalProfitWithotRealization = Convert.ToInt64(paysIn.PaymentsSum());

                TimeLog += "ProfitPayments, count: " + paysIn.Count + " - " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                #endregion

                #region Остатки
                // Reset before summing, so the result holds only the balances at EndDate.
                TotalOstatok = 0;
                // Sources are visited in descending SortIndex order; the order does not change the
                // sum.
                foreach (DRADELIN.Base.Sources.SourceObject source in DRADELIN.Base.Sources.SourcesManager.SourcesBuffer.Values.Where(x => !x.IsBlocked && !x.HideInFilters).OrderByDescending(x => x.SortIndex))
                {
                    var bal = new DRADELIN.Base.Sources.SourceBalance(source, new List<long>() { FilialId }, new List<long>() { CompanyId },
                        EndDate);
                    // LoadData must run before TotalBalance is read.
                    bal.LoadData(null);
                    TotalOstatok += bal.TotalBalance;
                }

                TimeLog += "TotalOstatok: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // Imprest balances at EndDate are negated, so -1200 becomes 1200.
                TotalImprest = -1 * new DRADELIN.Base.Clients.ClientItemsFactory().GetSymmaryImprestBalancesByDate(EndDate, FilialId, CompanyId);

                TimeLog += "TotalImprest: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                // The reserve end day comes from the constructor argument; if that day is today,
                // the previous day is used instead.
                ReservedEndDate = ReservedInitEndDate;

                if (ReservedEndDate == DateTime.Now.Date)
                {
                    ReservedEndDate = ReservedEndDate.AddDays(-1);
                }

                var contractsHistoryFactory = new DRADELIN.Common.Contracts.ContractsHistory.HistoryItemsFactory();
                // The same day is passed as both the start and the end of the history filter, so
                // the sum covers one day's snapshot.
                var filter = contractsHistoryFactory.GetFilter("", ReservedEndDate, ReservedEndDate, FilialId <= 0 ? null : new List<long>() { FilialId }, null, null);

                var historyList = contractsHistoryFactory.GetByFilter(filter);

                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    historyList = historyList.Where(x => x.FilialId != 78).ToList();
                }

                // Sum of BaseSumReserved over the history entries of ReservedEndDate.
                ReservedSumToEndDate = Convert.ToDouble(historyList.Sum(x => x.BaseSumReserved));

                // The opening reserve is read for the day before the period starts: BeginDate 1
                // March reads 28 or 29 February.
                ReservedBeginDate = BeginDate.AddDays(-1);

                filter = contractsHistoryFactory.GetFilter("", ReservedBeginDate, ReservedBeginDate, FilialId <= 0 ? null : new List<long>() { FilialId }, null, null);

                historyList = contractsHistoryFactory.GetByFilter(filter);

                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    historyList = historyList.Where(x => x.FilialId != 78).ToList();
                }

                ReservedSumToBeginDate = Convert.ToDouble(historyList.Sum(x => x.BaseSumReserved));

                TimeLog += "ReservedSumToBeginDate: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;
                dt1 = DateTime.Now;

                #endregion

                StringBuilder sb = new StringBuilder();
                StringBuilder sbSvsByTotalDetalization = new StringBuilder();
                // Denominator for the overall SvsByPeriod: the sum of original contract sums over
                // the issued-loan cache, with the same filial exclusion as the loop below.
                double salonSumByPeriod = 0d;
                if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                {
                    salonSumByPeriod = Convert.ToDouble(_zaymsCache.Values.Where(x => x.FilialId != 78).Sum(x => x.OriginalContractSumSt));
                }
                else
                {
                    salonSumByPeriod = Convert.ToDouble(_zaymsCache.Values.Sum(x => x.OriginalContractSumSt));
                }

                // Weighted percent of loans issued in the period: each contract adds sum times
                // percent divided by the total. Contracts of 100 at 10% and 300 at 20% with total
                // 400 give 2.5 + 15 = 17.5.
                foreach (RennoLio.Dogovor.DogovorInfo dog in _zaymsCache.Values)
                {
                    if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                    {
                        if (dog.FilialId == 78)
                        {
                            continue;
                        }
                    }
                    double svsByPeriod = 0;
                    double salonSum = 0;

                    double _totalSummInPeriod = 0;
                    // The per-type denominator is looked up by ContractTypeName; a type name that
                    // is not a TotalSummInPeriodTypes key leaves the denominator at 0 and skips
                    // the per-type figure.
                    if (TotalSummInPeriodTypes.ContainsKey(dog.ContractTypeName))
                    {
                        _totalSummInPeriod = TotalSummInPeriodTypes[dog.ContractTypeName];
                    }

                    if (_totalSummInPeriod > 0)
                    {
                        svsByPeriod = Convert.ToDouble(dog.OriginalContractSumSt) * dog.Tarif.PeriodPercent / _totalSummInPeriod;

                        if (SvsByPeriodDetalizationWithTypes.ContainsKey(dog.ContractTypeName) == false)
                        {
                            SvsByPeriodDetalizationWithTypes.Add(dog.ContractTypeName, new StringBuilder());
                        }

                        // Each line records number;sum;percent;denominator;weighted value; so a
                        // reader can check the weighting.
                        SvsByPeriodDetalizationWithTypes[dog.ContractTypeName].AppendLine(dog.StringNumber + ";" + Convert.ToDouble(dog.OriginalContractSumSt) + ";" + dog.Tarif.PeriodPercent + ";" + _totalSummInPeriod + ";" + svsByPeriod + ";");

                        if (!SvsByPeriodTypes.ContainsKey(dog.ContractTypeName))
                        {
                            SvsByPeriodTypes.Add(dog.ContractTypeName, 0);
                        }
                        SvsByPeriodTypes[dog.ContractTypeName] += svsByPeriod;
                    }

                    // Because the denominator is the sum of the same contracts' sums, the weights
                    // add up to 1 and SvsByPeriod is a true weighted average.
                    if (salonSumByPeriod > 0)
                    {
                        salonSum = Convert.ToDouble(dog.OriginalContractSumSt);
                        svsByPeriod = (salonSum * dog.Tarif.PeriodPercent) / salonSumByPeriod;
                        SvsByPeriod += svsByPeriod;
                        sb.AppendLine(dog.StringNumber + ";" + salonSum + ";" + dog.Tarif.PeriodPercent + ";" + salonSumByPeriod + ";" + svsByPeriod + ";");
                    }
                }

                SvsByPeriodDetalization = sb.ToString();
                SvsByPeriod = Math.Round(SvsByPeriod, 2);

                // Keys are copied first so rounding can write back to the dictionary while
                // iterating.
                foreach (var key in new List<string>(SvsByPeriodTypes.Keys))
                {
                    SvsByPeriodTypes[key] = Math.Round(SvsByPeriodTypes[key], 2);
                }
            
                // Weighted percent of contracts open at EndDate, using TotalSumm per type and
                // overall as denominators; those totals cover base payments rather than these
                // contracts' sums, so the weights need not add up to 1.
                foreach (RennoLio.Dogovor.DogovorInfo dog in _zaymsWithoutBanCache.Values)
                {
                    if (DRADELIN.Base.Config.RegKey == "31913a04-23cf-487e-b9da-f974d8d498c1")
                    {
                        if (dog.FilialId == 78)
                        {
                            continue;
                        }
                    }
                    double svsByTotal = 0;

                    double _totalSumm = 0;
                    if (TotalSummTypes.ContainsKey(dog.ContractTypeName))
                    {
                        _totalSumm = TotalSummTypes[dog.ContractTypeName];
                    }

                    // Types with no positive base total are skipped, which avoids dividing by
                    // zero.
                    if (_totalSumm > 0)
                    {
                        svsByTotal = Convert.ToDouble(dog.OriginalContractSumSt) * dog.Tarif.PeriodPercent / _totalSumm;

                        if (SvsByTotalDetalizationWithTypes.ContainsKey(dog.ContractTypeName) == false)
                        {
                            SvsByTotalDetalizationWithTypes.Add(dog.ContractTypeName, new StringBuilder());
                        }

                        SvsByTotalDetalizationWithTypes[dog.ContractTypeName].AppendLine(dog.StringNumber + ";" + Convert.ToDouble(dog.OriginalContractSumSt) + ";" + dog.Tarif.PeriodPercent + ";" + _totalSumm + ";" + svsByTotal + ";");

                        if (!SvsByTotalTypes.ContainsKey(dog.ContractTypeName))
                        {
                            SvsByTotalTypes.Add(dog.ContractTypeName, 0);
                        }
                        SvsByTotalTypes[dog.ContractTypeName] += svsByTotal;
                    }


                    // Uses the overall TotalSumm, already reduced by excluded balances; when it is
                    // 0 or negative the overall figure stays 0.
                    if (TotalSumm > 0)
                    {
                        svsByTotal = Convert.ToDouble(dog.OriginalContractSumSt) * dog.Tarif.PeriodPercent / TotalSumm;
                        SvsByTotal += svsByTotal;
                        sbSvsByTotalDetalization.AppendLine(dog.StringNumber + ";" + Convert.ToDouble(dog.OriginalContractSumSt) + ";" + dog.Tarif.PeriodPercent + ";" + TotalSumm + ";" + svsByTotal + ";");
                    }
                }

                SvsByTotalDetalization = sbSvsByTotalDetalization.ToString();
                // Rounded to 2 decimals after all contracts are summed.
                SvsByTotal = Math.Round(SvsByTotal, 2);

                foreach (var key in new List<string>(SvsByTotalTypes.Keys))
                {
                    SvsByTotalTypes[key] = Math.Round(SvsByTotalTypes[key], 2);
                }

                TimeLog += "SVS: " + (DateTime.Now - dt1).TotalSeconds + System.Environment.NewLine;

                // Only ids of the gathered payments and contracts are kept on the object.
                ExpencePaymentsIds = expensePayments.Select(x => x.Id).ToList();
                ProfitPaymentsIds = profitPayments.Select(x => x.Id).ToList();
                MovingPaymentsIds = movingPayments.Select(x => x.Id).ToList();

                SalonContractsIds = salonContracts.Select(x => x.ItemID).ToList();
                ConractsByTypesIds = new Dictionary<string, List<long>>();

                // Converts each type's contract list into item ids; the lists already hold no
                // duplicates.
                foreach (var group in conractsByTypes)
                {
                    ConractsByTypesIds.Add(group.Key, group.Value.Select(x => x.ItemID).ToList());
                }

                TimeLog += "TOTAL: " + (DateTime.Now - dt2).TotalSeconds + System.Environment.NewLine;
            }

            /// <summary>
            /// Adds the payments' signed sum to currentSum and accumulates per-type sums keyed by
            /// FirstSlaveObjectDescriptor2. Values are added, not assigned, so calling it several
            /// times with the same dictionary combines categories.
            /// </summary>
            protected void CalculateSumForList(List<DRADELIN.Base.Payments.PayTask> allPayments, List<DRADELIN.Base.Payments.PayTask> pays, bool appendToTotalList, Dictionary<string, long> groupped, ref long currentSum)
            {
                if (appendToTotalList)
                {
                    allPayments.AddRange(pays);
                }
                currentSum += Convert.ToInt64(pays.PaymentsSum());

                // Example: payments of 100 and 50 for type A and 30 for type B add 150 to A and 30
                // to B.
                foreach (var group in pays.GroupBy(x => x.FirstSlaveObjectDescriptor2))
                {
                    if (!groupped.ContainsKey(group.Key))
                    {
                        groupped.Add(group.Key, 0);
                    }
                    groupped[group.Key] += Convert.ToInt64(group.PaymentsSum());
                }
            }

            /// <summary>
            /// Fetches enabled payments of one category within the period and filial and passes
            /// them to CalculateSumForList with appending turned on.
            /// </summary>
            protected void CalculateSumForCategory(List<DRADELIN.Base.Payments.PayTask> allPayments, long categoryId, Dictionary<string, long> groupped, ref long currentSum)
            {
                DRADELIN.Base.Payments.PaymentItemsFactory paymentFactory = new DRADELIN.Base.Payments.PaymentItemsFactory();
                List<DRADELIN.Base.Payments.PayTask> pays = paymentFactory.GetPaysAll(DRADELIN.Base.Money.MoneyDirection.Undefined, -1, BeginDate, EndDate, OBBELOR.Libs.Services.Tasks.TaskStates.Enable, null, -1, -1, categoryId, FilialId);
                // A null result leaves the sums, the dictionary and allPayments unchanged.
                if (pays != null)
                {
                    CalculateSumForList(allPayments, pays, true, groupped, ref currentSum);
                }
            }
        }

        /// <summary>
        /// Counts of open, close, prolongation and sale actions for one user, built up in
        /// PeriodData.Managers.
        /// </summary>
        public class ManagerData
        {
            public long Id;
            /// <summary>
            /// Name taken from the user when the entry is first created; it is not refreshed later.
            /// </summary>
            public string FIO = "";

            public long OpenedCount;
            public long ClosedCount;
            public long ProlongationsCount;
            public long SaledCount;

            public enum ActionType
            {
                Open,
                Close,
                Prolong,
                Sale,
            }

            public ManagerData(long userId, string userFio)
            {
                Id = userId;
                FIO = userFio;
            }

            /// <summary>
            /// Ignores a null user; otherwise creates the entry on the user's first action and
            /// increments the counter that matches the action.
            /// </summary>
            public static void AppendManagersData(Dictionary<long, Reports.ManagerData> managers, Tortalor.Aquilon2.Core.User manager, ManagerData.ActionType action)
            {
                if (manager != null)
                {
                    if (!managers.ContainsKey(manager.ID))
                    {
                        managers.Add(manager.ID, new Reports.ManagerData(manager.ID, manager.FIO));
                    }

                    // Each action increments exactly one counter.
                    switch (action)
                    {
                        case ActionType.Open:
                            managers[manager.ID].OpenedCount++;
                            break;
                        case ActionType.Close:
                            managers[manager.ID].ClosedCount++;
                            break;
                        case ActionType.Prolong:
                            managers[manager.ID].ProlongationsCount++;
                            break;
                        case ActionType.Sale:
                            managers[manager.ID].SaledCount++;
                            break;
                    }
                }
            }
        }
    }
}
