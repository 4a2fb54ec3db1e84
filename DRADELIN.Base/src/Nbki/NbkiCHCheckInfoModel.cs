using DRADELIN.Base.Classes;
using Newtonsoft.Json;
using System;
using DRADELIN.Services.Nbki.DataModel.SimpleModel;

namespace DRADELIN.Base.Nbki
{
    /// <summary>
    /// Input for ValidateCheck; the defaults make a fresh instance fail the check until consent
    /// dates, name, passport and so on are filled in.
    /// </summary>
    public class NbkiCHCheckInfoModel
    {
        /// <summary>
        /// Адрес проживания
        /// </summary>
        public Base.Classes.Address LivingAddress { get; set; }
        
        /// <summary>
        /// Данные о разрешении на обработку персональных данных
        /// </summary>
        public Consent Consent { get; set; } = new Consent();
        
        /// <summary>
        /// ФИО клиента
        /// </summary>
        public Fio Name { get; set; } = new Fio();
        
        /// <summary>
        /// Дата рождения клиента
        /// </summary>
        public DateTime? BirthDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        
        /// <summary>
        /// Данные о паспорте клиента
        /// </summary>
        public PassportFull Passport { get; set; } = new PassportFull();
        
        /// <summary>
        /// Признак, определяющий являтся представитель кредитора физическим лицом
        /// </summary>
        public bool IsIndividual { get; set; }
        
        /// <summary>
        /// ИНН ИП для представителей кредитора - физических лиц
        /// </summary>
        public string InnIp { get; set; }
        
        /// <summary>
        /// ОГРНИП для представителей кредитора - физических лиц
        /// </summary>
        public string OgrnIp { get; set; }
        
        /// <summary>
        /// СНИЛС физического лица представителя кредитора
        /// </summary>
        public string Snils { get; set; }

        /// <summary>
        /// Признак, определяющий являтся представитель кредитора юридическим лицом
        /// </summary>
        public bool IsCompany { get; set; }

        /// <summary>
        /// Данные о государственной регистрации юридического лица представителя кредитора
        /// </summary>
        public Business Company { get; set; } = new Business();
        
        /// <summary>
        /// Данные о постановке на учет в налоговом органе юридического лица представителя кредитора
        /// </summary>
        public BusinessTin CompanyTin { get; set; } = new BusinessTin();
        
        /// <summary>
        /// Данные о государственной регистрации в качестве юридического лица (ОГРН) 
        /// юридического лица представителя кредитора
        /// </summary>
        public BusinessOgrn CompanyOgrn { get; set; } = new BusinessOgrn();

        /// <summary>
        /// Код (ОКАТО) юридического лица представителей кредитора
        /// </summary>
        public string CompanyOkato { get; set; } = "";
        
        /// <summary>
        /// Код (ОКСМ) юридического лица представителей кредитора
        /// </summary>
        public string CompanyOksm { get; set; } = "";
        
        /// <summary>
        /// Выполняет базовую валидацию структуры моделей полей для отправки запроса в НБКИ
        /// </summary>
        /// <remarks>если имеется накопленная кредитная история, а срок действия согласия кредитора        /// на получение истории позволяет это делать, то допускаетсяя получать область "СведенияПроверкаПаспЗапросыЮЛ" и/или "СведенияПроверкаПаспЗапросыФЛ",        /// содержащая список дат и кредитных организаций, обращавшихся за информацией об истории клиента, даже в случае,        /// если срок действия согласия кредитора на получение истории истек или у кредитора истекло право на получение кредитной истории</remarks>
        [JsonIgnore]
        public bool CheckAvaliable => ValidateCheck(this);

        /// <summary>
        /// Returns false instead of throwing, so callers can gate the request on it; true only when
        /// every required field for the chosen branch is present.
        /// </summary>
        public static bool ValidateCheck(NbkiCHCheckInfoModel model)
        {
            // A null model counts as not ready rather than as an error.
            if (model == null)
                return false;
            
            // Consent must be active right now: a start date in the future or an expiry in the
            // past both reject. The bounds are inclusive, so a request at exactly
            // ConsentExpirationDate still passes.
            if (model.Consent == null ||
                (DateTime.Now < model.Consent.ConsentDate || DateTime.Now > model.Consent.ConsentExpirationDate))                                      /// проверка корректности информации о согласии
                return false;
            
            // IsCompany picks the company branch; IsIndividual is not read here, so a model with
            // IsCompany false goes through the person checks whatever IsIndividual says.
            if (model.IsCompany)
            {
                /// п.3.1.2.9.4 Сведения о государственной регистрации юридического лица
                if (model.Company == null || string.IsNullOrEmpty(model.Company.BusinessName) || string.IsNullOrEmpty(model.Company.MainActivity))
                    return false;
                /// п.3.1.2.21.1 Сведения о постановке юридического лица на налоговый учет
                if (model.CompanyTin == null || string.IsNullOrEmpty(model.CompanyTin.Number))
                    return false;
                /// п.3.1.2.22.1 Сведения о государственной регистрации юридического лица – основной регистрационный государственный номер
                if (model.CompanyOgrn == null || string.IsNullOrEmpty(model.CompanyOgrn.Number) || OBBELOR.Libs.DateTime2.MinSystemDate == model.CompanyOgrn.IssueDate)
                    return false;
                /// п.3.1.2.1.6 Город, являющийся административным центром
                if (model.LivingAddress == null || string.IsNullOrEmpty(model.LivingAddress.City))
                    return false;
                /// п.3.1.2.25.3 Код территории
                if (string.IsNullOrEmpty(model.CompanyOkato))               
                    return false;
                /// п.3.1.2.26.13 Населенный пункт
                if (string.IsNullOrEmpty(model.CompanyOksm))
                    return false;
            }
            else
            {
                /// п.4.1.2.14 Дата рождения, п.3.1.2.3 СекцияФИО 
                if (model.Name == null || string.IsNullOrEmpty(model.Name.LastName) || string.IsNullOrEmpty(model.Name.FirstName))
                    return false;
                // A null birth date fails, and so does one in the future. The default
                // MinSystemDate passes this line, since it is only compared against now.
                if (!model.BirthDate.HasValue || DateTime.Now < model.BirthDate.Value)
                    return false;
                /// п.3.1.2.7.1 КОД вида документа:
                if (model.Passport == null ||
                    string.IsNullOrEmpty(model.Passport.Series) ||
                    string.IsNullOrEmpty(model.Passport.Number) ||
                    OBBELOR.Libs.DateTime2.MinSystemDate >= model.Passport.IssuedDate ||
                    DateTime.Now < model.Passport.IssuedDate ||
                    string.IsNullOrEmpty(model.Passport.Birthplace) ||
                    string.IsNullOrEmpty(model.Passport.IssuedPlace) ||
                    model.Passport.RegisterAddress == null ||
                    !model.Passport.RegisterAddress.IsValid
                    )
                    return false;
            }
            // Reached only when every check of the chosen branch has passed.
            return true;
        }


    }
}
