/*
 * Stores module blocks in the ModuleBlock table through the generic task-items factory. Deleting a
 * block first deletes its filter, found by FilterId, and its view settings, found by ViewId, then
 * the block itself. All three deletes run under one transaction, the caller's when given.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.Constants;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.ModuleFilter;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.ModuleBlocks
{
    public class ModuleBlocksFactory : DefaultMyVerySmartTaskItemsFactory<ModuleBlock,long>
    {
        protected override string TableName
        {
            get { return "ModuleBlock"; }
        }

        /// <summary>
        /// удаление блока
        /// </summary>
        public override void Delete(ModuleBlock item, IDbTransaction tran = null)
        {
            TransactionHelper.InTransaction(t =>
               {
                   var filterFactory = new DRADELIN.Base.ModuleFilter.ModuleFilterFactory();
                   // An exception in any delete stops the remaining ones.
                   filterFactory.Delete(filterFactory.GetById(item.FilterId, t), t);

                   var viewFactory = new DRADELIN.Base.TableViewSettings.TableViewSettingsFactory();
                   viewFactory.Delete(viewFactory.GetById(item.ViewId, t), t);

                   base.Delete(item, t);


               }, tran);
        }
    }
}
