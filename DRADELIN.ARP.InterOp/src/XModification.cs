/*
 * Full modification record parsed by the Api modification calls, adding technical fields and a
 * list of strings to the XItem base. The computed members derive display text and a numeric power
 * value from the string fields. Clone extends the base copy so the copied object also owns a
 * separate list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DRADELIN.ARP.InterOp
{
    public class XModification : XItem
    {
        public string V3 = "";
        public string FuelType = "";
        public string PowerLS = "";
        public string Privod = "";
        public string Transmission = "";
        public string Acceleration = "";
        public string EngineType = "";
        public string FuelConsumption = "";
        public string BodyType = "";
        public string Generation = "";
        public List<string> comlectations = new List<string>();

        /// <summary>
        /// This property has a getter only, so Json.NET does not set it when parsing; it is always
        /// recomputed from PowerLS.
        /// </summary>
        public int PowerLsValue
        {
            get
            {
                int result = 0;
                if (!string.IsNullOrEmpty(PowerLS))
                    int.TryParse(PowerLS.Replace("л.с.", ""), out result);
                return result;
            }
        }

        [JsonIgnore]
        public string EngineString
        {
            // Joins the non-empty values of EngineType, V3 and PowerLS with ", ", so "A", "" and
            // "B" give "A, B".
            get
            {
                string result = "";
                if (EngineType != "")
                    result = EngineType;
                if (V3 != "")
                {
                    if (!string.IsNullOrEmpty(result))
                        result += ", ";
                    result += V3;
                }
                if (PowerLS != "")
                {
                    if (!string.IsNullOrEmpty(result))
                        result += ", ";
                    result += PowerLS;
                }
                return result;
            }
        }

        public override string ToString()
        {
            return shortTitle;
        }

        /// <summary>
        /// The base call creates the copy through its runtime type and fills id, title and
        /// shortTitle; this override copies the rest.
        /// </summary>
        public override XItem Clone()
        {
            XItem item = base.Clone();
            if(item != null && item is XModification)
            {
                (item as XModification).V3 = V3;
                (item as XModification).FuelType = FuelType;
                (item as XModification).PowerLS = PowerLS;
                (item as XModification).Privod = Privod;
                (item as XModification).Transmission = Transmission;
                (item as XModification).Acceleration = Acceleration;
                (item as XModification).EngineType = EngineType;
                (item as XModification).FuelConsumption = FuelConsumption;
                (item as XModification).BodyType = BodyType;
                (item as XModification).Generation = Generation;
                (item as XModification).comlectations = new List<string>();
                foreach(string s in comlectations)
                    (item as XModification).comlectations.Add(s);

                return (item as XModification);
            }
            else
                return null;
        }

    } // class XModification

} // namespace DRADELIN.ARP.InterOp
