/*
 * Builds move-document line structures from a warehouse document's ordinary table-part rows,
 * pairing for each nomenclature item a negative-count row at the source warehouse with a
 * positive-count row at the destination. GetListTablePartsDocTypeMove folds all items of a
 * document into numbered structures. GetByIdTablePartsDocTypeMove rebuilds one structure for a
 * single item and also covers write-off and selling documents, whose rows have only a source side.
 * Both query through WarehouseDocumentTablePartFactory with a filter on ParentId.
 */
namespace DRADELIN.Base.WarehouseDocument
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    using OBBELOR.Libs.Services.Tasks;

    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.BaseObjects.Contracts;

    /// <summary>
    /// Фабрика для работы с табличной частью документа типа перемещение
    /// </summary>
    public class WarehouseDocumentTablePartMoveFactory
    {
        /// <summary>
        /// Returns one structure per distinct nomenclature id, in the order the ids first appear,
        /// and an empty list when the document has no rows. Example: rows (item 5, warehouse A, -3)
        /// and (item 5, warehouse B, 3) give one structure with source A, destination B, Count 3
        /// and TablePartFictionId 1.
        /// </summary>
        public List<WarehouseDocumentTablePartMove> GetListTablePartsDocTypeMove(long documentId, IDbTransaction transaction = null)
        {
            List<WarehouseDocumentTablePartMove> result = new List<WarehouseDocumentTablePartMove>();

            WarehouseDocumentTablePartFactory wdTablePartsFactoty = new WarehouseDocumentTablePartFactory();

            var tablePartFilter = wdTablePartsFactoty.CreateFilter();
            tablePartFilter.AdditionalFilter = string.Format("ParentId = {0}", documentId);

            var allTableParts = wdTablePartsFactoty.GetByFilter(tablePartFilter, transaction).ToList();
            if (allTableParts.Count() > 0)
            {
                var nomenclatures = allTableParts.Select(x => x.NomenclatureId).Distinct().ToList();

                int tableNumber = 1;
                foreach (var nomId in nomenclatures)
                {
                    WarehouseDocumentTablePartMove newTablePartStrut = new WarehouseDocumentTablePartMove();

                    // The first negative row is the source and the first positive row is the
                    // destination. Rows with a count of zero match neither, and an item lacking
                    // either side aborts the whole call with an exception.
                    var sourceTablePart = allTableParts.Where(x => x.NomenclatureId == nomId && x.Count < 0).FirstOrDefault();
                    if (sourceTablePart == null)
                    {
                        throw new System.Exception("кол-во позиций списанных со склада источника равно 0, параметр в базе CountNom");
                    }
                    var destinationTablePart = allTableParts.Where(x => x.NomenclatureId == nomId && x.Count > 0).FirstOrDefault();
                    if (destinationTablePart == null)
                    {
                        throw new System.Exception("кол-во позиций списанных со склада приемника равно 0, параметр в базе CountNom");
                    }

                    newTablePartStrut.WarehouseSourceId = sourceTablePart.WarehouseId;
                    newTablePartStrut.WarehouseSourceTitle = sourceTablePart.WarehouseTitle;

                    newTablePartStrut.WarehouseDestiantionId = destinationTablePart.WarehouseId;
                    newTablePartStrut.WarehouseDestinationTitle = destinationTablePart.WarehouseTitle;

                    newTablePartStrut.DocumentId = documentId;
                    // The count comes from the positive destination row, so it is positive here.
                    newTablePartStrut.Count = destinationTablePart.Count;
                    newTablePartStrut.NomenclatureId = destinationTablePart.NomenclatureId;
                    newTablePartStrut.NomenclatureTitle = destinationTablePart.NomenclatureTitle;
                    // TablePartFictionId is a 1-based sequence number within this list, not a
                    // database id.
                    newTablePartStrut.TablePartFictionId = tableNumber;

                    result.Add(newTablePartStrut);
                    tableNumber++;
                }
            }
            return result;
        }

        /// <summary>
        /// Filters by document and nomenclature, then chooses by document type. A move needs
        /// exactly two rows and fills both sides; a write-off or sale needs exactly one row and
        /// fills only the source. Any other type or row count returns null. tablePartId is copied
        /// as given into TablePartFictionId.
        /// </summary>
        public WarehouseDocumentTablePartMove GetByIdTablePartsDocTypeMove(long documentId, long nomencaltureId, long tablePartId, WarehouseDocumentType documentType, IDbTransaction transaction = null)
        {
            WarehouseDocumentTablePartMove result = null;

            WarehouseDocumentTablePartFactory wdTablePartsFactoty = new WarehouseDocumentTablePartFactory();

            var tablePartFilter = wdTablePartsFactoty.CreateFilter();
            tablePartFilter.AdditionalFilter = string.Format("ParentId = {0} AND NomenclatureId = {1}", documentId, nomencaltureId);

            var allTableParts = wdTablePartsFactoty.GetByFilter(tablePartFilter, transaction);

            if ((documentType == WarehouseDocumentType.Moving) && (allTableParts.Count() > 0) && (allTableParts.Count() == 2))
            {

                result = new WarehouseDocumentTablePartMove();
                // First throws InvalidOperationException unless the two rows are one negative and
                // one positive, for example when both are positive.
                var sourceTablePart = allTableParts.Where(x => x.NomenclatureId == nomencaltureId && x.Count < 0).First();
                var destinationTablePart = allTableParts.Where(x => x.NomenclatureId == nomencaltureId && x.Count > 0).First();

                result.WarehouseSourceId = sourceTablePart.WarehouseId;
                result.WarehouseSourceTitle = sourceTablePart.WarehouseTitle;

                result.WarehouseDestiantionId = destinationTablePart.WarehouseId;
                result.WarehouseDestinationTitle = destinationTablePart.WarehouseTitle;

                result.DocumentId = documentId;
                result.Count = destinationTablePart.Count;
                result.NomenclatureId = destinationTablePart.NomenclatureId;
                result.NomenclatureTitle = destinationTablePart.NomenclatureTitle;
                result.TablePartFictionId = tablePartId;
                
            }
            else if ((documentType == WarehouseDocumentType.Writeoff) || (documentType == WarehouseDocumentType.Selling))
            {
                if ((allTableParts.Count() > 0) && (allTableParts.Count() == 1))
                {
                    result = new WarehouseDocumentTablePartMove();
                    // The single row must be negative or First throws. Its count is negated, so -4
                    // becomes 4, and the destination fields keep their defaults.
                    var sourceTablePart = allTableParts.Where(x => x.NomenclatureId == nomencaltureId && x.Count < 0).First();

                    result.WarehouseSourceId = sourceTablePart.WarehouseId;
                    result.WarehouseSourceTitle = sourceTablePart.WarehouseTitle;

                    result.DocumentId = documentId;
                    result.Count = -1 * sourceTablePart.Count;
                    result.NomenclatureId = sourceTablePart.NomenclatureId;
                    result.NomenclatureTitle = sourceTablePart.NomenclatureTitle;
                    result.TablePartFictionId = tablePartId;

                }
            }

            return result;
        }

    }
}
