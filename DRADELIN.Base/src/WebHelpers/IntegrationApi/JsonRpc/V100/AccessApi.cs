/*
 * Checks whether the calling user may add, modify, drop or read a base object. A denial is
 * returned as a verdict with a message rather than thrown. Bad input throws before any access
 * check is made. The user's profile supplies the module manager that AccessFactory checks against.
 * Add needs only an object type. The other operations first load the object by type and id,
 * through a factory created for that type.
 */
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Access;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class AccessApi
    {
        public VerifyAccessOutputDto VerifyAccess(VerifyAccessInputDto parameters)
        {
            // Checks run in this order: user, then operation type, then object type. The operation
            // type must be a defined TypeOperation value other than None. ValidateEnum receives
            // the value as a decimal, and its first item is read as the validity flag.
            if (parameters.CurrentUser == null)
            {
                throw new System.UnauthorizedAccessException("пользователь не авторизован");
            }
            else if (!DtoUtils.ValidateEnum<TypeOperation>((decimal)parameters.TypeOperation).Item1 || parameters.TypeOperation == TypeOperation.None)
            {
                throw new System.Exception("некорректно задан тип проверки доступа");
            }
            else if (parameters.InputObject.BaseObjectType == Common.BaseObjects.BaseObjectTypes.None)
            {
                throw new System.Exception("не задан тип базового объекта в параметре InputObject.BaseObjectType");
            }

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            bool result = false;
            string errorMessage = "";

            // Add has no existing object, so only the object type and the accounting time are
            // checked, and BaseObjectId is not read.
            if (parameters.TypeOperation == TypeOperation.Add)
            {
                result = AccessFactory.ReadyToAdd(profile.UserModuleManager, parameters.InputObject.BaseObjectType, parameters.CurrentUser, parameters.AccountingTime, out errorMessage);
            }
            else
            {
                if (parameters.InputObject.BaseObjectId <= 0)
                {
                    throw new System.Exception("не задан код базового объекта в параметре InputObject.BaseObjectId");
                }
                Common.BaseObjects.IBaseObjectFactory factory = new Common.BaseObjects.BaseObjectsFactory().CreateFactory(parameters.InputObject.BaseObjectType, null);
                if (factory == null)
                {
                    throw new System.Exception("не удалось создать фабрику для базового объекта: " + parameters.InputObject.BaseObjectType);
                }
                Common.BaseObjects.Contracts.IBaseObject obj = factory.GetById(parameters.InputObject.BaseObjectId);
                if (obj == null)
                {
                    throw new System.Exception("базовый объект не найден");
                }
                // Modify, Drop and Read pass the loaded object's own BaseObjectDate, and only
                // Modify also takes the request's AccountingTime. Any other defined operation
                // value matches no case and leaves result false.
                switch (parameters.TypeOperation)
                {
                    case TypeOperation.Modify:
                        result = AccessFactory.ReadyToModify(profile.UserModuleManager, obj, parameters.CurrentUser, obj.BaseObjectDate, parameters.AccountingTime, out errorMessage);
                        break;
                    case TypeOperation.Drop:
                        result = AccessFactory.ReadyToDrop(profile.UserModuleManager, obj, parameters.CurrentUser, obj.BaseObjectDate, out errorMessage);
                        break;
                    case TypeOperation.Read:
                        result = AccessFactory.ReadyToRead(profile.UserModuleManager, obj, parameters.CurrentUser, obj.BaseObjectDate, out errorMessage);
                        break;
                }
            }
            // A denial that comes back from AccessFactory without a reason gets a generic
            // insufficient-rights message, so a false result always carries text.
            if (!result && string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = "у вас недостаточно прав для совершения операции";
            }
            return new VerifyAccessOutputDto
            {
                SuccessVerify = result,
                ErrorMessage = errorMessage,
            };
        }

        #region Validation processors
        /// <summary>
        /// Returns the Access-prefixed name of VerifyAccess, the only method of this class on the
        /// list.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>
            {
                "Access.VerifyAccess"
            };
        }
        #endregion
    }
}
