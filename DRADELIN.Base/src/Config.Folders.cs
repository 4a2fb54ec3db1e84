using System;

namespace DRADELIN.Base
{
    public partial class Config
    {
        /// <summary>
        /// Each folder's Config loads its config keys (InitConfigurationValue) and its catalog
        /// groups and caches. Dictionaries go first (the security, equipment and damage settings
        /// add to them), filials and money before the cash exchange, clients' agreement types
        /// before the companies' ones. A failing one adds its error text and the rest still load.
        /// PaymentCategories and Sources load within Payments; Nbki, PaymentProviders and the
        /// common module config are loaded by the product layer after this.
        /// </summary>
        static partial void InitFolderConfigs(ref string exception)
        {
            string error;

            exception += InitFolderConfig("Dictionaries", () => DRADELIN.Base.Dictionaries.Config.Init());
            if (!DRADELIN.Base.Security.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Filials.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Clients.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Companies.Config.Init(out error))
                exception += error + Environment.NewLine;
            else
                exception += InitFolderConfig("Companies", DRADELIN.Base.Companies.Config.AdditionalInit);
            if (!DRADELIN.Base.Flags.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Folders.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Dogovors.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Money.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Payments.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.PaymentRequests.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.OperationsExchange.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.AccountsReceivable.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Investors.Config.Init(out error))
                exception += error + Environment.NewLine;
            exception += InitFolderConfig("AddServices", () => DRADELIN.Base.AddServices.Config.Init());
            exception += InitFolderConfig("Requests", () => DRADELIN.Base.Requests.Config.Init());
            if (!DRADELIN.Base.Integration.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Observers.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Analytics.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Warehouse.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Actions.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Advert.Init(out error))
                exception += error + Environment.NewLine;
            exception += InitFolderConfig("AutoDamages", () => DRADELIN.Base.AutoDamages.AutoDamagesConfig.Init());
            exception += InitFolderConfig("Auto.Equipment", DRADELIN.Base.Auto.Equipment.Config.Init);
            if (!DRADELIN.Base.Telephony.LineNumbersManager.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Chat.ChatTemplates.Config.Init(out error))
                exception += error + Environment.NewLine;
            if (!DRADELIN.Base.Bots.Telegram.Common.Config.BotConfig.Init(out error))
                exception += error + Environment.NewLine;
        }

        /// <summary>
        /// Runs a Config's Init that reports failure by throwing; gives its error line or "".
        /// </summary>
        private static string InitFolderConfig(string name, Action init)
        {
            try
            {
                init();
                return "";
            }
            catch (Exception ex)
            {
                return name + " init fail: " + ex.Message + Environment.NewLine;
            }
        }
    }
}
