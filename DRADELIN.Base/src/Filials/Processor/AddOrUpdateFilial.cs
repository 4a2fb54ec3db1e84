/*
 * Saves a filial described by a FilialDTO inside the caller's transaction. A DTO id of zero or
 * below creates a new top-level group in the user catalog plus a child office-staff group, then
 * reloads the top group in full and wraps it; a positive id loads the existing group instead. The
 * DTO fields are then copied onto the Filial and saved, the FilialsBuffer entry is added or
 * replaced, a default operations exchange is created only for a new filial, and the final id is
 * written back into the DTO.
 */
using System;
using System.Data;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Filials.Processor
{
    public class AddOrUpdateFilial
    {
        public static void Execute(FilialDTO filialDto, [NotNull] IDbTransaction transaction)
        {
            // Both arguments are required; a null for either throws NullReferenceException before
            // any database work.
            if (transaction == null)
            {
                throw new NullReferenceException("не задана транзакция для выполненения операции");
            }

            if (filialDto == null)
            {
                throw new NullReferenceException("не задан объект данных для выполнения операции");
            }

            Filial filialObject = null;
            bool newItem = false;

            // The DTO id picks the branch: 0 or -1 inserts new groups, while 42 loads group 42.
            if (filialDto.ID <= 0)
            {
                Tortalor.Aquilon2.Core.Group filialGroup = new Tortalor.Aquilon2.Core.Group(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.UserCatalog);
                filialGroup.Title = filialDto.Title;
                filialGroup.ParentId = 0;
                // The id assigned by this insert becomes the parent of the office group, so a
                // missing or non-positive id aborts here.
                if (filialGroup.InsertIdentity(transaction) == null || filialGroup.ID <= 0)
                {
                    throw new Exception("не удалось добавить основную группу филиала");
                }

                // Создаем офисную группу
                Tortalor.Aquilon2.Core.Group officeGroup = new Tortalor.Aquilon2.Core.Group(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.UserCatalog);
                officeGroup.Title = "Офисные сотрудники";
                officeGroup.ParentId = filialGroup.ID;
                if (officeGroup.InsertIdentity(transaction) == null)
                {
                    throw new Exception("не удалось добавить дочернюю группу филиала");
                }

                // The group is rebuilt from its id and selected with full loading, so the Filial
                // wraps the stored record rather than the object used for the insert.
                filialGroup = new Tortalor.Aquilon2.Core.Group(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.UserCatalog, filialGroup.ID);
                filialGroup = filialGroup.Select(Tortalor.Aquilon2.Core.LoadingType.Full, transaction) as Tortalor.Aquilon2.Core.Group;
                if (filialGroup == null)
                {
                    throw new Exception("не удалось выбрать группу филиала");
                }


                filialObject = new Filial(filialGroup);
                newItem = true;
            }
            else
            {
                Tortalor.Aquilon2.Core.Group filialGroup = new Tortalor.Aquilon2.Core.Group(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.UserCatalog, filialDto.ID);
                // A null from the full select throws, so an unknown id never reaches the update.
                filialGroup = filialGroup.Select(Tortalor.Aquilon2.Core.LoadingType.Full, transaction) as Tortalor.Aquilon2.Core.Group;
                if (filialGroup == null)
                {
                    throw new Exception("не удалось выбрать группу филиала");
                }

                filialObject = new Filial(filialGroup);
            }

            if (filialObject == null)
            {
                throw new Exception("не удалось инициализировать объект филиала");
            }

            filialObject.Title = filialDto.Title;
            filialObject.City = filialDto.City;
            filialObject.StructName = filialDto.StructName;
            filialObject.FilialRegionName = filialDto.FilialRegionName;
            filialObject.Address = filialDto.Address;
            filialObject.StorageAddress = filialDto.StorageAddress;
            filialObject.Phone = filialDto.Phone;
            filialObject.AlterPhone = filialDto.AlterPhone;
            filialObject.Site = filialDto.Site;
            filialObject.FilialPrefix = filialDto.FilialPrefix;
            filialObject.AdditionalSettings = filialDto.AdditionalSettings;


            // All fields are written in one Update; a failure throws before the buffer is touched.
            if (!filialObject.Update(transaction))
            {
                throw new Exception("ошибка обновления филиала в базе данных");
            }

            // The buffer is refreshed only after a successful save, so it holds the object that
            // was just saved.
            if (!Config.FilialsBuffer.ContainsKey(filialObject.ID))
            {
                Config.FilialsBuffer.Add(filialObject.ID, filialObject);
            }
            else
            {
                Config.FilialsBuffer[filialObject.ID] = filialObject;
            }

            if (newItem)
            {
                OperationsExchangeItemsFactory oefac = new OperationsExchangeItemsFactory();
                // Runs in the same transaction, after the filial has its id.
                oefac.CreateDefaultExchangeForFilial(filialObject.ID, OperationsExchangeTypes.Operations, transaction);
            }

            // Writing the id back lets the caller learn the id of a newly created filial.
            filialDto.ID = filialObject.ID;
        }
    }
}
