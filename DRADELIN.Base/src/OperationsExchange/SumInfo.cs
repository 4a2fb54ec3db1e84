/*
 * Holds one source's figures in an operations exchange: the opening sum, a difference value, the
 * operations total with its incoming and outgoing parts, and the source's code, name and order.
 * Balance and Source are computed on each read and left out of JSON, while the stored properties
 * are serialized.
 */
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Common;
using Newtonsoft.Json;
using DRADELIN.Base.Modules;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;

namespace DRADELIN.Base.OperationsExchange
{
    /// <summary>
    /// Per-source totals of an operations exchange, with the opening sum and the movements since it
    /// kept apart.
    /// </summary>
    public class SumInfo
    {
        public decimal OpenedSum { get; set; }
        public decimal DifferenceOpenedSum { get; set; }
        public decimal OperationsSum { get; set; }
        public decimal OperationsSumIn { get; set; }
        public decimal OperationsSumOut { get; set; }
        public long SourceCode { get; set; }
        [JsonIgnore]
        public Sources.SourceObject Source 
        { 
            get
            {
                // Each read scans the shared sources buffer for a matching Code. It returns null
                // when no source has that code, and if codes repeat the first match wins.
                return Sources.SourcesManager.SourcesBuffer.Values.FirstOrDefault(x => x.Code == SourceCode);
            } 
        }
        public string SourceName { get; set; }
        public long SourceOrder { get; set; }
        [JsonIgnore]
        public decimal Balance
        {
            get
            {
                // Opening sum plus net movement. For example, an OpenedSum of 1000 and an
                // OperationsSum of -250 give 750. OperationsSumIn and OperationsSumOut are not
                // used here.
                return OpenedSum + OperationsSum;
            }
        }

        /// <summary>
        /// DifferenceOpenedSum is not copied, so the clone always holds 0 there.
        /// </summary>
        public SumInfo Clone()
        {
            return new SumInfo
            {
                OpenedSum = this.OpenedSum,
                OperationsSum = this.OperationsSum,
                OperationsSumIn = this.OperationsSumIn,
                OperationsSumOut = this.OperationsSumOut,
                SourceCode = this.SourceCode,
                SourceName = this.SourceName,
                SourceOrder = this.SourceOrder
            };
        }
    }
}
