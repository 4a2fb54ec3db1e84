using System.Collections.Generic;
using System.Windows.Forms;

namespace DRADELIN.Base.Filials
{
    /// <summary>
    /// Содержит все дополнительные настроки филиала
    /// </summary>
    public class FilialSettings
    {
        /// <summary>
        /// Запрещать авторассылку смс
        /// </summary>
        public bool DisableAutoSms;
        /// <summary>
        /// Не показывать информацию о филиале в каталогах, где выбирается филиал (например, форма поиска филиала для перехода)
        /// </summary>
        public bool NotViewFilialInLists;
        /// <summary>
        /// Филиал относиться к общим филиалам. В документах заполняется поле название контрагента
        /// </summary>
        public bool IsPublic;
        /// <summary>
        /// Указывает в бланках касодового ордера номера зал.билетов
        /// </summary>
        public bool PrintNumbersInKassaDocs;

        #region "График работы ломбарда"
        /// <summary>
        /// Часы работы точки по создание договоров (c)
        /// </summary>
        public byte WT_Creation_From;
        /// <summary>
        /// Часы работы точки по создание договоров
        /// </summary>
        public byte WT_Creation_To;
        /// <summary>
        /// Часы работы точки по продления договоров (с)
        /// </summary>
        public byte WT_Prolongation_From;
        /// <summary>
        /// Часы работы точки по продления договоров
        /// </summary>
        public byte WT_Prolongation_To;
        /// <summary>
        /// Часы работы точки по закрытию договоров (с)
        /// </summary>
        public byte WT_Closed_From;
        /// <summary>
        /// Часы работы точки по закрытию договоров
        /// </summary>
        public byte WT_Closed_To;
        /// <summary>
        /// Часы работы точки по совершению платежей по договорам (с)
        /// </summary>
        public byte WT_Payment_From;
        /// <summary>
        /// Часы работы точки по совершению платежей по договорам (до)
        /// </summary>
        public byte WT_Payment_To = 24;

        /// <summary>
        /// Запретить создание договоров в нерабочее время (1) или пропускать нерабочее время (0)
        /// </summary>
        public bool Creation_Block_HD;
        /// <summary>
        /// Запретить пролонгацию договоров в нерабочее время (1) или пропускать нерабочее время (0)
        /// </summary>
        public bool Prolongation_Block_HD;
        /// <summary>
        /// Запретить закрытие договоров в нерабочее время (1) или пропускать нерабочее время (0)
        /// </summary>
        public bool Closed_Block_HD;
        /// <summary>
        /// Запретить совершение платежей по договорам в нерабочее время (1) или пропускать нерабочее время (0)
        /// </summary>
        public bool Payment_Block_HD;
        #endregion

        /// <summary>
        /// Компания филиала в салоне
        /// </summary>
        public long Salon_Company_Id;
        /// <summary>
        /// Компания филиала в салоне птс
        /// </summary>
        protected long _salon_Pts_Company_Id;
        /// <summary>
        /// Компания филиала в залоговой службе
        /// </summary>
        public long Bilet_Company_Id;
        /// <summary>
        /// Компания филиала в залоговой службе 2.0
        /// </summary>
        private long _bilet2_CompanyId;
        /// <summary>
        /// Компания филиала в мфо авто
        /// </summary>
        public long MFO_Company_Id;

        /// <summary>
        /// Компания филиала в мфо птс
        /// </summary>
        protected long _mfo_Pts_Company_Id;
        /// <summary>
        /// Компания филиала в realization
        /// </summary>
        public long Realization_Company_Id;


        /// <summary>
        /// These string fields start as "" rather than null, so Equals compares them by value
        /// without null handling.
        /// </summary>
        public string SmsSender = "";
        public string SmsNotificationNumber = "";
        public string NameForCustomers = "";
        public string Attr1 = "";
        public string Attr2 = "";
        public string Attr3 = "";
        public string Attr4 = "";
        public string Attr5 = "";
        public string Attr6 = "";
        public string Attr7 = "";
        public string Attr8 = "";
        public string Attr9 = "";
        public string Attr10 = "";
        public string Attr11 = "";
        public string Attr12 = "";
        public string Attr13 = "";
        public string Attr14 = "";
        public string Attr15 = "";
        public string Attr16 = "";
        public string Attr17 = "";
        public string Attr18 = "";
        public string Attr19 = "";
        public string Attr20 = "";
        public long DefaultSourceCode = -1;


        /// <summary>
        /// Возвращает строки string[] с тексом из атрибутов филиала
        /// </summary>
        public string[] Attrs
        {
            get
            {
                // A new array is built on every read, so writing to an element changes nothing in
                // the settings; Equals relies on the fixed order Attr1..Attr20 and length 20.
                return new string[] { Attr1, Attr2, Attr3, Attr4, Attr5, Attr6, Attr7, Attr8, Attr9, Attr10,
                                      Attr11, Attr12, Attr13, Attr14, Attr15, Attr16, Attr17, Attr18, Attr19, Attr20 };
            }
        }

