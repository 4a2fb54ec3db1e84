/*
 * Builds the credit report model that the Equifax Service passes on to report generation. After
 * rejecting a null contract, it fills three parts. The header is stamped with the local time. The
 * credit and guarantee parts come from CreditReportBodyModelParser. The title part comes from
 * CreditReportTitleModelParser, built from the contract's client.
 */
using System;
using DRADELIN.Base.Dogovors;
using UEquifax = DRADELIN.Services.Equifax;

namespace DRADELIN.Base.Services.Interaction.Equifax.Parsers
{
    public class CreditReportModelParser
    {
        public UEquifax.DataModel.CreditReport CreateCreditReportModel(BaseDogovor contract)
        {
            if (contract == null)
                throw new ArgumentNullException(nameof(contract));

            var titleParser = new CreditReportTitleModelParser();
            var bodyParser = new CreditReportBodyModelParser();
            
            // The header date is local time at build time, and RecordCode is the same "1" for
            // every contract.
            var result = new UEquifax.DataModel.CreditReport
            {
                Header = new UEquifax.DataModel.HeaderPart {Date = DateTime.Now},
                InfoPart = new UEquifax.DataModel.InfoPart
                {
                    CreditPart = bodyParser.CreateCreditPart(contract),
                    GuaranteePart = bodyParser.CreateGuaranteePart(contract),
                    RecordCode = "1",
                    TitlePart = titleParser.CreateTitlePart(contract.Client)
                }
            };

            return result;
        }
    }
}
