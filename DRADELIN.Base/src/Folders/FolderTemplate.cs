using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserRoles;

namespace DRADELIN.Base.Folders
{
    /// <summary>
    /// Описывает шаблон папки.
    /// </summary>
    public class FolderTemplate : CoreValues
    {
        /// <summary>
        /// Наименование папки
        /// </summary>
        public string Title
        {
            get => _item.Title;
            set => _item.Title = value;
        }

        /// <summary>
        /// Код папки
        /// </summary>

        public string FolderCode
        {
            // The folder code is kept in the item's MetaTitle field.
            get => _item.MetaTitle;
            set => _item.MetaTitle = value;
        }

        /// <summary>
        /// Возвращает данные папки для передачи
        /// </summary>
        public FolderTemplateDto ToDto()
        {
            return new FolderTemplateDto
            {
                ParentBaseObjectType = BaseObjectType,
                EnabledForRoles = EnabledForRoles,
                Title = Title,
                FolderCode = FolderCode,
                RequiredDogClosingDocs = RequiredDogClosingDocs
            };
        }
        
        #region Установки папки

        private bool _requiredDogClosingDocs;

        /// <summary>
        /// Является ли папка в раздел закрывающих документов для договоров
        /// </summary>
        public bool RequiredDogClosingDocs
        {
            get => _requiredDogClosingDocs;
            set => _requiredDogClosingDocs = value;
        }

        /// <summary>
        /// Тип объекта, к которому относится папка.
        /// </summary>
        public BaseObjectTypes BaseObjectType { get; set; } = BaseObjectTypes.Contract;

        /// <summary>
        /// Роли для которых будет доступна данная папка
        /// </summary>
        public List<string> EnabledForRoles { get; set; } = new List<string>();

        #endregion Установки папки

        #region Создание и инициализация значений

        /// <summary>
        /// Конструктор, инициализация с группой значений
        /// </summary>
        /// <param name="item">Группа</param>
        public FolderTemplate(Tortalor.Aquilon2.Core.Item item) : base(item)
        {
            InitSettings();
        }

        #endregion Создание и инициализация значений

        #region Методы обмена данными с базой

        /// <summary>
        /// Сохраняет объкт и его группу в базу данных
        /// </summary>
        /// <param name="transaction">Текущая транзакция</param>
        /// <param name="operationLog">Лог</param>
        /// <returns>Результат сохранения</returns>
        public override bool Update(IDbTransaction transaction = null, System.Text.StringBuilder operationLog = null)
        {
            bool ret = false;
            if (_item != null)
            {
                // Settings are packed into Description as "flag;roles;", for example
                // "1;admin,manager;" or "0;;" with no roles, and InitSettings parses this back.
                _item.Description = (RequiredDogClosingDocs ? "1" : "0") + ";";
                if (EnabledForRoles != null && EnabledForRoles.Count > 0)
                {
                    // Role names must not contain ',' or ';', since those separate the packed
                    // fields.
                    _item.Description += String.Join(",", EnabledForRoles) + ";";
                }
                else
                {
                    _item.Description += ";";
                }
                // The object type is kept in OwnerId as its numeric value.
                _item.OwnerId = (long) BaseObjectType;
                ret = base.Update(transaction);
            }

            return ret;
        }
        
        #endregion Методы обмена данными с базой

        #region Вспомогательные методы

        /// <summary>
        /// Инициализация настроек
        /// </summary>
        protected void InitSettings()
        {
            // Split always yields at least one element, so tmp[0] is safe; a null Description
            // would throw.
            var tmp = _item.Description.Split(';');
            if (tmp.Length >= 1)
            {
                _requiredDogClosingDocs = tmp[0] == "1";
            }

            if (tmp.Length > 1)
            {
                // Empty entries are dropped, so "0;;" gives an empty role list.
                EnabledForRoles = tmp[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            // OwnerId 0 is treated as Contract, matching the property default, so older items
            // without an owner load as contract folders.
            BaseObjectType = _item.OwnerId == 0 ? BaseObjectTypes.Contract : (BaseObjectTypes) _item.OwnerId;
        }

        #endregion Вспомогательные методы
    }
}
