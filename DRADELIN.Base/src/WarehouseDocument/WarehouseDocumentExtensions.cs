/*
 * Turns warehouse document values into display text and transfer objects. ToBaseViewRepresentation
 * maps a document type to a fixed title, and three ToJObject overloads copy a document, a plain
 * table line or a transfer line into new transfer objects field by field. The methods share no
 * state, and each call builds a fresh object, so they can be called in any order. Both line
 * overloads return the same JObjectWarehouseDocumentTablePart type, so a reader tells a plain line
 * from a transfer line by which warehouse and document fields are filled.
 */
using System;
using DRADELIN.Base.WarehouseDocument.JObjects;

namespace DRADELIN.Base.WarehouseDocument
{
    /// <summary>
    /// Every method is an extension method, so callers invoke them directly on documents, lines and
    /// document types.
    /// </summary>
    public static class WarehouseDocumentExtensions
    {
        /// <summary>
        /// Gives the display title for each known type; any other value shows its enum name or
        /// number.
        /// </summary>
        public static string ToBaseViewRepresentation(this WarehouseDocumentType documentType)
        {
            // A document type added to the enum needs its own case here, or views show its raw
            // name instead of a title.
            switch (documentType)
            {
                case WarehouseDocumentType.Admission:
                    return "Поступление";
                case WarehouseDocumentType.Moving:
                    return "Перемещение";
                case WarehouseDocumentType.Writeoff:
                    return "Списание";
                case WarehouseDocumentType.Selling:
                    return "Реализация";
                default:
                    // The interpolation calls the enum's ToString, which gives the member name for
                    // defined values and the number otherwise.
                    return $"{documentType}";

            }
        }

        /// <summary>
        /// Copies the document into a plain transfer object; a null document gives null.
        /// </summary>
        public static JObjectWarehouseDocument ToJObject(this WarehouseDocument document)
        {
            // The null check lets callers convert lists that may hold nulls without guarding each
            // element.
            if (document == null)
                return null;

            // DocumentTypeTitle is copied as stored on the document, not recomputed through
            // ToBaseViewRepresentation. A field added to both classes must also be added here, or
            // it is lost in transfer.
            return new JObjectWarehouseDocument()
            {
                Id = document.Id,
                BaseObjectType = document.BaseObjectType,
                BaseObjectName = document.BaseObjectName,
                DocumentType = document.DocumentType,
                DocumentTypeTitle = document.DocumentTypeTitle,
                AccountingDate = document.AccountingDate,
                Sum = document.Sum,
                DogovorClientId = document.DogovorClientId,
                DogovorClientFio = document.DogovorClientFio,
                DogovorAuthorId = document.DogovorAuthorId,
                DogovorAuthorFio = document.DogovorAuthorFio,
                Number = document.Number,
                ContractId = document.ContractId,
                ContractNumber = document.ContractNumber,
                IsAutoGen = document.IsAutoGen,
                RelativeObjectId = document.RelativeObjectId,
                RelativeObjectType = document.RelativeObjectType,
                RelativeObjectName = document.RelativeObjectName
            };
        }

        /// <summary>
        /// For a plain line, the single warehouse is mapped to the destination fields of the
        /// transfer object.
        /// </summary>
        public static JObjectWarehouseDocumentTablePart ToJObject(this WarehouseDocumentTablePart tablePart)
        {
            if (tablePart == null)
                return null;

            // Price and Sum are copied for plain lines. The source warehouse, DocumentId and
            // DocumentType keep their default values.
            return new JObjectWarehouseDocumentTablePart()
            {
                Id = tablePart.Id,
                BaseObjectType = tablePart.BaseObjectType,
                BaseObjectName = tablePart.BaseObjectName,
                NomenclatureId = tablePart.NomenclatureId,
                NomenclatureTitle = tablePart.NomenclatureTitle,
                AccountingDate = tablePart.AccountingDate,
                Count = tablePart.Count,
                Price = tablePart.Price,
                Sum = tablePart.Sum,
                VendorCode = tablePart.VendorCode,
                WarehouseDestiantionId = tablePart.WarehouseId,
                WarehouseDestinationTitle = tablePart.WarehouseTitle
            };
        }

        /// <summary>
        /// Transfer lines fill both source and destination; DocumentId and DocumentType are set
        /// only here.
        /// </summary>
        public static JObjectWarehouseDocumentTablePart ToJObject(this WarehouseDocumentTablePartMove tablePart)
        {
            if (tablePart == null)
                return null;

            // Price and Sum are not set, so transfer lines carry default values for them.
            // AccountingDate is read from the line's AccountDate property.
            return new JObjectWarehouseDocumentTablePart()
            {
                Id = tablePart.Id,
                BaseObjectType = tablePart.BaseObjectType,
                BaseObjectName = tablePart.BaseObjectName,
                NomenclatureId = tablePart.NomenclatureId,
                NomenclatureTitle = tablePart.NomenclatureTitle,
                AccountingDate = tablePart.AccountDate,
                Count = tablePart.Count,
                VendorCode = tablePart.VendorCode,
                WarehouseSourceId = tablePart.WarehouseSourceId,
                WarehouseSourceTitle = tablePart.WarehouseSourceTitle,
                DocumentId = tablePart.DocumentId,
                DocumentType = tablePart.DocumentType,
                WarehouseDestiantionId = tablePart.WarehouseDestiantionId,
                WarehouseDestinationTitle = tablePart.WarehouseDestinationTitle
            };
        }
    }
}
