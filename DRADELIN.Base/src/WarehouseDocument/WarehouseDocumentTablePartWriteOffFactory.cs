/*
 * Reads a write-off document's lines through WarehouseDocumentTablePartFactory and reshapes them
 * into WarehouseDocumentTablePartMove records carrying the source warehouse, a positive quantity
 * and a line number in TablePartFictionId. The list method yields one record per distinct
 * nomenclature. The single-record method returns one only when the document has exactly one line
 * for the nomenclature, and null otherwise. Both pass the caller's transaction to GetByFilter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DRADELIN.Base.WarehouseDocument
{
    public class WarehouseDocumentTablePartWriteOffFactory
    {
        /// <summary>
        /// An empty document yields an empty list. Records are numbered 1, 2, 3 in the order the
        /// distinct ids are enumerated, so these numbers are positions in this list, not database
        /// ids.
        /// </summary>
        public List<WarehouseDocumentTablePartMove> GetListTablePartsDocTypeWriteOff(long documentId, IDbTransaction transaction = null)
        {
            var list = new List<WarehouseDocumentTablePartMove>();

            var warehouseDocumentTablePartFactory = new WarehouseDocumentTablePartFactory();
            var filter = warehouseDocumentTablePartFactory.CreateFilter();
            filter.AdditionalFilter = "ParentId = @documentId";
            filter.FilterParams.Add(new SqlParameter("@documentId", documentId));

            var part = warehouseDocumentTablePartFactory.GetByFilter(filter, transaction);
            if (part.Count() > 0)
            {
                var nomencaltureIds = part.Select(x => x.NomenclatureId).Distinct();

                var fiction = 1;
                foreach (var  nomId in nomencaltureIds)
                {
                    var tablePartDocWriteOff = new WarehouseDocumentTablePartMove();
                    // Only the first negative line per nomenclature is used: lines with -3 and -2
                    // for one item produce a single record with Count 3, and the -2 is not added.
                    var destinationTablePart = part.Where(x => x.NomenclatureId == nomId && x.Count < 0).First();
                    tablePartDocWriteOff.WarehouseSourceId = destinationTablePart.WarehouseId;
                    tablePartDocWriteOff.WarehouseSourceTitle = destinationTablePart.WarehouseTitle;
                    tablePartDocWriteOff.DocumentId = documentId;

                    // расход отрицательный
                    tablePartDocWriteOff.Count = (-1) * destinationTablePart.Count;
                    tablePartDocWriteOff.NomenclatureId = destinationTablePart.NomenclatureId;
                    tablePartDocWriteOff.NomenclatureTitle = destinationTablePart.NomenclatureTitle;
                    tablePartDocWriteOff.TablePartFictionId = fiction;
                    list.Add(tablePartDocWriteOff);
                    ++fiction;
                }
            }

            return list;
        }

        /// <summary>
        /// Returns null when the document has no line or more than one line for the nomenclature.
        /// tablePartId is copied into TablePartFictionId as given, not looked up, and a stored
        /// count of -4 comes back as 4.
        /// </summary>
        public WarehouseDocumentTablePartMove GetByIdTablePartsDocTypeWriteOff(long documentId, long nomencaltureId, long tablePartId, IDbTransaction transaction = null)
        {
            WarehouseDocumentTablePartMove tablePartDocWriteOff = null;

            var warehouseDocumentTablePartFactory = new WarehouseDocumentTablePartFactory();
            var filter = warehouseDocumentTablePartFactory.CreateFilter();
            filter.AdditionalFilter = "ParentId = @documentId AND NomenclatureId = @nomenclatureId";
            filter.FilterParams.Add(new SqlParameter("@documentId", documentId));
            filter.FilterParams.Add(new SqlParameter("@nomenclatureId", nomencaltureId));

            var part = warehouseDocumentTablePartFactory.GetByFilter(filter, transaction);
            if (part.Count() > 0)
            {
                if (part.Count() == 1)
                {
                    tablePartDocWriteOff = new WarehouseDocumentTablePartMove();
                    var destinationTablePart = part.Where(x => x.NomenclatureId == nomencaltureId && x.Count < 0).First();
                    tablePartDocWriteOff.WarehouseSourceId = destinationTablePart.WarehouseId;
                    tablePartDocWriteOff.WarehouseSourceTitle = destinationTablePart.WarehouseTitle;
                    tablePartDocWriteOff.DocumentId = documentId;

                    // расход отрицательный
                    tablePartDocWriteOff.Count = (-1) * destinationTablePart.Count;
                    tablePartDocWriteOff.NomenclatureId = destinationTablePart.NomenclatureId;
                    tablePartDocWriteOff.NomenclatureTitle = destinationTablePart.NomenclatureTitle;
                    tablePartDocWriteOff.TablePartFictionId = tablePartId;
                }
            }

            return tablePartDocWriteOff;
        }

    }
}
