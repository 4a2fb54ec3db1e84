using System;
using System.Collections.Generic;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Validator.Validation;
using Xunit;

namespace Back.Tests.Base.Domain
{
    /// <summary>
    /// The contract payment processor checks its form before paying: a filial and a sum above zero, a source code
    /// that is a number not below zero (0 is the cash desk); an optional comment may be left out.
    /// </summary>
    public class PaymentValidationTests
    {
        private static ValidationSummary Validate(string function, string filial, string sumCode, string sum, string sourceCode, string source) =>
            new AddPaymentOperation().Validate(function, new Dictionary<string, string> { { "CurrentFilial", filial }, { sumCode, sum }, { sourceCode, source } });

        [Fact]
        public void AFilledPaymentFormPasses()
        {
            var summary = Validate("ContractMoneyApi.AddPay", "3", "txtSumAddPay", "1 500,50", "ddlSourceAddPay", "0");

            Assert.True(summary.TotalOk);
            Assert.Equal(1500.50m, summary.Results["txtSumAddPay"].DecimalValue);
        }

        [Fact]
        public void BadPaymentFormIsRefusedFieldByField()
        {
            var summary = Validate("ContractMoneyApi.AddPay", "0", "txtSumAddPay", "-5", "ddlSourceAddPay", "касса");

            Assert.False(summary.TotalOk);
            Assert.Equal(ValidErrorCodes.Custom, summary.Results["CurrentFilial"].ErrorCode);
            Assert.Equal("значение должно быть больше 0", summary.Results["txtSumAddPay"].ErrorDesription);
            Assert.Equal(ValidErrorCodes.TypeConversationError, summary.Results["ddlSourceAddPay"].ErrorCode);
            // A zero sum is refused for a payment, but allowed in a return-and-pay form.
            Assert.False(Validate("ContractMoneyApi.AddPay", "3", "txtSumAddPay", "0", "ddlSourceAddPay", "0").TotalOk);
            Assert.True(new AddPaymentOperation().Validate("ContractMoneyApi.ReturnAndPay", new Dictionary<string, string> { { "CurrentFilial", "3" },
                { "txtSumCrossPayPrepayment", "0" }, { "ddlSourceCrossPayPrepayment", "0" }, { "txtSumCrossPayServices", "0" }, { "ddlSourceCrossPayServices", "0" } }).TotalOk);
            // A form the processor does not know is not validated at all.
            Assert.Throws<NotImplementedException>(() => Validate("ContractMoneyApi.Unknown", "3", "txtSumAddPay", "1", "ddlSourceAddPay", "0"));
        }
    }
}
