/*
 * Keeps a per-instance in-memory list of computed decimal values, each keyed by a lowercased name
 * and an exact begin/end date pair. The base class's Calculate always returns zero and GetNames
 * returns an empty list, so derived classes supply the real variables. Callers look a value up
 * with GetFromCache and store new results with AddToCache.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DRADELIN.Base.Analytics
{
    public class GlobalVarCacheValue 
    {
        public string Name { get; set; } = "";


        public DateTime BeginDate { get; set; } = DateTime2.MinSystemDate;


        public DateTime EndDate { get; set; } = DateTime2.MinSystemDate;


        public decimal Value { get; set; }
    }

    public class GlobalVarsBase: IGlobalVars
    {
        private List<GlobalVarCacheValue> _cache = new List<GlobalVarCacheValue>();

        public GlobalVarCacheValue GetFromCache(string name, DateTime beginDate, DateTime endDate) 
        {
            // The argument is lowercased here and AddToCache lowercases stored names, so names
            // match regardless of case. Both dates must be exactly equal, time part included. A
            // null name throws.
            return _cache.FirstOrDefault(x => x.Name == name.ToLower() && x.BeginDate == beginDate && x.EndDate == endDate);
        }

        public GlobalVarCacheValue AddToCache(string name, DateTime beginDate, DateTime endDate, decimal val) 
        {
            var gv = new GlobalVarCacheValue();
            gv.Name = name.ToLower();
            gv.BeginDate = beginDate;
            gv.EndDate = endDate;
            gv.Value = val;

            // Appends without checking for an existing key, so if the same key is added twice,
            // lookups return the earliest entry.
            _cache.Add(gv);

            return gv;
        }

        public virtual decimal Calculate(string variableName, DateTime beginDate, DateTime endDate, IDbTransaction transaction)
        {
            return 0;
        }

        public virtual List<string> GetNames()
        {
            return new List<string>();
        }
    }
}