        public string Latitude = "";
        public string Longitude = "";
        public string ConfirmPhone = "";

        /// <summary>
        /// график работы филиала (выходные, по рабочим)
        /// </summary>
        public string WorkingType = "Ежедневно";

        /// <summary>
        /// Время работы филиала по смене
        /// 
        /// 1 - Круглосуточно
        /// 2 - Укороченный день
        /// 3 - Выходной
        /// 4 - Вахта
        /// 5 - День - Ночь
        /// </summary>
        public string WorkingTimeType = "Круглосуточно";

        /// <summary>
        /// Адрес расположения суда, юрисдикции которого относится филиал
        /// </summary>
        public string CourtAddress = "";

        /// <summary>
        /// Связанные ip адреса пользователей филиала. 
        /// Через запятую. 
        /// если пусто - вход не ограничивается, 
        /// кроме того есть возможность указать *, что позволит использовать любой IP
        /// пример: таким образом можно запретить вход из архива для всех пользователей филиала, 
        /// указав связанный адрес 127.253.253.253
        /// Форматы хранения IP адресов:
        /// XXX.XXX.XXX.XXX - обычный IP адрес
        /// XXX.XXX.XXX - маска сети, т.е подставляется любое значение вместо 0
        /// XXX.XXX.XXX.XXX-YYY.YYY.YYY.YYY - диапазон, первый адрес XXX.XXX.XXX.XXX последний адрес YYY.YYY.YYY.YYY
        /// </summary>
        public string IpAddresses = "";

        /// <summary>
        /// Кассир филиала
        /// </summary>
        public string Kassir = "";

        /// <summary>
        /// Место печати документов филиала
        /// </summary>
        public string PaymentPlace = "";

        /// <summary>
        /// Конструктор
        /// </summary>
        public FilialSettings()
        {
        }

        /// <summary>
        /// Фаббрика по идентификатору компании для филиала групповой залоговой службы
        /// </summary>
        public long Salon_Pts_Company_Id
        {
            get
            {
                // An unset or non-positive salon PTS company falls back to Salon_Company_Id, so
                // reading back the setter's value is not guaranteed.
                if (_salon_Pts_Company_Id <= 0)
                    return this.Salon_Company_Id;
                return _salon_Pts_Company_Id;
            }
            set 
            { 
                _salon_Pts_Company_Id = value; 
            }
        }


        /// <summary>
        /// Идентификаторы доступных филиалов
        /// </summary>
        public List<long> AviableCompaniesIds { get; set; }

        /// <summary>
        /// Видит все компании
        /// </summary>
        public bool AviableAllCompanies { get; set; }

        public bool AutoCloseExchanges { get; set; }
        public int AutoCloseExchangesTime { get; set; }

        /// <summary>
        /// Компания филиала в залоговой службе 2.0
        /// </summary>
        public long Bilet2_Company_Id
        {
            get
            {
                // Zero or negative means unset and falls back to Bilet_Company_Id; if that is also
                // unset the result is that value, which may be 0.
                if (_bilet2_CompanyId <= 0)
                    return this.Bilet_Company_Id;
                return _bilet2_CompanyId;
            }
            set
            {
                _bilet2_CompanyId = value;
            }
        }

        /// <summary>
        /// Фаббрика по идентификатору компании для филиала групповой залоговой службы
        /// </summary>
        public long MFO_Pts_Company_Id
        {
            get
            {
                // Zero or negative means unset and falls back to MFO_Company_Id.
                if (_mfo_Pts_Company_Id <= 0)
                    return this.MFO_Company_Id;
                return _mfo_Pts_Company_Id;
            }
            set
            {
                _mfo_Pts_Company_Id = value;
            }
        }

        /// <summary>
        /// Возвращает любую компанию, которая есть. 
        /// Приоритет: bilet, bilet2, mfo, salon, realization
        /// </summary>
        /// <returns></returns>
        public long GetAnyCompanyId()
        {
            long companyId = 0;
            // The first positive id wins in the order bilet, bilet2, mfo, salon, realization;
            // returns 0 when none is set. Bilet2 is only reached when Bilet_Company_Id is not
            // positive, so it is then its own stored value.
            if (Bilet_Company_Id > 0)
            {
                companyId = Bilet_Company_Id;
            }
            else if (Bilet2_Company_Id > 0)
            {
                companyId = Bilet2_Company_Id;
            }
            else if (MFO_Company_Id > 0)
            {
                companyId = MFO_Company_Id;
            }
            else if (Salon_Company_Id > 0)
            {
                companyId = Salon_Company_Id;
            }
            else if (Realization_Company_Id > 0)
            {
                companyId = Realization_Company_Id;
            }
            return companyId;
        }

