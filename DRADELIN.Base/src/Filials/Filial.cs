/*
 * Wraps a directory Group as a filial. Its string properties read and write fields of that group,
 * and its extra settings are stored as JSON in the group's Description. Those settings are parsed
 * once and cached in _additionalSettings until the setter drops the cache. Changes stay in memory
 * until Update serializes the cached settings into Description and saves the group, optionally
 * inside the caller's transaction. The Enable* checks combine IsWorkingTime with the holiday
 * calendar, and the extension methods copy a filial into FilialDTO or FilialSimpleDTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Filials
{
    /// <summary>
    /// Расширения филиала
    /// </summary>
    public static class FilialExtensions
    {
        /// <summary>
        /// Конвертация филиала в DTO-объект
        /// </summary>
        /// <param name="filial"></param>
        /// <returns></returns>
        public static FilialDTO ToDTO(this Filial filial)
        {
            // ShortTitle is not copied and keeps its empty default. AdditionalSettings is the same
            // instance as the filial's cached settings, so edits made through the DTO change the
            // filial's settings object too.
            return new FilialDTO
            {
                ID = filial.ID,
                Title = filial.Title,
                City = filial.City,
                StructName = filial.StructName,
                FilialRegionName = filial.FilialRegionName,
                Address = filial.Address,
                StorageAddress = filial.StorageAddress,
                Phone = filial.Phone,
                AlterPhone = filial.AlterPhone,
                Site = filial.Site,
                FilialPrefix = filial.FilialPrefix,
                AdditionalSettings = filial.AdditionalSettings
            };
        }

        /// <summary>
        /// Конвертация филиала в упрощенный DTO-объект
        /// </summary>
        /// <param name="filial"></param>
        /// <returns></returns>
        public static FilialSimpleDTO ToSimpleDTO(this Filial filial)
        {
            // Reading AdditionalSettings here may trigger the JSON parse, and the
            // AviableCompaniesIds list is shared by reference with the filial's settings rather
            // than copied.
            return new FilialSimpleDTO
            {
                ID = filial.ID,
                Title = filial.Title,
                City = filial.City,
                StructName = filial.StructName,
                FilialRegionName = filial.FilialRegionName,
                FilialPrefix = filial.FilialPrefix,
                AviableAllCompanies = filial.AdditionalSettings.AviableAllCompanies,
                AviableCompaniesIds = filial.AdditionalSettings.AviableCompaniesIds,
                NotViewFilialInLists = filial.AdditionalSettings.NotViewFilialInLists
            };
        }
    }

    /// <summary>
    /// Класс DTO-объекта филиала
    /// </summary>
    public class FilialDTO
    {
        /// <summary>
        /// Наименование
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Префикс
        /// </summary>
        public string FilialPrefix { get; set; } = "";

        /// <summary>
        /// Сокращенное наименование
        /// </summary>
        public string ShortTitle { get; set; } = "";

        /// <summary>
        /// Город
        /// </summary>
        public string City { get; set; } = "";

        /// <summary>
        /// Запасной телефон
        /// </summary>
        public string AlterPhone { get; set; } = "";

        /// <summary>
        /// Телефон основной
        /// </summary>
        public string Phone { get; set; } = "";

        /// <summary>
        /// Адрес
        /// </summary>
        public string Address { get; set; } = "";

        /// <summary>
        /// Адрес склада
        /// </summary>
        public string StorageAddress { get; set; } = "";

        /// <summary>
        /// Краткое наименование юр лица по филиалу
        /// </summary>
        public string StructName { get; set; } = "";

        /// <summary>
        /// Наименование региона
        /// </summary>
        public string FilialRegionName { get; set; } = "";

        /// <summary>
        /// Веб сайт
        /// </summary>
        public string Site { get; set; } = "";

        /// <summary>
        /// Id Филиала
        /// </summary>
        public long ID { get; set; } = -1;

        /// <summary>
        /// Доп. настройки филиала
        /// </summary>
        public FilialSettings AdditionalSettings { get; set; } = new FilialSettings();
        
        /// <summary>
        /// Переопределеный оператор сравнения
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Starts true and ANDs every compared field, so a single mismatch gives false; a null
            // or non-FilialDTO argument gives false, and ShortTitle takes no part in the
            // comparison.
            bool result = true;
            if (obj is FilialDTO)
            {
                var cur = (FilialDTO)obj;
                result &= (this.ID == cur.ID);
                result &= (this.Title == cur.Title);
                result &= (this.City == cur.City);
                result &= (this.StructName == cur.StructName);
                result &= (this.FilialRegionName == cur.FilialRegionName);
                result &= (this.Address == cur.Address);
                result &= (this.StorageAddress == cur.StorageAddress);
                result &= (this.Phone == cur.Phone);
                result &= (this.AlterPhone == cur.AlterPhone);
                result &= (this.Site == cur.Site);
                result &= (this.FilialPrefix == cur.FilialPrefix);
                result &= (this.AdditionalSettings.Equals(cur.AdditionalSettings));
            }
            else result = false;
            return result;
        }
    }

    /// <summary>
    /// Класс филиала
    /// </summary>
    public class Filial
    {
        /// <summary>
        /// Строковое представление филиала
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Checked in order: a loaded group shows its own title. With no group, an ID of -2
            // given to the long constructor means the current filial. Otherwise
            // UseSelectFilialTitleForAllFilialRow chooses between the "all filials" text and the
            // "choose a filial" text.
            if (this.FilialGroup != null)
            {
                return this.FilialGroup.Title;
            }

            if (_filialIdAfterInit == -2)
            {
                return "текущий филиал";
            }

            if (!UseSelectFilialTitleForAllFilialRow)
            {
                return "все филиалы";
            }

            return "выберите филиал";
        }

        /// <summary>
        /// Переместить пользователя в данный филиал, если действительно есть необходимость переноса
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>True - прошла успешно, если не требуется, то тоже true</returns>
        public bool MoveUserToFilial(Item user, IDbTransaction transaction = null)
        {
            // Returns false when there is no filial group or it has no subgroups; otherwise it
            // returns the result of the user update.
            var retVal = false;
            if (this.FilialGroup != null)
            {
                Group sub = null;
                // Only the first subgroup in SubGroups.Values enumeration order is used, because
                // the loop breaks after one item.
                foreach (var g in this.FilialGroup.SubGroups.Values)
                {
                    sub = g;
                    break;
                }

                if (sub != null)
                {
                    // GroupId is changed on the passed user before saving, so it stays changed in
                    // memory even when Update returns false.
                    user.GroupId = sub.ID;
                    if (transaction != null)
                    {
                        retVal = user.Update(transaction);
                    }
                    else
                    {
                        retVal = user.Update();
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// идентификатор родительского филиала. Если = 0, то текущий филиал является головным
        /// </summary>
        public long ParentFilialId
        {
            // Reads integer property index 34 of the group. With no group, or with a property of
            // another type at that index, the access throws NullReferenceException.
            get { return (this.FilialGroup.Properties[34] as IntegerProperty).TypedValue; }
        }

        public long FilialRegion
        {
            // Same pattern as ParentFilialId, using property index 35.
            get { return (this.FilialGroup.Properties[35] as IntegerProperty).TypedValue; }
        }

        /// <summary>
        /// Проверка на рабочее время филиала (с переданным типом операции)
        /// </summary>
        /// <param name="operationType">Тип операции</param>
        /// <returns>Входит ли в доступное время филиала</returns>
        public bool IsWorkingTime(OperationTypes operationType)
        {
            var retVal = false;

            // Hour limits apply only when WorkingTimeType equals this exact string; any other
            // value allows every operation at any hour.
            if (this.AdditionalSettings.WorkingTimeType == "Рабочие часы")
            {
                switch (operationType)
                {
                    case OperationTypes.OpenContract:
                        // Each window is half-open in whole hours: From 9 and To 18 allow 9:00 to
                        // 17:59 and refuse from 18:00. If From is not below To, for example 20 and
                        // 8, every hour is refused.
                        if (!(DateTime.Now.Hour < this.AdditionalSettings.WT_Creation_From ||
                              DateTime.Now.Hour >= this.AdditionalSettings.WT_Creation_To))
                        {
                            retVal = true;
                        }

                        break;
                    case OperationTypes.ExtendContract:
                        if (!(DateTime.Now.Hour < this.AdditionalSettings.WT_Prolongation_From ||
                              DateTime.Now.Hour >= this.AdditionalSettings.WT_Prolongation_To))
                        {
                            retVal = true;
                        }

                        break;
                    case OperationTypes.CloseContract:
                        if (!(DateTime.Now.Hour < this.AdditionalSettings.WT_Closed_From ||
                              DateTime.Now.Hour >= this.AdditionalSettings.WT_Closed_To))
                        {
                            retVal = true;
                        }

                        break;
                    case OperationTypes.Payment:
                        if (!(DateTime.Now.Hour < this.AdditionalSettings.WT_Payment_From ||
                              DateTime.Now.Hour >= this.AdditionalSettings.WT_Payment_To))
                        {
                            retVal = true;
                        }

                        break;
                    // Operation types without their own window are always allowed.
                    default:
                        retVal = true;
                        break;
                }
            }
            else
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Проверка на возможность создавать операции создания в филиале (ограничение будни/выходные/время и календарь)
        /// </summary>
        /// <returns></returns>
        public bool EnableCreate()
        {
            // The holiday calendar is consulted only when the hour check passed, and on a holiday
            // the result becomes the negated Creation_Block_HD flag. EnableProlongation,
            // EnableClosed and EnablePayment follow the same steps with their own window and flag.
            var retVal = IsWorkingTime(OperationTypes.OpenContract);

            if (retVal)
            {
                if (Holydays.IsHoliday(DateTime.Now.Date))
                {
                    retVal = !this.AdditionalSettings.Creation_Block_HD;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Проверка на возможность создавать операции пролонгации в филиале (ограничение будни/выходные/время и календарь)
        /// </summary>
        /// <returns></returns>
        public bool EnableProlongation()
        {
            var retVal = IsWorkingTime(OperationTypes.ExtendContract);

            if (retVal)
            {
                if (Holydays.IsHoliday(DateTime.Now.Date))
                {
                    retVal = !this.AdditionalSettings.Prolongation_Block_HD;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Проверка на возможность создавать операции закрытия в филиале (ограничение будни/выходные/время и календарь)
        /// </summary>
        /// <returns></returns>
        public bool EnableClosed()
        {
            var retVal = IsWorkingTime(OperationTypes.CloseContract);

            if (retVal)
            {
                if (Holydays.IsHoliday(DateTime.Now.Date))
                {
                    retVal = !this.AdditionalSettings.Closed_Block_HD;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Проверка на возможность создавать операции оплаты в филиале (ограничение будни/выходные/время и календарь)
        /// </summary>
        /// <returns></returns>
        public bool EnablePayment()
        {
            var retVal = IsWorkingTime(OperationTypes.Payment);

            if (retVal)
            {
                // DateTime.Today gives the same date as the DateTime.Now.Date used by the other
                // checks.
                if (Holydays.IsHoliday(DateTime.Today))
                {
                    retVal = !this.AdditionalSettings.Payment_Block_HD;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Defaults to -1 and is set by the long constructor. ID returns it whenever no group is
        /// held, so a sentinel such as -2 stays visible to ToString.
        /// </summary>
        private long _filialIdAfterInit = -1;
        protected Group _filialGroup;
        protected FilialSettings _additionalSettings;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="filialGroup">Группа филиала</param>
        public Filial(Group filialGroup)
        {
            _filialGroup = filialGroup;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="filialId">Id филиала</param>
        public Filial(long filialId)
        {
            // The ID is kept even for non-positive values, but only a positive ID creates and
            // selects a group. For 0 or -2 every string property returns "", and the
            // AdditionalSettings getter falls back to defaults through its catch.
            _filialIdAfterInit = filialId;
            if (filialId > 0)
            {
                _filialGroup =
                    new Group(
                        Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage,
                        Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.UserCatalog,
                        filialId);
                // Select is called right away, so the group is read while the filial is being
                // constructed.
                _filialGroup.Select();
            }
        }

        /// <summary>
        /// Использовать название филиала при выводе строки "Все филиалы"
        /// </summary>
        public bool UseSelectFilialTitleForAllFilialRow { get; set; }


        /// <summary>
        /// Префикс филиала
        /// </summary>
        public string FilialPrefix
        {
            // Every string property follows this pattern: the getter returns "" when no group is
            // held, and the setter then does nothing. Set values change only the in-memory group
            // until Update saves it.
            get { return _filialGroup == null ? "" : _filialGroup.AliasProperties["filialPrefix"].StringValue; }
            set { if (_filialGroup != null) _filialGroup.AliasProperties["filialPrefix"].ObjectValue = value; }
        }

        /// <summary>
        /// Название для отчетных документов
        /// </summary>
        public string ShortTitle
        {
            get { return _filialGroup == null ? "" : _filialGroup.AliasProperties["filialShortTitle"].StringValue; }
            set { if (_filialGroup != null) _filialGroup.AliasProperties["filialShortTitle"].ObjectValue = value; }
        }

        /// <summary>
        /// Город
        /// </summary>
        public string City
        {
            get { return _filialGroup == null ? "" : _filialGroup.AliasProperties["filialCity"].StringValue; }
            set { if (_filialGroup != null) _filialGroup.AliasProperties["filialCity"].ObjectValue = value; }
        }

        /// <summary>
        /// Альтернативный телефон
        /// </summary>
        public string AlterPhone
        {
            // The alternative phone is kept in the group's MetaKeywords field.
            get { return _filialGroup == null ? "" : _filialGroup.MetaKeywords; }
            set { if (_filialGroup != null) _filialGroup.MetaKeywords = value; }
        }

        /// <summary>
        /// Телефон
        /// </summary>
        public string Phone
        {
            get { return _filialGroup == null ? "" : _filialGroup.AliasProperties["filialPhone"].StringValue; }
            set { if (_filialGroup != null) _filialGroup.AliasProperties["filialPhone"].ObjectValue = value; }
        }

        /// <summary>
        /// Адрес
        /// </summary>
        public string Address
        {
            get { return _filialGroup == null ? "" : _filialGroup.AliasProperties["filialAddress"].StringValue; }
            set { if (_filialGroup != null) _filialGroup.AliasProperties["filialAddress"].ObjectValue = value; }
        }

        /// <summary>
        /// Адрес склада.
        /// </summary>
        public string StorageAddress
        {
            // An empty MetaDescription falls back to Address: with MetaDescription "" and Address
            // "X", this returns "X", and setting "" brings the fallback back.
            get { return _filialGroup == null ? "" : string.IsNullOrEmpty(_filialGroup.MetaDescription) ? this.Address : _filialGroup.MetaDescription; }
            set { if (_filialGroup != null) _filialGroup.MetaDescription = value; }
        }

        /// <summary>
        /// Наименование филиала в площади
        /// </summary>
        public string FilialRegionName
        {
            // Kept in group property index 16.
            get { return _filialGroup == null ? "" : _filialGroup.Properties[16].StringValue; }
            set { if (_filialGroup != null) _filialGroup.Properties[16].ObjectValue = value; }
        }
        
        /// <summary>
        /// Краткое наименование юр лица по филиалу
        /// </summary>
        public string StructName
        {
            // A null or empty MetaTitle is returned as "".
            get { return _filialGroup == null ? "" : string.IsNullOrEmpty(_filialGroup.MetaTitle) ? "" : _filialGroup.MetaTitle; }
            set { if (_filialGroup != null) _filialGroup.MetaTitle = value; }
        }

        /// <summary>
        /// Сайт
        /// </summary>
        public string Site
        {
            get { return _filialGroup == null ? "" : _filialGroup.AliasProperties["filialSite"].StringValue; }
            set { if (_filialGroup != null) _filialGroup.AliasProperties["filialSite"].ObjectValue = value; }
        }

        /// <summary>
        /// Наименование филиала
        /// </summary>
        public string Title
        {
            get { return _filialGroup == null ? "" : _filialGroup.Title; }
            set { if (_filialGroup != null) _filialGroup.Title = value; }
        }

        /// <summary>
        /// ID Филиала
        /// </summary>
        public long ID
        {
            // Comes from the group when one is held; otherwise it comes from the value passed to
            // the long constructor, or is -1 when the Group constructor received null.
            get { return _filialGroup == null ? _filialIdAfterInit : _filialGroup.ID; }
        }

        /// <summary>
        /// Группа филиала
        /// </summary>
        public Group FilialGroup
        {
            get { return _filialGroup; }
        }

        /// <summary>
        /// Доп. настройки филиала
        /// </summary>
        public FilialSettings AdditionalSettings
        {
            set
            {
                // The cache is dropped and the JSON is written straight into Description, so the
                // next get parses a new instance instead of returning the one that was set. Unlike
                // the string properties, this setter dereferences _filialGroup without a null
                // check.
                _additionalSettings = null;
                if (value == null)
                {
                    _filialGroup.Description = "";
                }
                else
                {
                    _filialGroup.Description = JsonConvert.SerializeObject(value);
                }
            }
            get
            {
                // Parsed once and cached. An empty Description or the JSON text null gives
                // defaults, and any exception, parse errors included, is swallowed into defaults,
                // so the getter never returns null. Callers can mutate the cached object directly,
                // as Config.Init does with AviableCompaniesIds.
                if (_additionalSettings == null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(_filialGroup.Description))
                        {
                            _additionalSettings =
                                (FilialSettings) JsonConvert.DeserializeObject(_filialGroup.Description,
                                    typeof(FilialSettings));
                        }

                        if (_additionalSettings == null)
                        {
                            _additionalSettings = new FilialSettings();
                        }
                    }
                    catch
                    {
                        _additionalSettings = new FilialSettings();
                    }
                }

                return _additionalSettings;
            }
        }

        /// <summary>
        /// Обновить филиал в базе
        /// </summary>
        /// <returns></returns>
        public bool Update(IDbTransaction tran)
        {
            bool result = false;
            if (_filialGroup != null)
            {
                // The getter never returns null, so the cached settings, with any in-memory edits,
                // are always serialized before saving.
                if (this.AdditionalSettings != null)
                {
                    _filialGroup.Description = JsonConvert.SerializeObject(this.AdditionalSettings);
                }

                // A null transaction saves the group on its own, and with no group the method
                // returns false without touching the database.
                if (tran != null)
                {
                    result = _filialGroup.Update(tran);
                }
                else
                {
                    result = _filialGroup.Update();
                    
                }
                
                
            }

            return result;
        }

        protected List<User> _users;

        public List<User> Users
        {
            // Loaded on first access and cached for the life of this object, so users moved later
            // do not show up here; stays null when no group is held.
            get { if (_users == null && _filialGroup != null) _users = UserItemsFactory.Instance.GetUsersForFilial(_filialGroup.ID).ToList(); return _users; }
        }
    }
}
