/*
 * Builds contract data for the user interface: single contract DTOs, table rows, column settings
 * and filter fields. GetDtoObject picks one of three DTO classes from the requested view type. The
 * two ColumnSettings lists describe the table columns. The two row-rendering methods fill cells
 * whose ColumnIds must match those settings. Both renderers first convert the object with
 * XLContractModuleHelper.ToModuleDto, and each hands back user flags through an out parameter. The
 * filter builders share GetContractDocTypeValues, so their document-pack choices stay identical.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using RennoLio;
using static RennoLio.Dogovor;
using Newtonsoft.Json;
using DRADELIN.Base;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Extensions;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Observers;
using static DRADELIN.Base.Payments.Config;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using Config = DRADELIN.Base.Config;
using DRADELIN.Controls.Colors;

namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Фабрика, создающая DTO-объекты договоров
    /// </summary>
    public abstract class CommonContractsBaseFactory : BaseDtoFactory
    {
        /// <summary>
        /// Returns null when item is null, and also for any view type not handled below. An item
        /// that is not a DogovorInfo reaches the DTO constructors as null.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject

            (DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter,
                IBaseObject item, UserProfileDto userProfile)
        {
            if (item == null)
            {
                return null;
            }
            // Stays null unless one of the three cases below assigns it. Any other
            // DtoObjectViewType falls through the switch with no default branch and returns this
            // null.
            BaseObjectViewDto baseObjectObject = null;
            // Casts once before the switch, so every branch passes the same reference together
            // with the caller's userProfile.
            var dogovorInfo = item as DogovorInfo;
            // Each matching case constructs a new DTO on every call, so no DTO instance is shared
            // between calls or cached by the factory.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    // The context view DTO takes the contract together with the profile of the
                    // user asking for it.
                    baseObjectObject = new ContextViewContractDto(dogovorInfo, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    // The primary view DTO takes the same two arguments as the other cases. Only
                    // the class built differs between branches.
                    baseObjectObject = new PrimaryContractDto(dogovorInfo, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    // The lite view DTO is the third and last view type that produces an object
                    // here.
                    baseObjectObject = new LiteViewContractDto(dogovorInfo, userProfile);
                    break;
            }
            // Callers must treat null as a normal result, both for a null item and for any view
            // type the switch does not list.
            return baseObjectObject;
        }

        /// <summary>
        /// Each ColumnSettings id here must equal the ColumnId of the cell written in
        /// RenderCommonTableRowFirst, otherwise the value has no column. Entries with IsUsage =
        /// false are switched off by default.
        /// </summary>
        public List<ColumnSettings> GetFirstCommonSettings()
        {
            // Each call builds a fresh list, so a caller may change IsUsage or widths on it
            // without affecting later calls. Every entry gives an id, a title and a width, and
            // most also pass a bool and a string name.
            var columnsSettings = new List<ColumnSettings>()
            {                     
                new ColumnSettings("CB77E5B3-BBA0-4ABD-B184-827DAB1E89ED", "Филиал", 120, false, "52")
                {
                    // Entries with no initializer, or an empty one, keep the IsUsage default of
                    // ColumnSettings. In this list that applies to the "Номер", "Тип договора" and
                    // "Пакет документов" columns. Every other entry here starts switched off.
                    IsUsage = false,
                },         
                new ColumnSettings("52d492ec-f09c-483f-8440-b0a90d9a8912", "Регион", 120)
                {
                    IsUsage = false,
                },                
                new ColumnSettings("c5798769-00f5-457a-97e4-1ae8c7c10438", "Компания", 120, false, "companyId")
                {
                    IsUsage = false,
                },   
                new ColumnSettings("2928AC43-ED0A-4459-BD28-7CC6EABD894A", "Номер", 120, true, "133"){},         
                new ColumnSettings("AD000FB1-29A6-4B7F-AA4B-E7A109A1861D", "Обратная связь", 140, false, "feedBackReminderTime")
                {
                    IsUsage = false,
                },                
                new ColumnSettings("806F42DB-EA4F-406E-A421-391D856468B2", "Тип договора", 140, true),                    
                new ColumnSettings("EC712B69-618C-427F-8A11-6BF2662CBC0F", "Пакет документов", 140, true, "70"){},
                new ColumnSettings("15803072-8D79-484E-9111-D157C653264F", "Тип залога", 140, false, "CollateralTypeValue")
                {
                     IsUsage = false,
                }                
            };
            // The eight entries are listed in the same order in which RenderCommonTableRowFirst
            // appends its eight cells. Keep both in step when adding a column.
            return columnsSettings;
        }

        /// <summary>
        /// Ids here pair with the ColumnIds set in RenderCommonTableRowLast, either literally or
        /// through DogovorIndividualSettingsKeys. The fifth argument is the name passed with the
        /// column, and it is empty for several columns.
        /// </summary>
        public List<ColumnSettings> GetLastCommonSettings()
        {
            // A fresh list is built per call, as in GetFirstCommonSettings. The circle-check,
            // date, personal-data and observer columns pair with cells keyed by
            // DogovorIndividualSettingsKeys. The attribute, custom-attribute and source columns
            // pair with cells that repeat the literal id from this list.
            var columnsSettings = new List<ColumnSettings>()
            {
                new ColumnSettings("6f537f83-043d-4bf9-b1af-d06ca751bbb6", "Циклотрон", 100, true, "CircleCheckWarningLevel")
                {
                    // Almost every entry here sets IsUsage to false. Only these are left on their
                    // default: one of the "Атрибут 1" entries, "Атрибут 2", "Атрибут 3", "Код 1",
                    // "Код 2", "Статус" and "Флаги".
                    IsUsage = false,
                },
                new ColumnSettings("52a5eaa7-3369-47b6-98e7-46432c32900f", "Д.Циклотрон", 100, true, "CircleCheckDeltaWarningLevel")
                {
                    IsUsage = false,
                },
                new ColumnSettings("d4472f8d-2d78-4c28-9d9a-0a33d8e8ae72", "И.Циклотрон", 100, true, "CircleCheckChangedDate")
                {
                    IsUsage = false,
                },
                new ColumnSettings("c2572bd1-dd8f-42aa-9ff7-8d3631ec84f3", "П.Циклотрон", 100, false, "CircleCheckLastDate")
                {
                    IsUsage = false,
                },
                new ColumnSettings("80635f68-da59-4f94-8c93-7fd723cab464", "Закрытие.План", 100, true, "EndContractDateSt")
                {
                    IsUsage = false,
                },
                new ColumnSettings("48e6c322-0bce-4808-8560-b4a36cbe6ad6", "Дата расторжения", 100, true, "ContractRejectDate")
                {
                    IsUsage = false,
                },
                new ColumnSettings("972e7f26-f23c-4e60-8dba-36bce61937f1", "Дата изъятия авто", 100, true, "ContractCarExludeDate")
                {
                    IsUsage = false,
                },
                new ColumnSettings("822fa604-d17d-4048-ad4a-f8ead4118a20", "Дата начала суда", 100, true, "ContractCourtBeginDate")
                {
                    IsUsage = false,
                },
                new ColumnSettings("f51b440a-0b7d-402e-b4f9-c3c2b70afb76", "Код ЦБ РФ", 200, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("06de8189-8c3e-4538-9ad4-0170dc1f202b", "Переведен в текущие", 200, true, "LastChangeTimeBeforeActualizationContract")
                {
                    IsUsage = false,
                },
                 new ColumnSettings("f6a99f3e-9c51-4e3b-a2a0-d304d2b0358f", "Доверенность", 70, true, "")
                 {
                     IsUsage = false,
                 },
               new ColumnSettings("a73c17da-ffd4-4886-b9f1-591158075f25", "Продукт", 200, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("cfa1a5a1-3634-41d5-9fbc-cde1778c6a07", "Срок", 40, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("b7dd03f3-f4bb-4743-971a-69b526af6b3f", "ПСК, %", 40, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("033bdfdc-8dd1-4faf-899d-ac3e5040e647", "РД", 40, true, "")
                {
                    IsUsage = false,
                },

                new ColumnSettings("2a2a924b-8f1c-4750-b736-6b1e9a6161ed", "Собственник", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("16380efd-9862-40b9-bca8-e015836b601e", "Поручители", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("73a8142a-fb0d-48fd-bcc2-f01a4272a5c6", "Протяженность", 40, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("20BD3833-1ED6-4F13-AEE6-F3244AE10762", "Ставка", 50, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("16471b3d-eba9-47c7-811c-60468a8779cc", "Ставка дисконтирования", 50, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("90c9d330-1751-4806-b75f-7e7a5851a333", "СД.Актив.Начало", 50, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("a3d5dd48-dd24-42d9-82ad-549622f3c419", "СД.Актив.Конец", 50, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("676a56c9-bbb7-4ed6-bf30-18fd889cf845", "СД.Процент.Доход", 50, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("F0D6E22D-B698-4F24-BBF8-798FD8F4CAB4", "Атрибут 1", 200, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("F0D6E22D-B698-4F24-BBF8-798FD8F4CAB4", "Атрибут 1", 200, true, "")
                {
                },
                new ColumnSettings("0F3F821C-C794-4E75-BE00-018364CEE263", "Атрибут 2", 90),
                new ColumnSettings("14650536-c7b5-46fd-9d49-aae1d8554439", "Атрибут 3", 90),
             
                new ColumnSettings("0ec5eba8-b985-4de0-a5b5-340a2dfcc0d1", "Атрибут 6", 90)
                {
                    IsUsage = false,
                },
                new ColumnSettings("5d78654c-87d2-4955-ae74-11b35ca01aad", "Атрибут 7", 90)
                {
                    IsUsage = false,
                },
                new ColumnSettings("cfec4939-9ea7-4b97-9969-77275b1bc148", "Атрибут 8", 90)
                {
                    IsUsage = false,
                },
                new ColumnSettings("2b532fb7-071c-498a-a5e2-f46b065b19c5", "Доп. Атрибут 1", 90)
                {
                    IsUsage = false,
                },
                new ColumnSettings("0d286291-9c2d-4a92-b59f-3fdbebe4085e", "Доп. Атрибут 2", 90)
                {
                    IsUsage = false,
                },
                new ColumnSettings("22f73c18-698f-4096-8f0a-bf82982f113b", "Доп. Атрибут 3", 90)
                {
                    IsUsage = false,
                },
                new ColumnSettings("34E0F62E-60D4-482A-A7D9-52A8B0847517", InterafaceSettings.ContractAttributeTitle1, 150, true, "CustomAttribute1")
                {
                   IsUsage = false,
                },
                new ColumnSettings("D0F23A91-1E28-4DA2-A6FC-B410E6D7B576", InterafaceSettings.ContractAttributeTitle2, 150, true, "CustomAttribute2")
                {
                   IsUsage = false,
                },
                new ColumnSettings("36709D2B-F358-4F9C-8E82-17E1AD7FFE40", InterafaceSettings.ContractAttributeTitle3, 150, true, "CustomAttribute3")
                {
                   IsUsage = false,
                },
                new ColumnSettings("D6AE0F8F-F0FA-4DF5-A7F3-BAADC8A7FD0D", InterafaceSettings.ContractAttributeTitle4, 150, true, "CustomAttribute4")
                {
                   IsUsage = false,
                },
                new ColumnSettings("B5D5DD3A-6B2B-4939-A90B-7389C95B4680", InterafaceSettings.ContractAttributeTitle5, 150, true, "CustomAttribute5")
                {
                   IsUsage = false,
                },
                new ColumnSettings("F28A13EB-8E0B-4448-A045-4827C4F3BCB1", InterafaceSettings.ContractAttributeTitle6, 150, true, "CustomAttribute6")
                {
                   IsUsage = false,
                },
                new ColumnSettings("E053D0A5-7A75-4DA9-83C7-286906953FCC", InterafaceSettings.ContractAttributeTitle7, 150, true, "CustomAttribute7")
                {
                   IsUsage = false,
                },
                new ColumnSettings("AA17AD02-0892-4A52-84A0-43A54FF17E9D", InterafaceSettings.ContractAttributeTitle8, 150, true, "CustomAttribute8")
                {
                   IsUsage = false,
                },
                new ColumnSettings("4FEE7B7D-1C60-4DFC-B2FF-46C79DF078FE", InterafaceSettings.ContractAttributeTitle9, 150, true, "CustomAttribute9")
                {
                   IsUsage = false,
                },
                new ColumnSettings("B6963968-8D4D-4D84-8CF9-CF147C07DB06", InterafaceSettings.ContractAttributeTitle10, 150, true, "CustomAttribute10")
                {
                   IsUsage = false,
                },
                new ColumnSettings("5fcaa75d-80a1-4bde-98ca-696a03fac311", "Код 1", 200, true, "CustomCode1")
                {
                    
                },
                new ColumnSettings("b37f6c9f-8a00-4f86-b3d1-d279fa53350f", "Код 2", 200, true, "CustomCode2")
                {
                    
                },
                new ColumnSettings("9f768c98-21f4-4740-a5cb-7bf9ce672ef8", "Договор создал", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("b460a5ed-672a-40cb-810e-35961e8da378", "Подписант.О", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("696ebf47-d29b-418f-98a5-c6741c22c5ef", "KPI-1", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("faeed192-9f7e-4e91-89fb-ccf8a1853651", "KPI-2", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("315e6f7a-3f38-47c4-b222-70504b520487", "KPI-3", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("16df57b4-b57c-4f1b-be57-63082854b109", "Источник", 170, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("60e7af27-0bad-4fb4-9fe2-2aaa3d3b0273", "Заявка.Текущий результат", 170, true, "RequestWorkingState")
                {
                    IsUsage = false,
                },
                new ColumnSettings("6a4bc2ae-03e9-47e6-a505-de72c169cf5d", "Заявка.Детализация", 170, true, "RequestRefuseState")
                {
                    IsUsage = false,
                },
                new ColumnSettings("71CD97E0-D3DC-479B-8F1D-48480875A8AB", "Статус", 100, true, ""){},
                new ColumnSettings("CF53B358-5EB3-4E91-93ED-93AA8FE784A1", "Флаги", 100),               
                new ColumnSettings("9EDE25F2-562F-4A2F-874E-21D38192FEF7", "Юридический статус", 150, true, "ClientLegalStatus")
                {
                     IsUsage = false,
                },
                new ColumnSettings("3E8121D5-3B51-497B-A46D-D9E0E043D654", "Уровень лояльности", 180, true, "ClientLoyaltyStatus")
                {
                     IsUsage = false,
                },
                new ColumnSettings("87814a6e-ed03-44e4-b505-7ca0986cfd38", "Пол", 70, true, "ClientGender")
                {
                     IsUsage = false,
                },
                new ColumnSettings("b6f38258-6ae5-4309-ba12-d9421729d5dd", "ДР", 70, true, "ClientBirthday")
                {
                     IsUsage = false,
                },
                new ColumnSettings("433be0c1-3ae1-426a-a9e9-63ff3809074f", "ИНН", 70, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("7189c7e1-a152-4996-ab7b-7e3f6fa92fbe", "Документ", 100, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("0aa9a767-204d-4dbd-bfe3-43d28eedf6f9", "Паспорт.Полный", 200, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("e07a7917-570e-4ae9-86da-90e2ca97321e", "Адрес регистрации", 200, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("42599130-0c02-429f-9d6f-09e965ea561f", "Город регистрации", 100, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("c4a4accb-476a-4d50-9c1f-c73c0755c948", "Адрес проживания", 200, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("56716e2a-f363-405a-89d0-1b956db64b9b", "Город проживания", 100, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("5e9011f8-9a6c-44ca-af89-a21a305959aa", "Место рождения", 200, false)
                {
                    IsUsage = false,
                },
                new ColumnSettings("7222cc61-8ba4-434c-8d34-67c394656487", "Возраст", 70, true, "ClientBirthday")
                {
                     IsUsage = false,
                },
                new ColumnSettings("05bdf5d6-6207-4846-95ce-086dbb696c9e", "Лицевой счет", 110, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("1c401042-731b-4ea3-83a0-60b98731ab1e", "Лента 0", 250, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("27c64f88-a8b3-4127-8722-458c58367986", "Лента 1", 250, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("e7fcf352-c27b-466f-a85e-8b7dae4057c2", "Маяки", 100, true, "")
                {
                    IsUsage = false,
                },
                new ColumnSettings("ec1762be-76f6-468d-97e2-d057b3a2a0fb", "Маяки.Список", 150, false)
                {
                    IsUsage = false,
                },
                new ColumnSettings("3b4c0ead-4f6a-4955-b5d2-439d00ee852c", "Маяки.Активность", 100, true, "ObserverLastActiveTime")
                {
                    IsUsage = false,
                },
                new ColumnSettings("d908fe81-c96f-4bfa-b86c-ba636c93f18f", "Маяки.ДатаИзм", 100, true, "ObserverStateLastChangeTime")
                {
                    IsUsage = false,
                },
                new ColumnSettings("83b43139-c113-452e-89f9-fbb9fcd831ce", "Маяки.ДатаИзм.ON", 100, true, "ObserverOnStateLastChangeTime")
                {
                    IsUsage = false,
                },
                new ColumnSettings("297b9ffd-a289-458d-bba8-40f3210c76e7", "Маяки.ДатаИзм.OFF", 100, true, "ObserverOffStateLastChangeTime")
                {
                    IsUsage = false,
                },
                new ColumnSettings("9ae9891f-8d3d-4b67-b721-cba240e372df", "Выезд из зоны", 110, false, "OutOfUsingTerritory")
                {
                    IsUsage = false,
                },
                new ColumnSettings("d7c07e58-6220-488e-adc3-702a763ba2a8", "Текущее дело", 120, false, "AccountsReceivableId")
                {
                    IsUsage = false,
                },       
                new ColumnSettings("85beeca3-4799-41b5-a226-e92b79ac421e", "Текущий платеж", 150, false, "ContractCurrentPaymentSt")
                {
                    IsUsage = false,
                },
                new ColumnSettings("D086E573-B220-4CEA-80D3-8929EDD5DAB5", "Дата пересчёта", 150, false, "UpdateContractStateDate")
                {
                    IsUsage = false,
                }
            };
            // The ten custom-attribute titles are read from InterafaceSettings while the list is
            // being built. The returned list therefore carries whatever titles those settings hold
            // at the time of the call.
            return columnsSettings;
        }

        /// <summary>
        /// Рендерю первую (основную) часть таблицы
        /// </summary>
        public TableRowDto RenderCommonTableRowFirst(User currentUser, CommonPermitionLevels personalDataAccessLevel,
            IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // If obj is not a DogovorInfo, ToModuleDto receives null.
            var contractModule = XLContractModuleHelper.ToModuleDto(obj as DogovorInfo);

            #region TableRow

            // Both row-rendering methods key their row by the same BaseObjectId and
            // BaseObjectName.
            var tableRow = new TableRowDto
            {
                Id = contractModule.BaseObjectId,
                Title = contractModule.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            // A single variable is reused for every cell. Each block assigns a new TableCellDto
            // before adding it, so a cell already in the row is not changed afterwards.
            TableCellDto tableCell = null;

            // contractModule.Filial must be non-null here, because this cell reads its Title and
            // the next cell reads its FilialRegionName directly.
            tableCell = new TableCellDto
            {
                ColumnId = "CB77E5B3-BBA0-4ABD-B184-827DAB1E89ED",
                CellType = TableCellTypes.Text,
                Value = contractModule.Filial.Title
            };

            tableRow.Cells.Add(tableCell);

            // The region name comes from the same Filial object as the branch title above, not
            // from a separate region field.
            tableCell = new TableCellDto
            {
                ColumnId = "52d492ec-f09c-483f-8440-b0a90d9a8912",
                CellType = TableCellTypes.Text,
                Value = contractModule.Filial.FilialRegionName
            };

            tableRow.Cells.Add(tableCell);

            // The company name is taken as is from the module DTO. A null name leaves the cell
            // value null rather than empty.
            tableCell = new TableCellDto
            {
                ColumnId = "c5798769-00f5-457a-97e4-1ae8c7c10438",
                CellType = TableCellTypes.Text,
                Value = contractModule.CompanyName
            };

            tableRow.Cells.Add(tableCell);

            // The contract number is copied from StringNumber with no formatting, so the cell
            // shows exactly the text the module DTO holds.
            tableCell = new TableCellDto
            {
                ColumnId = "2928AC43-ED0A-4459-BD28-7CC6EABD894A",
                CellType = TableCellTypes.Text,
                Value = contractModule.StringNumber
            };

            tableRow.Cells.Add(tableCell);

            // Text is shown only when the reminder is after MinSystemDate, its local time is
            // before MaxSystemDate, and it is not exactly MaxSystemDate. Any other value,
            // including MaxSystemDate itself, gives an empty cell.
            tableCell = new TableCellDto
            {
                ColumnId = "AD000FB1-29A6-4B7F-AA4B-E7A109A1861D",
                CellType = TableCellTypes.Text,
                Value = contractModule.FeedBackReminderTime > DateTime2.MinSystemDate && contractModule.FeedBackReminderTime.ToLocalTime() < DateTime2.MaxSystemDate
                && contractModule.FeedBackReminderTime != DateTime2.MaxSystemDate
                    ? CommonTools.GetSmartTimeString(contractModule.FeedBackReminderTime.ToLocalTime())
                    : ""
            };

            // Aquamarine means the reminder is still ahead, yellow means it is due or past, and
            // the window colour means no usable reminder. The raw value is compared with
            // DateTime.UtcNow, but the displayed text uses its local form.
            tableCell.BackColor = (contractModule.FeedBackReminderTime > DateTime2.MinSystemDate && contractModule.FeedBackReminderTime.ToLocalTime() < DateTime2.MaxSystemDate
                && contractModule.FeedBackReminderTime != DateTime2.MaxSystemDate
                ? (contractModule.FeedBackReminderTime > DateTime.UtcNow ? Color.Aquamarine : Color.Yellow)
                : SystemColors.Window)
                    .
                    ConvertColorToHex();

            // Example: a reminder one hour after DateTime.UtcNow shows its local smart-time text
            // on aquamarine. One an hour before now shows on yellow. A reminder equal to
            // MinSystemDate shows no text on the window colour. The colour test repeats the value
            // test, so both must be changed together.
            tableRow.Cells.Add(tableCell);

            // Shows the family title text. Its colours depend on the Family value in the switch
            // below.
            tableCell = new TableCellDto
            {
                ColumnId = "806F42DB-EA4F-406E-A421-391D856468B2",
                CellType = TableCellTypes.Text,
                Value = contractModule.FamilyTitle
            };

            // Only these two families are recoloured. Every other family keeps the cell's default
            // colours.
            switch (contractModule.Family)
            {
                // KpNoIndecs gets black text on yellow, the same yellow used for a due reminder in
                // the feedback column.
                case DogovorFamily.KpNoIndecs:
                    tableCell.TextColor = ColorUtils.ConvertColorToHex(Color.Black);
                    tableCell.BackColor = ColorUtils.ConvertColorToHex(Color.Yellow);
                    break;
                // Invest gets black text on light blue. Both recoloured families set the text
                // colour explicitly, together with the background.
                case DogovorFamily.Invest:
                    tableCell.TextColor = ColorUtils.ConvertColorToHex(Color.Black);
                    tableCell.BackColor = ColorUtils.ConvertColorToHex(Color.LightBlue);
                    break;
            }

            tableRow.Cells.Add(tableCell);

            // The document-pack title is copied as is, with no fallback for a missing pack.
            tableCell = new TableCellDto
            {
                ColumnId = "EC712B69-618C-427F-8A11-6BF2662CBC0F",
                CellType = TableCellTypes.Text,
                Value = contractModule.PackTitle
            };

            tableRow.Cells.Add(tableCell);
            // CollateralTypes.None gives an empty cell instead of its view representation, so
            // contracts without collateral show no label. Every other value is passed through
            // ToBaseViewRepresentation.
            tableCell = new TableCellDto
            {
                ColumnId = "15803072-8D79-484E-9111-D157C653264F",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralType == CollateralTypes.None ? "" : contractModule.CollateralType.ToBaseViewRepresentation()
            };
            tableRow.Cells.Add(tableCell);
            

            #endregion

            // The first part never produces user flags. They come only from RenderFlags in the
            // last part.
            userFlags = null;

            // The returned row holds exactly eight cells, one for each entry of
            // GetFirstCommonSettings and in the same order.
            return tableRow;
        }

        /// <summary>
        /// Converts a circle-check code string and its stop flag into the JSON flag list used by
        /// both circle-check columns.
        /// </summary>
        protected string RenderCirlceCheck(string codes, bool stopFlag)
        {
            // Flags are collected in the order the codes appear, so the rendered flags follow the
            // input string from left to right.
            var result = new List<FlagDto>();
            // Codes are '|'-separated, for example "autoOwners|wanted" gives a red "История
            // владения" flag followed by a black "Розыск" flag. A null string throws here. An
            // empty string or an unknown code still adds one white flag with an empty title.
            var data = codes.Split('|');
            // Codes are not merged: "wanted|wanted" gives two black "Розыск" flags, and a trailing
            // separator adds an extra white flag.
            foreach (var id in data)
            {
                string title;
                Color color;
                // Matching is whole-string and case-sensitive, so "Wanted" or " wanted" with a
                // leading space falls to the default branch.
                switch (id)
                {
                    case "autoOwners":
                        color = Color.Red;
                        title = "История владения";
                        break;
                    case "restrictions":
                        color = Color.Blue;
                        title = "Ограничения";
                        break;
                    case "autoDTP":
                        color = Color.Yellow;
                        title = "ДТП";
                        break;
                    case "wanted":
                        color = Color.Black;
                        title = "Розыск";
                        break;
                    default:
                        title = "";
                        color = Color.White;
                        break;
                }

                // ConvertColorToHex turns the System.Drawing colour into the hex text form that
                // the table cells also use for TextColor and BackColor.
                result.Add(new FlagDto
                {
                    Title = title,
                    Color = color.ConvertColorToHex()
                });
            }
            // The stop-accounting flag always comes last, after all code flags.
            if (stopFlag)
            {
                // Example: with codes "autoDTP" and stopFlag true, the list is a yellow "ДТП" flag
                // followed by a light-green "Стоп-учет" flag.
                result.Add(new FlagDto
                {
                    Title = "Стоп-учет",
                    Color = Color.LightGreen.ConvertColorToHex()
                });
            }

            // The result is a JSON array of {Title, Color} objects, which is why the calling cells
            // use TableCellTypes.Html.
            return JsonConvert.SerializeObject(result);

        }
        /// <summary>
        /// Рендерю вторую часть таблицы
        /// </summary>
        public TableRowDto RenderCommonTableRowLast(User currentUser, CommonPermitionLevels personalDataAccessLevel,
            IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // The same conversion as in the first part. The module DTO must be non-null, because
            // its BaseObjectId and BaseObjectName are read straight away.
            var contractModule = XLContractModuleHelper.ToModuleDto(obj as DogovorInfo);

            #region TableRow

            // Cells starts empty and is filled in the order below. Nothing is removed or reordered
            // after a cell is added.
            var tableRow = new TableRowDto
            {
                Id = contractModule.BaseObjectId,
                Title = contractModule.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto tableCell = null;

            // The cell type is Text, and its value is the JSON array returned by RenderCirlceCheck
            // for the main codes and stop flag.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.CircleCheck,
                CellType = TableCellTypes.Text,
                Value = RenderCirlceCheck(contractModule.CircleCheckInfo_Codes, contractModule.CircleCheckInfo_StopFlag),
            };
            tableRow.Cells.Add(tableCell);

            // The delta column has its own code string and stop flag but goes through the same
            // helper, so the same input rules and flag colours apply.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.CircleCheckDelta,
                CellType = TableCellTypes.Text,
                Value = RenderCirlceCheck(contractModule.CircleCheckInfoDelta_Codes, contractModule.CircleCheckInfoDelta_StopFlag),
            };
            tableRow.Cells.Add(tableCell);

            // Dates at or below MinSystemDate are treated as unset and render empty. The same rule
            // applies to the other dated cells below.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.CircleCheckChangedDateTime,
                CellType = TableCellTypes.Text,
                Value = contractModule.CircleCheckChangedDate > DateTime2.MinSystemDate
                    ? contractModule.CircleCheckChangedDate.ToString(Config.DefaultDateFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);

            // The last circle-check date follows the same rule as the changed date: at or below
            // MinSystemDate it gives an empty cell.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.CircleCheckLastDateTime,
                CellType = TableCellTypes.Text,
                Value = contractModule.CircleCheckLastDate > DateTime2.MinSystemDate
                    ? contractModule.CircleCheckLastDate.ToString(Config.DefaultDateFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.EndContractDatePlanned,
                CellType = TableCellTypes.Text,
                Value = contractModule.EndContractDateSt.ToString(Config.DefaultDateFormat)
            };
            // This date is formatted without the MinSystemDate check used by its neighbours.
            tableRow.Cells.Add(tableCell);

            // An unset reject date renders empty, so only contracts that were actually rejected
            // show a date here.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ContractRejectDate,
                CellType = TableCellTypes.Text,
                Value = contractModule.ContractRejectDate > DateTime2.MinSystemDate
                    ? contractModule.ContractRejectDate.ToString(Config.DefaultDateFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);

            // Uses the same date format and MinSystemDate test as the reject date above.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ContractCarExludeDate,
                CellType = TableCellTypes.Text,
                Value = contractModule.ContractCarExludeDate > DateTime2.MinSystemDate
                    ? contractModule.ContractCarExludeDate.ToString(Config.DefaultDateFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);
            // The court start date follows the same empty-when-unset rule as the other dated cells
            // in this part.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ContractCourtBeginDate,
                CellType = TableCellTypes.Text,
                Value = contractModule.ContractCourtBeginDate > DateTime2.MinSystemDate
                    ? contractModule.ContractCourtBeginDate.ToString(Config.DefaultDateFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);

            // The central bank code is copied as is. A null value leaves the cell value null
            // rather than empty.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.CbCode,
                CellType = TableCellTypes.Text,
                Value = contractModule.CBRFUniqueId
            };
            tableRow.Cells.Add(tableCell);

            // Uses the medium time format, so the time is shown as well as the date.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.LastChangeTimeBeforeActualizationContract,
                CellType = TableCellTypes.Text,
                Value = contractModule.LastChangeTimeBeforeActualizationContract > DateTime2.MinSystemDate
                    ? contractModule.LastChangeTimeBeforeActualizationContract.ToString(Config.DefaultTimeMediumFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);

            // The text depends only on IsEmptyAttorney: true gives "Нет" and false gives "Да".
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.IsEmptyAttorney,
                CellType = TableCellTypes.Text,
                Value = contractModule.IsEmptyAttorney ? "Нет" : "Да",
            };
            tableRow.Cells.Add(tableCell);


            // ProductInfo must be non-null here, because ToString is called on it directly. The
            // cell shows whatever that ToString returns.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ProductList,
                CellType = TableCellTypes.Text,
                Value = contractModule.ProductInfo.ToString()
            };

            tableRow.Cells.Add(tableCell);
            // The tariff length is written with its plain ToString, with no fixed number of
            // decimals.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.TarifLen,
                CellType = TableCellTypes.Text,
                Value = contractModule.TarifLen.ToString()
            };

            tableRow.Cells.Add(tableCell);

            // This cell, keyed by TotalMonth, takes the PSK value and writes it with plain
            // ToString, not with the "F2" format used for the rates below.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.TotalMonth,
                CellType = TableCellTypes.Text,
                Value = contractModule.PSK.ToString()
            };

            tableRow.Cells.Add(tableCell);

            // The parent contract id is written with ToString and without any check for an unset
            // value, so whatever it holds is printed.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ParentId,
                CellType = TableCellTypes.Text,
                Value = contractModule.ParentContractId.ToString()
            };

            tableRow.Cells.Add(tableCell);

            // The property owner's full name is copied as is. A null name leaves the cell value
            // null.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.PropertyOwner,
                CellType = TableCellTypes.Text,
                Value = contractModule.PropertyOwnerFio
            };

            tableRow.Cells.Add(tableCell);
            // Names are joined with a comma and a space, so guarantors "A" and "B" give "A, B". A
            // null list and an empty list both give an empty string.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.GuarantorsList,
                CellType = TableCellTypes.Text,
                Value = contractModule.Guarantors != null ? String.Join(", ", contractModule.Guarantors) : ""
            };

            tableRow.Cells.Add(tableCell);

            // The total months value is written with plain ToString, like the tariff length above.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.TotalMonthsLong,
                CellType = TableCellTypes.Text,
                Value = contractModule.TotalMonths.ToString()
            };

            tableRow.Cells.Add(tableCell);

            // "F2" always gives two decimals, for example 12.5 becomes "12.50". The decimal
            // separator follows the current culture.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.TarifPercent,
                CellType = TableCellTypes.Text,
                Value = contractModule.TarifPercent.ToString("F2")
            };

            tableRow.Cells.Add(tableCell);

            // The discount rate uses "F2" like the tariff percent above, so 7 becomes "7.00" with
            // the culture's decimal separator.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.DiscountRate,
                CellType = TableCellTypes.Text,
                Value = contractModule.DiscountRate.ToString("F2")
            };

            tableRow.Cells.Add(tableCell);

            // The three DR sums also use "F2", which adds no thousands grouping: 1500 becomes
            // "1500.00".
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.DRCurrentActivBeginSum,
                CellType = TableCellTypes.Text,
                Value = contractModule.DRCurrentActivBeginSumSt.ToString("F2")
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.DRCurrentActivEndSum,
                CellType = TableCellTypes.Text,
                Value = contractModule.DRCurrentActivEndSumSt.ToString("F2")
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.DRCurrentPercentProfitSum,
                CellType = TableCellTypes.Text,
                Value = contractModule.DRCurrentPercentProfitSumSt.ToString("F2")
            };

            tableRow.Cells.Add(tableCell);

            // The attribute cells use literal ids copied from GetLastCommonSettings instead of
            // DogovorIndividualSettingsKeys, so a changed id must be changed in both places. By
            // id, "Атрибут 1" shows CollateralField2, "Атрибут 2" shows CollateralField3 and
            // "Атрибут 3" shows CollateralField1.
            tableCell = new TableCellDto
            {
                ColumnId = "F0D6E22D-B698-4F24-BBF8-798FD8F4CAB4",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralField2
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "0F3F821C-C794-4E75-BE00-018364CEE263",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralField3
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "14650536-c7b5-46fd-9d49-aae1d8554439",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralField1
            };
            tableRow.Cells.Add(tableCell);

            // The ids of "Атрибут 6", "Атрибут 7" and "Атрибут 8" map to CollateralField6,
            // CollateralField7 and CollateralField8, in that order.
            tableCell = new TableCellDto
            {
                ColumnId = "0ec5eba8-b985-4de0-a5b5-340a2dfcc0d1",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralField6
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "5d78654c-87d2-4955-ae74-11b35ca01aad",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralField7
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "cfec4939-9ea7-4b97-9969-77275b1bc148",
                CellType = TableCellTypes.Text,
                Value = contractModule.CollateralField8
            };
            tableRow.Cells.Add(tableCell);

            // The three "Доп. Атрибут" columns take SubAttr1 to SubAttr3, each copied without
            // formatting.
            tableCell = new TableCellDto
            {
                ColumnId = "2b532fb7-071c-498a-a5e2-f46b065b19c5",
                CellType = TableCellTypes.Text,
                Value = contractModule.SubAttr1
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "0d286291-9c2d-4a92-b59f-3fdbebe4085e",
                CellType = TableCellTypes.Text,
                Value = contractModule.SubAttr2
            };
            tableRow.Cells.Add(tableCell);
            tableCell = new TableCellDto
            {
                ColumnId = "22f73c18-698f-4096-8f0a-bf82982f113b",
                CellType = TableCellTypes.Text,
                Value = contractModule.SubAttr3
            };
            tableRow.Cells.Add(tableCell);
            // These ten cells fill the columns whose titles come from InterafaceSettings.
            // CustomAttribute1 to CustomAttribute10 follow the same order as their ids in the
            // settings list.
            tableCell = new TableCellDto
            {
                ColumnId = "34E0F62E-60D4-482A-A7D9-52A8B0847517",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute1
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "D0F23A91-1E28-4DA2-A6FC-B410E6D7B576",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute2
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "36709D2B-F358-4F9C-8E82-17E1AD7FFE40",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute3
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "D6AE0F8F-F0FA-4DF5-A7F3-BAADC8A7FD0D",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute4
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "B5D5DD3A-6B2B-4939-A90B-7389C95B4680",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute5
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "F28A13EB-8E0B-4448-A045-4827C4F3BCB1",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute6
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "E053D0A5-7A75-4DA9-83C7-286906953FCC",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute7
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "AA17AD02-0892-4A52-84A0-43A54FF17E9D",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute8
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "4FEE7B7D-1C60-4DFC-B2FF-46C79DF078FE",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute9
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = "B6963968-8D4D-4D84-8CF9-CF147C07DB06",
                CellType = TableCellTypes.Text,
                Value = contractModule.CustomAttribute10
            };
            tableRow.Cells.Add(tableCell);         

            // The name of the manager who opened the contract is copied from the module DTO, with
            // no fallback for a missing name.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.OpenedContractManager,
                CellType = TableCellTypes.Text,
                Value = contractModule.OpenedContractManagerName
            };

            tableRow.Cells.Add(tableCell);

            // The manager who signed the opening is a separate name from the opening manager above
            // and fills its own column.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.SignOpenContractManager,
                CellType = TableCellTypes.Text,
                Value = contractModule.SignOpenContractManagerName
            };

            tableRow.Cells.Add(tableCell);
            // The three KPI manager columns each take one name field, numbered 1 to 3 in the same
            // order as their settings entries.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.KPIManager1,
                CellType = TableCellTypes.Text,
                Value = contractModule.KPIManagerName_1

            };
            tableRow.Cells.Add(tableCell);
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.KPIManager2,
                CellType = TableCellTypes.Text,
                Value = contractModule.KPIManagerName_2
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.KPIManager3,
                CellType = TableCellTypes.Text,
                Value = contractModule.KPIManagerName_3
            };

            tableRow.Cells.Add(tableCell);


            // The source column is keyed by its literal id from the settings list, like the
            // attribute columns.
            tableCell = new TableCellDto
            {
                ColumnId = "16df57b4-b57c-4f1b-be57-63082854b109",
                CellType = TableCellTypes.Text,
                Value = contractModule.ContractSource
            };
            tableRow.Cells.Add(tableCell);

            // The request's current result and its detail come from two separate string fields.
            // They are copied without formatting.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.WorkingState,
                CellType = TableCellTypes.Text,
                Value = contractModule.RequestWorkingState,
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.RefuseState,
                CellType = TableCellTypes.Text,
                Value = contractModule.RequestRefuseState,
            };
            tableRow.Cells.Add(tableCell);

            // StateString is already text, so no view-representation conversion is applied to the
            // status.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.State,
                CellType = TableCellTypes.Text,
                Value = contractModule.StateString
            };

            tableRow.Cells.Add(tableCell);

            // RenderFlags both returns the cell text and assigns the userFlags out parameter for
            // the caller.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.FlagsContract,
                CellType = TableCellTypes.Text,
                Value = RenderFlags(currentUser, "RequestsModule", contractModule.Flags, out userFlags),
            };
            tableRow.Cells.Add(tableCell);

            // This cell sets neither ColumnId nor CellType, so both keep the defaults of
            // TableCellDto. Only its empty Value is given.
            tableCell = new TableCellDto
            {
                Value = ""
            };
            tableRow.Cells.Add(tableCell);

            // Legal status, loyalty status and gender are turned into text through
            // ToBaseViewRepresentation, the same helper used for the collateral type.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientLegalStatus,
                CellType = TableCellTypes.Text,
                Value = contractModule.ClientLegalStatus.ToBaseViewRepresentation()
            };

            tableRow.Cells.Add(tableCell);
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientLoyalStatus,
                CellType = TableCellTypes.Text,
                Value = contractModule.ClientLoyaltyStatus.ToBaseViewRepresentation()
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientGender,
                CellType = TableCellTypes.Text,
                Value = contractModule.ClientGender.ToBaseViewRepresentation()
            };

            tableRow.Cells.Add(tableCell);

            // The birthday is formatted directly with DefaultDateFormat. The age cell further down
            // reads the same ClientBirthday value.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientBirthday,
                CellType = TableCellTypes.Text,
                Value = contractModule.ClientBirthday.ToString(Config.DefaultDateFormat)
            };
            tableRow.Cells.Add(tableCell);
            // Each personal-data cell goes through RenderPersonalData with the caller's access
            // level. When ClientDto is null, the no-read-access HTML is passed as the value.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientINN,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.Inn ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);
            // This is the only personal-data cell typed Passport. Its sibling cells use Text.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientDocument,
                CellType = TableCellTypes.Passport,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.SeriesNumberPassport ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientPassport,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.PassportMainData ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);

            // The null-coalescing test applies per property, so a client whose single property is
            // null also passes the no-access HTML into RenderPersonalData for that cell.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientPasportRegAddress,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.RegistrationAddress ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientRegisterCity,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.RegistrationCity ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientPasportLeavingAddress,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.LeavingAddress ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientLeavingCity,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                    contractModule.ClientDto?.LeavingCity ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientBirthdayPlace,
                CellType = TableCellTypes.Text,
                Value = RenderPersonalData(personalDataAccessLevel, PersonalDataOpenLevel,
                contractModule.ClientDto?.BirthdayPlace ?? PersonalDataUtils.NoReadAccessNotificationsHtml)
            };

            tableRow.Cells.Add(tableCell);
            // Age is the difference of calendar years only. For example, a birthday in December
            // 2000 shows 24 throughout 2024, even before the birthday.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientAge,
                CellType = TableCellTypes.Text,
                Value = (DateTime.Now.Year - contractModule.ClientBirthday.Year).ToString(),
            };

            tableRow.Cells.Add(tableCell);

            // Shows nothing when there is no client. Otherwise a null balance is formatted as 0.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ClientAccount,
                CellType = TableCellTypes.Text,
                Value = contractModule.ClientDto == null ? ""
                    : (contractModule.ClientDto?.ClientAccountBalanceSumSt ?? 0M).FormatSumm()
            };

            tableRow.Cells.Add(tableCell);

            // Both tape cells call ToString on the comment text, so that text must be non-null
            // when the row is rendered.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.EventTapeZeroLevel,
                CellType = TableCellTypes.Text,
                Value = contractModule.LastEventTapeCommentText.ToString()
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.EventTapeZeroLevelType,
                CellType = TableCellTypes.Text,
                Value = contractModule.LastEventTapeCommentText_1.ToString()
            };

            tableRow.Cells.Add(tableCell);

            // Example: two observer states A and B give "A,B", while a contract with no observer
            // states gives an empty cell.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.Observer,
                CellType = TableCellTypes.Text,
                Value = RenderObserverValue(contractModule)
            };

            tableRow.Cells.Add(tableCell);

            // The observer identifier list is copied as the module DTO already formats it.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ObserverList,
                CellType = TableCellTypes.Text,
                Value = contractModule.ObserverListIdentifiers
            };

            tableRow.Cells.Add(tableCell);
            // Observer times are converted to local time. Last activity uses the medium time
            // format, while the state-change columns show the date only.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ObserverLastActiveTime,
                CellType = TableCellTypes.Text,
                Value = contractModule.ObserverLastActiveTime > DateTime2.MinSystemDate
                ? contractModule.ObserverLastActiveTime.ToLocalTime().ToString(Config.DefaultTimeMediumFormat)
                    : ""
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ObserverStateLastChangeTime,
                CellType = TableCellTypes.Text,
                Value = contractModule.ObserverStateLastChangeTime > DateTime2.MinSystemDate
                ? contractModule.ObserverStateLastChangeTime.ToLocalTime().ToString(Config.DefaultDateFormat)
                    : ""
            };

            tableRow.Cells.Add(tableCell);
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ObserverOnStateLastChangeTime,
                CellType = TableCellTypes.Text,
                Value = contractModule.ObserverOnStateLastChangeTime > DateTime2.MinSystemDate
                ? contractModule.ObserverOnStateLastChangeTime.ToLocalTime().ToString(Config.DefaultDateFormat)
                    : ""
            };

            tableRow.Cells.Add(tableCell);

            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ObserverOffStateLastChangeTime,
                CellType = TableCellTypes.Text,
                Value = contractModule.ObserverOffStateLastChangeTime > DateTime2.MinSystemDate
                ? contractModule.ObserverOffStateLastChangeTime.ToLocalTime().ToString(Config.DefaultDateFormat)
                    : ""
            };

            tableRow.Cells.Add(tableCell);
            // The cell is created without a value. The switch below always assigns both Value and
            // BackColor before the cell is added.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.OutOfUsingTerritory,
                CellType = TableCellTypes.Text,
             };
            // Each territory state maps to a fixed label and AlterColors background. Any value not
            // listed gets an empty label on the Disabled colour.
            switch (contractModule.OutOfUsingTerritory)
            {
                // "В зоне" is shown on the AlterColors Success background.
                case ObserverLocationUsingTerritory.Inside:
                    tableCell.Value = "В зоне";
                    tableCell.BackColor = AlterColors.Success.ConvertColorToHex();
                    break;
                case ObserverLocationUsingTerritory.LastTimeInside:
                    tableCell.Value = "Был в зоне";
                    tableCell.BackColor = AlterColors.CurrentItem.ConvertColorToHex();
                    break;
                case ObserverLocationUsingTerritory.Outside:
                    tableCell.Value = "За зоной";
                    tableCell.BackColor = AlterColors.Danger.ConvertColorToHex();
                    break;
                case ObserverLocationUsingTerritory.LastTimeOutside:
                    tableCell.Value = "Был за зоной";
                    tableCell.BackColor = AlterColors.Warning.ConvertColorToHex();
                    break;
                case ObserverLocationUsingTerritory.Inappropriate:
                    tableCell.Value = "Неизвестно";
                    tableCell.BackColor = AlterColors.Normal.ConvertColorToHex();
                    break;
                default:
                    tableCell.Value = string.Empty;
                    tableCell.BackColor = AlterColors.Disabled.ConvertColorToHex();
                    break;
            }
            tableRow.Cells.Add(tableCell);

            // Any positive AccountsReceivableId counts as yes: 5 gives "Да", while 0 or a negative
            // id gives "Нет".
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.AccountsReceivableId,
                CellType = TableCellTypes.Text,
                Value = contractModule.AccountsReceivableId > 0 ? "Да" : "Нет"
            };
            tableRow.Cells.Add(tableCell);
            // The current payment uses "F2", so 2500 becomes "2500.00" with the culture's decimal
            // separator.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.ContractCurrentPaymentSt,
                CellType = TableCellTypes.Text,
                Value = contractModule.ContractCurrentPaymentSt.ToString("F2")
            };
            tableRow.Cells.Add(tableCell);
            // The recalculation date shows the date only and is empty when it is at or below
            // MinSystemDate.
            tableCell = new TableCellDto
            {
                ColumnId = DogovorIndividualSettingsKeys.UpdateContractStateDate,
                CellType = TableCellTypes.Text,
                Value = contractModule.UpdateContractStateDate > DateTime2.MinSystemDate
                    ? contractModule.UpdateContractStateDate.ToString(Config.DefaultDateFormat)
                    : ""
            };
            tableRow.Cells.Add(tableCell);
            #endregion

            // userFlags was assigned by RenderFlags while building the flags cell, so the out
            // parameter is already set when the row is returned.
            return tableRow;
        }

        /// <summary>
        /// Returns an empty string for a null contract and for null or empty observer states.
        /// Otherwise the states are joined with commas and no spaces.
        /// </summary>
        private static string RenderObserverValue(XLContractModuleDto contract)
        {
            if (contract == null)
            {
                return "";
            }
            if (contract.ObserverStates == null)
            {
                return "";
            }
            if (contract.ObserverStates.Count == 0)
            {
                return "";
            }
            // Each state is turned into text with its own ToString, keeping the order of
            // ObserverStates.
            var data = contract.ObserverStates.Select(x => x.State.ToString());
            // Joins with a comma and no space, unlike the guarantor list, which uses ", ".
            return string.Join(",", data);
        }

        /// <summary>
        /// Apart from FieldType, this builds the same field as GetContractDocTypeCombo. The two
        /// optional flags add the extra packs at the end of the list.
        /// </summary>
        public FilterFieldDto GetContractDocTypeCheckedList

            (string fieldId, string fieldTitle, bool addKomissia = false, bool addBuyauto = false)
        {
            // FieldTitle and FieldId are taken straight from the arguments. Values are filled by
            // the shared helper below.
            var field = new FilterFieldDto
            {
                FieldTitle = fieldTitle,
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = fieldId
            };
            // Fills Values and DefaultValue, so the checked-list and combo versions offer
            // identical choices.
            GetContractDocTypeValues(field, addKomissia, addBuyauto);

            return field;
        }

        /// <summary>
        /// Unlike the checked-list version, this builder is static, and it uses
        /// FilterFieldTypes.Combobox.
        /// </summary>
        public static FilterFieldDto GetContractDocTypeCombo

            (string fieldId, string fieldTitle, bool addKomissia = false, bool addBuyauto = false)
        {
            // The same fields are set as in the checked-list builder, so only FieldType tells the
            // two results apart.
            var field = new FilterFieldDto
            {
                FieldTitle = fieldTitle,
                FieldId = fieldId,
                FieldType = FilterFieldTypes.Combobox
            };
            GetContractDocTypeValues(field, addKomissia, addBuyauto);

            return field;
        }

        /// <summary>
        /// Assigns a new Values list, so any values already on the field are replaced rather than
        /// added to.
        /// </summary>
        private static void GetContractDocTypeValues(FilterFieldDto field, bool addKomissia = false, bool addBuyauto = false)
        {
            // "-1" is always the first choice and means no restriction. DefaultValue is set to the
            // same "-1" at the end, so the two must stay in step.
            field.Values = new List<FilterFieldValueDto>
            {
                new FilterFieldValueDto
                {
                    Value = "-1",
                    Title = "Неважно"
                }
            };
            // A pack with a null alias is offered with an empty string as its value.
            foreach (var pack in DocumentUtils.GetZalogTypes())
            {
                // Collateral packs keep the order returned by DocumentUtils.GetZalogTypes, placed
                // after "Неважно".
                field.Values.Add(new FilterFieldValueDto
                {
                    Value = pack.Alias ?? "",
                    Title = pack.Title
                });
            }
            // The komissia and buyauto packs are added only on request, and always after the
            // collateral types, in that order.
            if (addKomissia)
            {
                // GetPackByAlias is called once for Alias and once for Title. The pack itself must
                // be non-null, since only its properties are null-checked.
                field.Values.Add(new FilterFieldValueDto
                {
                    Value = DocumentsFactory.GetPackByAlias("komissia").Alias ?? "",
                    Title = DocumentsFactory.GetPackByAlias("komissia").Title ?? ""
                });
            }
            if (addBuyauto)
            {
                // The buyauto pack follows the same pattern and comes after komissia when both
                // flags are true.
                field.Values.Add(new FilterFieldValueDto
                {
                    Value = DocumentsFactory.GetPackByAlias("buyauto").Alias ?? "",
                    Title = DocumentsFactory.GetPackByAlias("buyauto").Title ?? ""
                });
            }            
            field.DefaultValue = "-1";
        }

        public static FilterFieldDto GetContractTypeCombo

            (string fieldId, string fieldTitle)
        {
            // Although named Combo, this field is built as a checked list.
            var field = new FilterFieldDto
            {
                FieldId = fieldId,
                FieldTitle = fieldTitle,
                FieldType = FilterFieldTypes.CheckedList,
                Values = new List<FilterFieldValueDto>()
            };
            // "-1" comes first, matching the DefaultValue set at the end of this method.
            field.Values.Add(new FilterFieldValueDto
            {
                Value = "-1",
                Title = "Неважно"
            });
            // Each value is the enum's integer as text, and its title is the enum's view
            // representation. The order of the entries is the order shown to the user.
            field.Values.Add(new FilterFieldValueDto
            {
                Value = ((int)DogovorFamily.Loan).ToString(),
                Title = DogovorFamily.Loan.ToBaseViewRepresentation()
            });
            field.Values.Add(new FilterFieldValueDto
            {
                Value = ((int)DogovorFamily.Registration).ToString(),
                Title = DogovorFamily.Registration.ToBaseViewRepresentation()
            });
            field.Values.Add(new FilterFieldValueDto
            {
                Value = ((int)DogovorFamily.Invest).ToString(),
                Title = DogovorFamily.Invest.ToBaseViewRepresentation()
            });
            field.Values.Add(new FilterFieldValueDto
            {
                Value = ((int)DogovorFamily.Purchase).ToString(),
                Title = DogovorFamily.Purchase.ToBaseViewRepresentation()
            });
            field.Values.Add(new FilterFieldValueDto
            {
                Value = ((int) DogovorFamily.KpNoIndecs).ToString(),
                Title = DogovorFamily.KpNoIndecs.ToBaseViewRepresentation()
            });            
            // Lease is the last of the six families offered here.
            field.Values.Add(new FilterFieldValueDto
            {
                Value = ((int)DogovorFamily.Lease).ToString(),
                Title = DogovorFamily.Lease.ToBaseViewRepresentation()
            });
            // The default "-1" selects the "Неважно" entry added first.
            field.DefaultValue = "-1";

            // A choice is sent as the integer of a DogovorFamily in text form. Choosing Invest,
            // for example, gives ((int)DogovorFamily.Invest).ToString(). Only the six families
            // listed above can be picked.
            return field;
        }
    }
}
