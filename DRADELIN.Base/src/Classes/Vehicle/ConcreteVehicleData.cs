using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes.Vehicle
{
    /// <summary>
    ///  Данные об авто конкретного конкретного авто (объекта),
    ///  не свойственные его типу, но имеющие отношение к владельческим действиям
    ///  с объектом (авто)
    /// </summary>
    public class ConcreteVehicleData
    {
        // Тип учета пробега
        [JsonProperty("DistanceType")]
        public DistanceTypes DistanceType { get; set; } 
        [JsonIgnore]
        public string DistanceTypeString
        {
            get
            {
                // Any enum value without a case shows "неизвестно".
                switch (DistanceType)
                {
                    case DistanceTypes.Kilometers:
                        return "км.";
                    case DistanceTypes.MIles:
                        return "миль";
                    case DistanceTypes.MotoHour:
                        return "моточасов";
                    default:
                        return "неизвестно";
                }
            }
        }

        // Пробег (на момент дейстия - прибытия в регион, заключения сделки 
        [JsonProperty("Mileage")]
        public double Mileage { get; set; }    //mileage

        // Количество комплектов ключей
        [JsonProperty("KeysCountString")]
        public long KeysCount { get; set; }
        [JsonIgnore]
        public string KeysCountString //keysCnt
        {
            get
            {
                // The codes are not counts past 2: 3 means a full set and 4 means no keys; any
                // other value shows "-".
                switch (KeysCount)
                {
                    case 1:
                        return "1 ключ";
                    case 2:
                        return "2 ключа";
                    case 3:
                        return "полный комплект";
                    case 4:
                        return "нет ключей";
                    default:
                        return "-";
                }
            }
        }

        // Количество топлива
        [JsonProperty("FuelCount")]
        public string FuelCount { get; set; } = "";     //fuel

        // Документы со слов собственника (если этих документов нет у нашей
        // компании на руках)
        [JsonProperty("DocumentsListString")]
        private string DocumentsListString { get; set; } = "";     //listFrmSel
        [JsonIgnore]
        public List<string> DocumentsList
        {
            get
            {
                List<string> ret = new List<string>();
                if (!String.IsNullOrEmpty(DocumentsListString))
                {
                    // Empty entries are dropped, so "a,,b" gives two items; an item that itself
                    // contains a comma is split into two on reading back.
                    string[] arr = DocumentsListString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    ret.AddRange(arr);
                }
                return ret;
            }
            set
            {
                // A null or empty list is stored as "" so the getter returns an empty list, never
                // null.
                if (value == null || value?.Count == 0)
                    this.DocumentsListString = "";
                else
                    this.DocumentsListString = String.Join(",", value);
            }
        }

        // Особенные признаки т/с – Описание неисправностей
        [JsonProperty("DisableDescription")]
        public string DisableDescription { get; set; } = "";        // disableDescr

        // Ущерб, описание повреждений
        [JsonProperty("DamagesList")]
        public string DamagesList { get; set; } = "";                 // damages

        // Авто снято с учета в прежнем регионе для регистрации в нашем регионе
        [JsonProperty("IsRemovedFromAccounting")]
        public bool IsRemovedFromAccounting { get; set; }

        //ЭКО класс ( для правильного расчета стоимости экологических сборов при постановке на учет)
        [JsonProperty("EkoClass")]
        public string EkoClass { get; set; } = "";

        [JsonIgnore]
        public string EkoClassString
        {
            get
            {
                if (!string.IsNullOrEmpty(this.EkoClass))
                    return this.EkoClass;
                else
                    return Config.EmptyDefaultString;
            }
        }

        //Тип ТС (для назначения экраны и отображения в интерфейсе)
        [JsonProperty("AutoType")]
        public Auto.CarTypes.CarType AutoType { get; set; }


        //Компания изготовитель ТС
        [JsonProperty("CreatorCompany")]
        public string CreatorCompany { get; set; } = "";

        [JsonIgnore]
        public string CreatorCompanyString
        {
            get
            {
                if (!string.IsNullOrEmpty(this.CreatorCompany))
                    return this.CreatorCompany;
                else
                    return Config.EmptyDefaultString;
            }
        }

        /// Категория ТС (для автобусов и грузовиков)
        [JsonProperty("AutoCategory")]
        public string AutoCategory { get; set; } = "";
        
        [JsonIgnore]
        public string AutoCategoryString {
            get
            {
                if (!string.IsNullOrEmpty(this.AutoCategory))
                    return "Категория " + this.AutoCategory.ToUpper();
                else
                    return Config.EmptyDefaultString;
            }
        }

        
        /// <summary>
        /// Другие характеристики (если они не подошли под категории выше
        /// </summary>
        [JsonProperty("OtherAutoInfo")]
        public string OtherAutoInfo { get; set; } = "";

        /// <summary>
        /// /// Износ ТС кузова ТС, дешевых и дорогостоящих портсистем (в %)
        /// </summary>
        [JsonProperty("AutoWearOut")]
        public string AutoWearOut { get; set; } = "";

        //--------------------------------------------------
        // Поля для прикладного ПО 
        // поля в эти поля можно произвольно попять любые строки
        // например тип коробки перемен и т.д.
        // эти поля внутреннее ПО OBBELOR не используется и
        // сами данные не учавствуют в расчетъ и логических проверках
        public string Attribute1 { get; set; } = "";

        public string Attribute2 { get; set; } = "";
        public string Attribute3 { get; set; } = "";
        public string Attribute4 { get; set; } = "";
    }; // class ConcreteVehicleData
} //namespace <base>
