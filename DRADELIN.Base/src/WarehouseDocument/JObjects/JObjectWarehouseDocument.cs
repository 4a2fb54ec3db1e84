/*
 * Carries a warehouse document's header as a flat set of auto-properties with no logic. The groups
 * are the document's main data, the Dogovor client and author, and the account number with its
 * contract and related object.
 */
namespace DRADELIN.Base.WarehouseDocument.JObjects
{
    using System;
    using Common.BaseObjects;



    /// <summary>
    /// Обертка под документ
    /// </summary>
    public class JObjectWarehouseDocument
    {

        #region Основное

        public long Id { get; set; }

        public BaseObjectTypes BaseObjectType { get; set; }

        public string BaseObjectName { get; set; }

        /// <summary>
        /// DocumentType and DocumentTypeTitle are set independently, and nothing here keeps them in
        /// step.
        /// </summary>
        public WarehouseDocumentType DocumentType { get; set; }

        public string DocumentTypeTitle { get; set; }

        public DateTime AccountingDate { get; set; }

        /// <summary>
        /// Sum is stored as given and is not computed from any table parts here.
        /// </summary>
        public double Sum { get; set; }

        
        
        #endregion Основное

        #region Dogovor

        public long DogovorClientId { get; set; }

        public string DogovorClientFio { get; set; }

        public long DogovorAuthorId { get; set; }

        public string DogovorAuthorFio { get; set; }

        #endregion Dogovor

        #region Account

        public string Number { get; set; }

        public long ContractId { get; set; }

        public string ContractNumber { get; set; }

        public long RelativeObjectId { get; set; }

        public string RelativeObjectName { get; set; }

        public BaseObjectTypes RelativeObjectType { get; set; }

        public bool IsAutoGen { get; set; }

        #endregion Account
    }
}
