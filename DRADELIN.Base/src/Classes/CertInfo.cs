/*
 * Holds the result of one certificate check as a JsonObject. The public lower-case fields carry
 * the data: they are copied from a Parser.Shared.CertInfo and serialized. The capitalised
 * properties marked JsonIgnore only re-expose those fields under display names, so nothing is
 * written twice. The object counts as empty until it has a non-empty id, and it offers no editable
 * fields and no removal.
 */
using OBBELOR.Libs;
using DRADELIN.Base.Common.Utils.String;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using DRADELIN.Base.DaData;
using DRADELIN.Base.Utils;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Base.Classes
{
    public class CertInfo : JsonObject
    {
        /// <summary>
        /// Guid.Empty means no check is recorded, and IsEmpty, IsValid and ShortValue all hinge on
        /// it.
        /// </summary>
        public Guid id = Guid.Empty;
        public string number = "";
        public string url = "";
        /// <summary>
        /// DateTime2.MinSystemDate serves as the unset marker for the check time.
        /// </summary>
        public DateTime creationTime = DateTime2.MinSystemDate;
        public string value1 = "";
        public string value2 = "";
        public string certpage = "";
        public string reportpage = "";
        public CheckTypes checkType = CheckTypes.Undefined;
        public DataResultState summaryState = DataResultState.Undefined;

        public CertInfo()
            : base()
        { }
        public CertInfo(Parser.Shared.CertInfo cert)
            : base()
        {
            SetProperties(cert);
        }
        /// <summary>
        /// Ties the copied certificate to an internal check number, which is assigned after the
        /// fields are copied.
        /// </summary>
        public CertInfo(Parser.Shared.CertInfo cert, long internalCheckId)
        {
            SetProperties(cert);

            InternalCheckId = internalCheckId;
        }

        /// <summary>
        /// Copies each data field straight from the parser object. cert must not be null, since its
        /// members are read directly.
        /// </summary>
        private void SetProperties(Parser.Shared.CertInfo cert)
        {
            id = cert.id;
            number = cert.number;
            url = cert.url;
            creationTime = cert.creationTime;
            value1 = cert.value1;
            value2 = cert.value2;
            certpage = cert.certpage;
            reportpage = cert.reportpage;
            checkType = cert.checkType;
            summaryState = cert.summaryState;
        }

        public long InternalCheckId { get; set; }

        /// <summary>
        /// Completeness looks only at the certificate number, independently of IsEmpty, which looks
        /// at id.
        /// </summary>
        public override bool IsFullyCompleted { get { return !string.IsNullOrEmpty(number); } }
        public override ObjectWarningState WarningState { get { return ObjectWarningState.Normal; } }

        [JsonIgnore]
        public DataResultState SummaryState { get { return summaryState; } }
        [JsonIgnore]
        public CheckTypes CheckType { get { return checkType; } }
        [JsonIgnore]
        public DateTime CreationDate { get { return creationTime; } }
        [JsonIgnore]
        public string CertNumber { get { return number; } }
        [JsonIgnore]
        public string CheckId { get { return id.ToString(); } }
        /// <summary>
        /// value1 and value2 have no names of their own in this class, and these two properties are
        /// the only place that gives them a meaning.
        /// </summary>
        [JsonIgnore]
        public string UserFio { get { return value1; } }
        [JsonIgnore]
        public string UserId { get { return value2; } }
        [JsonIgnore]
        public string Url { get { return url; } }

        /// <summary>
        /// After this, id is Guid.Empty, so IsEmpty turns true and ShortValue switches to the text
        /// saying no check was done.
        /// </summary>
        public override void Clear()
        {
            creationTime = DateTime2.MinSystemDate;
            number = "";
            id = Guid.Empty;
            value1 = "";
            value2 = "";
            url = "";
            summaryState = DataResultState.Undefined;
            checkType = CheckTypes.Undefined;
        }
        /// <summary>
        /// Removal is not supported. The call changes nothing and always returns false.
        /// </summary>
        public override bool Remove(SqlTransaction tran = null)
        {
            return false;
        }

        public override string ClassDescription
        {
            get
            {
                return "Сертификат TotalReport.ru";
            }
        }
        /// <summary>
        /// A non-empty check shows its creation time as day.month.year and 24-hour hours:minutes
        /// after the prefix. An empty one shows a fixed no-check text.
        /// </summary>
        public override string ShortValue
        {
            get
            {
                if (!IsEmpty)
                {
                    return "проверка от: " + CreationDate.ToString("dd.MM.yyyy HH:mm");
                }
                else
                {
                    return "проверка не проводилась";
                }
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return id == Guid.Empty;
            }
        }
        public override bool IsValid
        {
            get
            {
                return !IsEmpty;
            }
        }
        /// <summary>
        /// Nothing is read from the group, and GetFieldsValues returns an empty group, so this
        /// class exposes no editable fields.
        /// </summary>
        public override void SetFieldsValues(FieldGroup group)
        { }
        public override FieldGroup GetFieldsValues()
        {
            FieldGroup fieldGroup = new FieldGroup();

            return fieldGroup;
        }
    }
}
