/*
 * Builds the short client card as two groups in LiteViewBlockGroups, after the base constructor
 * has run with the LiteView view type and the user profile. The "PrimaryValues" group holds
 * category, loyalty level, discount and bonus, and client state. The "FinValues" group holds the
 * total balance, the debt, the account sum and the accumulated bonuses, with colour or text chosen
 * by the sign of each amount. The field codes and the rules for each field match those of the
 * context card. This card has no client link, phones, notification, comment or last-contract and
 * last-request fields, and its groups carry a Title and Code.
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
    /// Тип для краткого отображения карточки клиента
    /// </summary>
    public class LiteViewClientDto : BaseClientDto
    {
        /// <summary>
        /// Группы контактного окна
        /// </summary>
        public List<GroupViewDto> LiteViewBlockGroups { get; set; } = new List<GroupViewDto>();

        /// <summary>
        /// Parameterless constructor that adds no groups. LiteViewBlockGroups stays as the empty
        /// list from its initializer.
        /// </summary>
        public LiteViewClientDto()
        {

        }
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="item"></param>
        /// <param name="userProfile"></param>
        public LiteViewClientDto(DRADELIN.Base.Clients.ClientInfo item, UserProfileDto userProfile)
            : base(item, DRADELIN.Base.Modules.DtoFactory.Classes.DtoObjectViewType.LiteView, userProfile)
        {
            // Starts from a new empty list, so it ends up holding exactly the two groups built
            // below.
            LiteViewBlockGroups = new List<GroupViewDto>();

            // Информация о клиенте
            GroupViewDto currentItem = null;
            FieldViewDto currentField = null;

            // The group is added to the list before any fields are put in it. Fields added later
            // through currentItem still land in this same group.
            currentItem = new GroupViewDto() { Title = "Основные свойства", Code = "PrimaryValues" };
            LiteViewBlockGroups.Add(currentItem);

            // Категория клиента
            currentField = new FieldViewDto()
            {
                Code = "ClientCategory",
                Title = "Категория клиента",
                Value = "Не установлена",
                CustomColor = string.Empty,
            };
            // A null or empty category leaves the default text and an empty CustomColor. The
            // category's ColorCode is used only when the category text is present and
            // ClientCategoryObject has a non-empty ColorCode.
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
            // For example, Discount 0 and BonusPercent 3 give "нет / " + FormatSumm(3) + "%". Any
            // value of zero or below shows "нет" for that part.
            currentField.Value = (item.Discount > 0 ? CommonTools.FormatSumm(item.Discount) + "%" : "нет") + " / " + (item.BonusPercent > 0 ? CommonTools.FormatSumm(item.BonusPercent) + "%" : "нет");
            // Integer when at least one percent is positive, otherwise Empty.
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





            //Финансовые реквизиты
            currentItem = new GroupViewDto() { Title = "Финансы", Code = "FinValues" };
            LiteViewBlockGroups.Add(currentItem);

            currentField = new FieldViewDto()
            {
                Code = "TotalBalance",
                Title = "Баланс",
                CustomColor = string.Empty,
                Value = "0",
            };

            currentField.Value = CommonTools.FormatSumm(item.TotalBalanceSumSt);

            // Greater than zero gives Credit, less than zero gives Debet, and exactly zero gives
            // Integer. The value is always the formatted sum.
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

            // Uses the same three-way sign mapping as TotalBalance, applied to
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
                // A zero account sum replaces the formatted number with text, and SystemColor is
                // not set in this branch.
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
                // Zero bonuses show text instead of a number. As with the account sum, no
                // SystemColor is assigned here.
                currentField.Value = "нет накопленных баллов";
            }

            currentItem.Fields.Add(currentField);




        }

    }
}
