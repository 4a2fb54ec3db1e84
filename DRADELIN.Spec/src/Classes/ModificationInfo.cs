/*
 * Describes a vehicle selection: make, model, a concrete modification, a year, and free-form
 * filter values for when no modification is chosen. Each attribute property reads from
 * Modification when it is set and otherwise from ModificationFilterValue. The display properties
 * join the non-empty parts with ", " or " ". Computed properties are marked JsonIgnore, so JSON
 * carries only the stored fields; cloning and the static GetJSON/GetObject helpers rely on that
 * JSON form.
 */
using Newtonsoft.Json;
using DRADELIN.ARP.InterOp;
using DRADELIN.Base.Common.Utils.Cloning;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Spec.Classes
{
    /// <summary>
    /// Holds raw attribute strings used as the search filter when no concrete modification is
    /// picked; every field starts as "" rather than null.
    /// </summary>
    public class ModificationFilterValues
    {
        /// <summary>
        /// Мощность для поиска (как число)
        /// </summary>
        [JsonIgnore]
        public int PowerLsValue
        {
            get
            {
                // Parsing removes the "л.с." suffix first, so "150л.с." gives 150; int.TryParse
                // also accepts surrounding spaces, so "150 л.с." gives 150 too.
                int r = 0;

                // An empty string or text that doesn't parse leaves 0, because TryParse writes 0
                // to r on failure.
                if (!string.IsNullOrEmpty(PowerLS))
                    int.TryParse(PowerLS.Replace("л.с.", ""), out r);

                return r;
            }
        }

        public string Engine = "";
        public string Transmission = "";
        public string V3 = "";
        public string PowerLS = "";
        public string Privod = "";
        public string BodyType = "";
    }

    public class ModificationInfo : ICloneable<ModificationInfo>, System.ICloneable
    {
        public XMarka Marka;
        public XModel Model;
        public XModification Modification;        
        /// <summary>
        /// -1 marks "no year"; every check below tests Year &gt; 0, so 0 or negative years count as
        /// unset as well.
        /// </summary>
        public int Year = -1;
        public string DbVersion = "0";
        public ModificationFilterValues ModificationFilterValue = new ModificationFilterValues();
        public string Color = "";
        public string Complectation = "";

        [JsonIgnore]
        public string Privod
        {
            get
            {
                string r = "";
                // A non-null Modification wins outright, even if its own value is empty; filter
                // values are only a fallback and are never merged in. The same precedence is used
                // by every attribute property below.
                if (Modification != null)
                    r = Modification.Privod;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.Privod;
                return r;
            }
        }

        [JsonIgnore]
        public string Engine
        {
            get
            {
                string r = "";
                if (Modification != null)
                    r = Modification.EngineType;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.Engine;
                return r;
            }
        }

        [JsonIgnore]
        public string Transmission
        {
            get
            {
                string r = "";
                if (Modification != null)
                    r = Modification.Transmission;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.Transmission;
                return r;
            }
        }

        [JsonIgnore]
        public string V3
        {
            get
            {
                string r = "";
                if (Modification != null)
                    r = Modification.V3;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.V3;
                return r;
            }
        }
        [JsonIgnore]
        public string PowerLS
        {
            get
            {
                string r = "";
                if (Modification != null)
                    r = Modification.PowerLS;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.PowerLS;
                return r;
            }
        }

        [JsonIgnore]
        public int PowerLsValue
        {
            get
            {
                int r = 0;
                if (Modification != null)
                    r = Modification.PowerLsValue;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.PowerLsValue;
                return r;
            }
        }
        #region ICloneable
        /// <summary>
        /// Клонировать объект
        /// </summary>
        [JsonIgnore]
        public ModificationInfo Clone => (this as System.ICloneable).Clone() as ModificationInfo;
        /// <summary>
        /// Deep-copies by round-tripping through the serializer extensions, so only what gets
        /// serialized survives in the copy; JsonIgnore'd properties are recomputed from the copied
        /// fields.
        /// </summary>
        object System.ICloneable.Clone() => this.Serialize().Deserialize<ModificationInfo>();
        #endregion

        /// <summary>
        /// Имя дружественное. Например, для ТОЛ-308 В, Mercedes Benz_5061_года_202
        /// </summary>
        public string FrendlyName { get; set; }

        /// <summary>
        /// пуста ли инфо о модификации
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                // True only when there is no FrendlyName, no non-empty Marka, Model or
                // Modification, and no positive Year; Color, Complectation, DbVersion and filter
                // values are not considered.
                return !((!string.IsNullOrEmpty(FrendlyName)) || (Marka != null && !Marka.IsEmpty) ||
                     (Model != null && !Model.IsEmpty) || Year > 0 || (Modification != null && !Modification.IsEmpty));
            }
        }

        [JsonIgnore]
        public string Title
        {
            get
            {
                string s = MarkaModelString;
                // The year is appended only when the name came from make and model; for example
                // Marka "A", Model "B" and Year 5 give "A B, 5", while a set FrendlyName is
                // returned without the year.
                if (Year > 0 && string.IsNullOrEmpty(FrendlyName))
                {
                    if (!string.IsNullOrEmpty(s))
                        s += ", ";
                    s += Year;
                }

                return s;
            }
        }

        [JsonIgnore]
        public string MarkaModelString
        {
            get
            {
                // A non-empty FrendlyName replaces the make and model titles completely.
                if (string.IsNullOrEmpty(FrendlyName))
                {
                    string s = "";
                    if (Marka != null && Marka.title != "")
                        s += Marka.title;

                    if (Model != null && Model.title != "")
                    {
                        if (!string.IsNullOrEmpty(s))
                            s += " ";
                        s += Model.title;
                    }

                    return s;
                }
                else
                    return FrendlyName;
            }
        }

        [JsonIgnore]
        public string BodyType
        {
            get
            {
                string r = "";
                if (Modification != null)
                    r = Modification.BodyType;
                else if (ModificationFilterValue != null)
                    r = ModificationFilterValue.BodyType;
                return r;
            }
        }

        [JsonIgnore]
        public string BodyString
        {
            get
            {
                // Body type comes first, then color; e.g. body "sedan" with Color "red" gives
                // "sedan, red", and with no body type it gives just "red".
                string s = BodyType;

                if (Color != "")
                {
                    if (!string.IsNullOrEmpty(s))
                        s += ", ";
                    s += Color;
                }

                return s;
            }
        }

        [JsonIgnore]
        public string EngineString
        {
            get
            {
                string s = "";

                // Unlike the attribute properties, a Modification without an id is not enough
                // here; in that case the string is built from the filter values in the order
                // engine, volume, power, e.g. "diesel", "2.0", "150л.с." give "diesel, 2.0,
                // 150л.с.".
                if (Modification != null && !Modification.IsEmptyId)
                {
                    s = Modification.EngineString;
                }
                else
                {
                    if (ModificationFilterValue.Engine != "")
                        s = ModificationFilterValue.Engine;

                    if (ModificationFilterValue.V3 != "")
                    {
                        if (!string.IsNullOrEmpty(s))
                            s += ", ";
                        s += ModificationFilterValue.V3;
                    }

                    if (ModificationFilterValue.PowerLS != "")
                    {
                        if (!string.IsNullOrEmpty(s))
                            s += ", ";
                        s += ModificationFilterValue.PowerLS;
                    }
                }

                return s;
            }
        }
        public override string ToString() => Title;

        /// <summary>
        /// Получения JSON для объекта ModificationInfo
        /// </summary>
        /// <param name="modification">Объект для "упаковки" в JSON</param>
        /// <returns></returns>
        public static string GetJSON(ModificationInfo modification)
        {
            // A null argument gives an empty string rather than the JSON literal "null".
            string r = "";
            if (modification != null)
                r = JsonConvert.SerializeObject(modification);
            return r;
        }

        /// <summary>
        /// Получение объекта из строки JSON
        /// </summary>
        /// <param name="json">Строка JSON</param>
        /// <returns></returns>
        public static ModificationInfo GetObject(string json)
        {
            ModificationInfo r = null;
            // Empty input skips parsing and returns null.
            if (!string.IsNullOrEmpty(json))
            {
                // Malformed JSON is swallowed and reported as null, so callers cannot tell bad
                // input from empty input.
                try
                {
                    r = (ModificationInfo)JsonConvert.DeserializeObject(json, typeof(ModificationInfo));
                }
                catch
                {
                    r = null;
                }
            }
            return r;
        }

    }
}