        /// <summary>
        /// Возвращает компанию, которая поддерживает указанный пакет документов
        /// </summary>
        /// <param name="packName"></param>
        /// <returns></returns>
        public Companies.Company GetCompanyForDocumentPack(string packName)
        {
            Companies.Company company = null;
            long compId = 0;
            // Unknown pack names leave compId at 0, which yields null below; the "_pts" variants
            // of bilet and bilet2 share the non-PTS company.
            switch (packName)
            {
                case "inst":
                case "dkpo":
                case "komissia":
                case "buyauto":
                    compId = this.Salon_Company_Id;
                    break;
                case "dkpo_pts":
                    compId = this.Salon_Pts_Company_Id;
                    break;
                case "zalog":
                    compId = this.MFO_Company_Id;
                    break;
                case "zalog_pts":
                    compId = this.MFO_Pts_Company_Id;
                    break;
                case "bilet":
                case "bilet_pts":
                    compId = this.Bilet_Company_Id;
                    break;
                case "bilet2":
                case "bilet2_pts":
                    compId = this.Bilet2_Company_Id;
                    break;
                case "realization":
                    compId = this.Realization_Company_Id;
                    break;
            }

            // Returns null when the pack is unmapped, the company id is not positive, or the
            // company is not in CompaniesBuffer.
            if ((compId > 0) && (Companies.Config.CompaniesBuffer.ContainsKey(compId))) 
            {
                company = Companies.Config.CompaniesBuffer[compId];
            }

            return company;

        }



        public override int GetHashCode()
        {
            // Hash code stays reference-based while Equals compares by value, so two equal
            // settings can hash differently in dictionaries and sets.
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares only the listed fields; NameForCustomers, DefaultSourceCode, coordinates,
            // ConfirmPhone, the IsPublic and NotViewFilialInLists flags, and the
            // company-visibility and auto-close properties are not part of equality.
            bool equals = true;
            if (obj is FilialSettings)
            {
                FilialSettings other = (FilialSettings)obj;

                equals &= CourtAddress == other.CourtAddress;
                equals &= IpAddresses == other.IpAddresses;
                equals &= PrintNumbersInKassaDocs == other.PrintNumbersInKassaDocs;
                equals &= WorkingType == other.WorkingType;
                equals &= WorkingTimeType == other.WorkingTimeType;


                #region "Градфики работы точек"

                equals &= WT_Creation_From == other.WT_Creation_From;
                equals &= WT_Creation_To == other.WT_Creation_To;

                equals &= WT_Prolongation_From == other.WT_Prolongation_From;
                equals &= WT_Prolongation_To == other.WT_Prolongation_To;

                equals &= WT_Closed_From == other.WT_Closed_From;
                equals &= WT_Closed_To == other.WT_Closed_To;

                equals &= WT_Payment_From == other.WT_Payment_From;
                equals &= WT_Payment_To == other.WT_Payment_To;

                equals &= Creation_Block_HD == other.Creation_Block_HD;
                equals &= Prolongation_Block_HD == other.Prolongation_Block_HD;
                equals &= Closed_Block_HD == other.Closed_Block_HD;
                equals &= Payment_Block_HD == other.Payment_Block_HD;
                #endregion

                // The PTS and bilet2 ids are compared through their properties, so a stored 0 and
                // a stored value equal to the fallback compare equal.
                equals &= Bilet_Company_Id == other.Bilet_Company_Id;
                equals &= Bilet2_Company_Id == other.Bilet2_Company_Id;
                equals &= Salon_Company_Id == other.Salon_Company_Id;
                equals &= Salon_Pts_Company_Id == other.Salon_Pts_Company_Id;
                equals &= MFO_Company_Id == other.MFO_Company_Id;
                equals &= MFO_Pts_Company_Id == other.MFO_Pts_Company_Id;
                equals &= Realization_Company_Id == other.Realization_Company_Id;
                equals &= SmsSender == other.SmsSender;
                equals &= SmsNotificationNumber == other.SmsNotificationNumber;
                equals &= DisableAutoSms == other.DisableAutoSms;
                
                // Each Attrs read allocates a new 20-element array, so this loop builds 40 arrays.
                for (int i = 0, cnt = (this.Attrs).Length; i < cnt; i++)
                {
                    equals &= Attrs[i] == other.Attrs[i];
                }
                
                equals &= Kassir == other.Kassir;
                equals &= PaymentPlace == other.PaymentPlace;
            }
            else
            {
                equals = false;
            }
            return equals;
        }

    }
}
