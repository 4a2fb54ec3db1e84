/*
 * Builds the client card shown in the application window for incoming contacts, as four groups of
 * fields in ContextBlockGroups. The base constructor runs first with the ContexView view type and
 * the user profile, and then the groups are filled in a fixed order. The first group holds the
 * client link, the phones and the last notification. The second holds category, loyalty, discount
 * and bonus, state and comment. The third holds four balances whose SystemColor follows their
 * sign. The fourth holds LastContract and LastRequest fields with no value set. The order of the
 * groups and of the fields inside them matches the order of the Add calls.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Clients
{
    #region Usings

    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Modules.DtoFactory.Classes;
    using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
    using System.Collections.Generic;
    using DRADELIN.Base.Users.Dto;
    using DRADELIN.Base.Utils;
    using DRADELIN.Controls;

    #endregion Usings
    /// <summary>
    /// Тип для отображения карточки клиента для входящих в окне приложения
    /// </summary>
    public class ContextViewClientDto : BaseClientDto
    {
        /// <summary>
        /// Объекты контактного окна
        /// </summary>
        public List<GroupViewDto> ContextBlockGroups { get; set; } = new List<GroupViewDto>();

        /// <summary>
        /// Parameterless constructor that adds no groups. ContextBlockGroups stays as the empty
        /// list from its initializer.
        /// </summary>
        public ContextViewClientDto()
        {

        }
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="item"></param>
        /// <param name="userProfile"></param>
        public ContextViewClientDto(DRADELIN.Base.Clients.ClientInfo item, UserProfileDto userProfile)
            : base(item, DRADELIN.Base.Modules.DtoFactory.Classes.DtoObjectViewType.ContexView, userProfile)
        {
            // Starts from a new empty list, so the four groups built below are the only ones it
            // holds.
            ContextBlockGroups = new List<GroupViewDto>();

            // These two variables are reused for every group and field. Assigning a new object
            // after an Add does not change the object already added to the list.
            GroupViewDto currentItem = null;
            FieldViewDto currentField = null;

            currentItem = new GroupViewDto();
            // The group is added before it has any fields. Fields added to it later still show up
            // in ContextBlockGroups, because the list holds a reference to the group.
            ContextBlockGroups.Add(currentItem);
            // Клиент
            currentField = new FieldViewDto()
            {
                Code = "Client",
                Title = "",
                FieldType = DRADELIN.Base.Modules.DtoFactory.Classes.ViewFieldTypes.ClientView,
                Value = new BaseObjectProxy(item.ID, BaseObjectTypes.Client, item.DisplayName)
            };
            currentItem.Fields.Add(currentField);
            // Телефоны
            currentField = new FieldViewDto()
            {
                Code = "Phones",
                Title = "",
                FieldType = DRADELIN.Base.Modules.DtoFactory.Classes.ViewFieldTypes.CallBackBlock,
                Value = this.Phones
            };
            // The value is this.Phones as it stands once the base constructor has finished.
            currentItem.Fields.Add(currentField);


            // Added with a null value. Nothing in this constructor sets it.
            currentField = new FieldViewDto()
            {
                Code = "LastNotification",
                Value = null,
                FieldType = DRADELIN.Base.Modules.DtoFactory.Classes.ViewFieldTypes.Notification
            };
            currentItem.Fields.Add(currentField);

            // Информация о клиенте
            currentItem = new GroupViewDto();
            ContextBlockGroups.Add(currentItem);
            // Категория клиента
            currentField = new FieldViewDto()
            {
                Code = "ClientCategory",
                Title = "Категория клиента",
                Value = "Не установлена",
                CustomColor = string.Empty,
            };
            // If ClientCategory is null or empty, the field keeps its default text and an empty
            // CustomColor. The category's ColorCode is applied only when the category text is
            // present, ClientCategoryObject is not null, and the ColorCode is non-empty.
            if (!string.IsNullOrEmpty(item.ClientCategory))
            {
                currentField.Value = item.ClientCategory;

                if (item.ClientCategoryObject != null && !string.IsNullOrEmpty(item.ClientCategoryObject.ColorCode))
                    currentField.CustomColor = item.ClientCategoryObject.ColorCode;
            }
            currentItem.Fields.Add(currentField);


            //Уровень лояльности
            currentField = new FieldViewDto()
            {
                Code = "ClientLoyaltyStatus",
                Value = item.ClientLoyaltyStatus.ToBaseViewRepresentation(),
                Title = "Уровень лояльности",
            };

            currentItem.Fields.Add(currentField);

            currentField = new FieldViewDto()
            {
                Code = "ClientDiscountAndBonus",
                Title = "Скидка и бонус",
            };
            // Each part is a formatted percent only when it is above zero, otherwise "нет". For
            // example, Discount 5 and BonusPercent 0 give FormatSumm(5) + "% / нет".
            currentField.Value = (item.Discount > 0 ? CommonTools.FormatSumm(item.Discount) + "%" : "нет") + " / " + (item.BonusPercent > 0 ? CommonTools.FormatSumm(item.BonusPercent) + "%" : "нет");
            // The colour is Integer if either percent is positive and Empty only when both are
            // zero or below.
            currentField.SystemColor = item.Discount > 0 || item.BonusPercent > 0 ? DataValueTypes.Integer : DataValueTypes.Empty;

            currentItem.Fields.Add(currentField);

            // тип аккаунта клиента
            currentField = new FieldViewDto()
            {
                Code = "ClientState",
                Title = "Статус клиента",
                Value = item.ClientObjectType.ToBaseViewRepresentation(),
            };
            currentItem.Fields.Add(currentField);
            // характеристика клиентиа
            currentField = new FieldViewDto()
            {
                Code = "ClientComment",
                Title = "Характеристика клиента",
                Value = item.Comment,
                ColSpan = 2
            };
            // This is the only field in the card that spans two columns.
            currentItem.Fields.Add(currentField);



            //Финансовая информация клиента
            currentItem = new GroupViewDto();

            ContextBlockGroups.Add(currentItem);

            currentField = new FieldViewDto()
            {
                Code = "TotalBalance",
                Title = "Баланс",
                CustomColor = string.Empty,
                Value = "0",
            };

            currentField.Value = CommonTools.FormatSumm(item.TotalBalanceSumSt);

            // Positive maps to Credit, negative to Debet and zero to Integer. The formatted number
            // is shown in all three cases.
            if (item.TotalBalanceSumSt > 0)
            {
                currentField.SystemColor = DataValueTypes.Credit;
            }
            else if (item.TotalBalanceSumSt < 0)
            {
                currentField.SystemColor = DataValueTypes.Debet;
            }
            else
            {
                currentField.SystemColor = DataValueTypes.Integer;
            }
            currentItem.Fields.Add(currentField);





            currentField = new FieldViewDto()
            {
                Code = "ClientDebet",
                Title = "Задолженность",
                CustomColor = string.Empty,
                Value = "0",
            };

            currentField.Value = CommonTools.FormatSumm(item.OperationBalanceSumSt);

            // Uses the same sign-to-colour mapping as the balance above, applied to
            // OperationBalanceSumSt.
            if (item.OperationBalanceSumSt > 0)
            {
                currentField.SystemColor = DataValueTypes.Credit;
            }
            else if (item.OperationBalanceSumSt < 0)
            {
                currentField.SystemColor = DataValueTypes.Debet;
            }
            else
            {
                currentField.SystemColor = DataValueTypes.Integer;
            }

            currentItem.Fields.Add(currentField);
            currentField = new FieldViewDto()
            {
                Code = "ClientAccountSum",
                Title = "Лицевой счет",
                CustomColor = string.Empty,
                Value = "0",
            };


            currentField.Value = CommonTools.FormatSumm(item.ClientAccountBalanceSumSt);

            if (item.ClientAccountBalanceSumSt > 0)
            {
                currentField.SystemColor = DataValueTypes.Credit;
            }
            else if (item.ClientAccountBalanceSumSt < 0)
            {
                currentField.SystemColor = DataValueTypes.Debet;
            }
            else
            {
                // At zero, text replaces the formatted number and SystemColor is not assigned
                // here, unlike the two fields above.
                currentField.Value = "нет ДС на счету";
            }
            currentItem.Fields.Add(currentField);
            currentField = new FieldViewDto()
            {
                Code = "ClientBonusesSum",
                Title = "Накопленные бонусы",
                CustomColor = string.Empty,
                Value = "0",
            };


            currentField.Value = CommonTools.FormatSumm(item.ClientBonusesBalanceSumSt);

            if (item.ClientBonusesBalanceSumSt > 0)
            {
                currentField.SystemColor = DataValueTypes.Credit;
            }
            else if (item.ClientBonusesBalanceSumSt < 0)
            {
                currentField.SystemColor = DataValueTypes.Debet;
            }
            else
            {
                // At zero, text replaces the number and SystemColor is not assigned, as with the
                // account sum.
                currentField.Value = "нет накопленных баллов";
            }

            currentItem.Fields.Add(currentField);


            //Info
            currentItem = new GroupViewDto();

            ContextBlockGroups.Add(currentItem);

            // This field and LastRequest are added with only a code and a field type. This
            // constructor gives them no value.
            currentItem.Fields.Add(new FieldViewDto()
            {
                Code = "LastContract",
                FieldType = DRADELIN.Base.Modules.DtoFactory.Classes.ViewFieldTypes.BaseObjectLiteView
            });

            currentItem.Fields.Add(new FieldViewDto()
            {
                Code = "LastRequest",
                FieldType = DRADELIN.Base.Modules.DtoFactory.Classes.ViewFieldTypes.BaseObjectLiteView
            });

        }

    }
}
