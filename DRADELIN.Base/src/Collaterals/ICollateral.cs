using System.Data;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Images.Dom;


namespace DRADELIN.Base.Collaterals
{
    /// <summary>
    /// Элемент обеспечения (залог).
    /// </summary>
    public interface ICollateral
    {
        /// <summary>
        /// Identifier of the collateral.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Тип залога
        /// </summary>
        CollateralTypes CollateralType { get; set; }

        /// <summary>
        /// Состояние залога
        /// </summary>
        CollateralStates CollateralState { get; set; }

        /// <summary>
        /// Клиент, у которого в текущий момент находится Залоговый прдемет
        /// </summary>
        ClientInfo Client { get; set; }

        /// <summary>
        /// Same as Client, but loaded within the given transaction.
        /// </summary>
        ClientInfo GetClient(IDbTransaction transaction);

        /// <summary>
        /// Собственник (клиент), которому принадлежит т/с
        /// </summary>
        ClientInfo Owner { get; set; }

        /// <summary>
        /// Same as Owner, but loaded within the given transaction.
        /// </summary>
        ClientInfo GetOwner(IDbTransaction transaction);

        /// <summary>
        /// Contract under which the collateral was taken in. With no transaction given, the read
        /// runs outside any transaction.
        /// </summary>
        BaseDogovor GetInContract(IDbTransaction transaction = null);
        /// <summary>
        /// Contract under which the collateral was released.
        /// </summary>
        BaseDogovor GetOutContract(IDbTransaction transaction = null);

        /// <summary>
        /// Valuation amount of the collateral.
        /// </summary>
        double EvaluationValue { get; set; }
        /// <summary>
        /// Комментарий
        /// </summary>
        string CommonDescription { get; set; }

        /// <summary>
        /// Контейнер для изображений, связанных с данным объектом
        /// </summary>
        XImagesContainer Images { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Generic display fields whose meaning depends on the collateral type. Field 5 is numeric,
        /// the rest are text.
        /// </summary>
        string MainField1 { get; }
        string MainField2 { get; }
        string MainField3 { get; }
        string MainField4 { get; }
        long MainField5 { get; }
        string MainField6 { get; }
        string MainField7 { get; }
        string MainField8 { get; }

        /// <summary>
        /// Number of the related contract, as text.
        /// </summary>
        string ContractNumberProperty { get; }
    }

    /// <summary>
    /// Залог с типизированными данными конкретного вида (ConcreteData).
    /// </summary>
    public interface ICollateral<T> : ICollateral, DRADELIN.Base.Common.Utils.Containers.IContainer<T>
    {
    }
}
