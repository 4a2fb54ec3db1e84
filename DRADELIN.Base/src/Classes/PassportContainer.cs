/*
 * Holds the three kinds of identity document side by side, and DocumentType picks which one
 * counts. RealPassport reads the picked slot; setting it stores the value in the slot of its kind
 * and switches DocumentType. CompareTo, ShortValue, IsEmpty, IsValid and IsFullyCompleted all look
 * only at that picked passport. The three slots are written to JSON with the type, while
 * RealPassport is not. After Clear every slot is null, so the container reads as empty whatever
 * DocumentType holds.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs;
using LANBEREX.Fields;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes
{
    public class PassportContainer : JsonObject
    {
        /// <summary>
        /// The two slots it does not pick keep their data but are ignored until DocumentType is
        /// changed back.
        /// </summary>
        public PassportType DocumentType { get; set; }

        /// <summary>
        /// Private yet serialized because of JsonProperty, so every kind's data survives a JSON
        /// round trip, not just the current one.
        /// </summary>
        [JsonProperty]
        private PassportFull PassportRf { get; set; } = new PassportFull();

        [JsonProperty]
        private PassportForegin PassportForegin { get; set; } = new PassportForegin();

        [JsonProperty]
        private PassportResidence PassportResidence { get; set; } = new PassportResidence();

        [JsonIgnore]
        public IPassport RealPassport
        {
            get
            {
                // A DocumentType outside the three members gives null, which makes IsEmpty true
                // and IsValid false.
                switch (DocumentType)
                {
                    case PassportType.Rf:
                        return PassportRf;
                    case PassportType.Foregin:
                        return PassportForegin;
                    case PassportType.Residence:
                        return PassportResidence;
                    default:
                        return null;
                }
            }
            set
            {
                // A value of none of the three types, null included, changes neither DocumentType
                // nor any slot; a value of one kind leaves the other slots as they were.
                if (value is PassportFull)
                {
                    PassportRf = value as PassportFull;
                    DocumentType = PassportType.Rf;
                }
                else if (value is PassportForegin)
                {
                    PassportForegin = value as PassportForegin;
                    DocumentType = PassportType.Foregin;
                }
                else if (value is PassportResidence)
                {
                    PassportResidence = value as PassportResidence;
                    DocumentType = PassportType.Residence;
                }
            }
        }

        /// <summary>
        /// Equality needs the other object to be a PassportContainer of the same DocumentType; an
        /// Rf container compared with a Foregin one is false even if both also carry the same Rf
        /// data.
        /// </summary>
        public override bool CompareTo(JsonObject other)
        {
            switch(DocumentType)
            {
                case PassportType.Rf:
                    var passportRfContainer = other as PassportContainer;
                    // Not equal if this container's current passport was nulled by Clear.
                    return passportRfContainer != null && passportRfContainer.DocumentType == PassportType.Rf && PassportRf != null && PassportRf.CompareTo((other as PassportContainer).PassportRf);
                case PassportType.Foregin:
                    var passportForeginContainer = other as PassportContainer;
                    return passportForeginContainer != null && passportForeginContainer.DocumentType == PassportType.Foregin && PassportForegin != null && PassportForegin.CompareTo((other as PassportContainer).PassportForegin);
                case PassportType.Residence:
                    var passportResidenceContainer = other as PassportContainer;
                    return passportResidenceContainer != null && passportResidenceContainer.DocumentType == PassportType.Residence && PassportResidence != null && PassportResidence.CompareTo((other as PassportContainer).PassportResidence);
                default:
                    return false;
            }
        }

        public override void Clear()
        {
            PassportRf = null;
            PassportForegin = null;
            PassportResidence = null;
        }

        /// <summary>
        /// Removal only clears the container in memory and always reports success; the transaction
        /// is not used.
        /// </summary>
        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override ObjectWarningState WarningState
        {
            get
            {
                return ObjectWarningState.Normal;
            }
        }

        public override string ClassDescription
        {
            get
            {
                return "Паспортные данные";
            }
        }

        public override string ShortValue
        {
            get
            {
                // Falls back to the empty placeholder text when nothing is picked or the picked
                // passport is not a JsonObject.
                return ((RealPassport as JsonObject) == null) ? Config.EmptyDefaultString : (RealPassport as JsonObject).ShortValue;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return (RealPassport == null);
            }
        }

        public override bool IsValid
        {
            get
            {
                // An empty container is never valid, so the caller can tell "no document" from
                // "filled document".
                if (!IsEmpty)
                {
                    return (RealPassport as JsonObject) == null ? false : (RealPassport as JsonObject).IsValid;
                }
                else
                {
                    return false;
                }
            }
        }

        public override bool IsFullyCompleted
        {
            get
            {
                // Gives the same result as IsValid: the picked passport's own IsValid, or false
                // when none is picked.
                return (RealPassport as JsonObject) == null ? false : (RealPassport as JsonObject).IsValid;
            }
        }

        public override void SetFieldsValues(FieldGroup group)
        { }

        public override FieldGroup GetFieldsValues()
        {
            return null;
        }
    }

    public class PassportContainerFull : PassportContainer { }

    public static class PassportHelper
    {
        /// <summary>
        /// The Rf text is built on each call from the default citizenship, so it follows that
        /// setting rather than a fixed string.
        /// </summary>
        public static string ToBaseViewRepresentation(this PassportType type)
        {
            switch (type)
            {
                case PassportType.Rf:
                    return "Паспорт гражданина " + Passport.GetDefaultCitizenShip();
                case PassportType.Residence:
                    return "Вид на жительство";
                case PassportType.Foregin:
                    return "Паспорт гражданина иностранного государства";
                default:
                    return "Неизвестно";
            }
        }
    }
}
