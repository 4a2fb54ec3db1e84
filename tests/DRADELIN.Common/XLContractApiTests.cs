/*
 * Exercises the XL JSON-RPC methods. Once the XL strategy has registered its web API and
 * validation processors, CommonApi checks that every method has a validator. Validate on
 * XLContractApi and XLContractHistoryApi then marks each field as valid or invalid. A User is
 * built without running its constructor, because these checks only need a user to be present.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Common.IntegrationApi.V100;
using DRADELIN.Common.Strategy;
using DRADELIN.Validator.Validation;
using Tortalor.Aquilon2.Core;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// The XL methods of the JSON-RPC API: their registration as the product's start hands them on, and the form
    /// checks of the XL contract actions through XLContractApi.Validate.
    /// </summary>
    public class XLContractApiTests
    {
        [Fact]
        public void EveryXLMethodHasItsValidationRegistered()
        {
            // Both init calls must run before CheckTotalRegistration, and the test passes only if
            // that check throws nothing.
            XLStrategy.InitCustomWebApi();
            XLStrategy.InitCustomValidationProcessors();

            CommonApi.Instance.CheckTotalRegistration();
        }

        /// <summary>
        /// Wraps the operation code, form values and user in the input object that Validate takes,
        /// so each case reads as one call.
        /// </summary>
        private static ValidationSummary Validate(string operation, Dictionary<string, string> vals, User user) =>
            new XLContractApi().Validate(new ValidateObjectInputParams { CurrentUser = user, OperationCode = operation, Vals = vals });

        [Fact]
        public void PresaleSumsMustBePositiveAndTheCommentMayStayEmpty()
        {
            // any signed-in user will do; one built without the user catalog (it sits in the database)
            var user = (User)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(User));

            // A sum of 0 and an empty minimum price are both marked invalid, which makes TotalOk
            // false.
            var refused = Validate("XLContractApi.SetPresaleSumm", new Dictionary<string, string> { { "txtPresaleSumm", "0" }, { "txtMinPrice", "" }, { "txtPreSaleComment", "" } }, user);
            Assert.False(refused.TotalOk);
            Assert.Equal(FieldValidStates.Invalid, refused.Results["txtPresaleSumm"].State);
            Assert.Equal(FieldValidStates.Invalid, refused.Results["txtMinPrice"].State);

            // The sums 450000 and 400000 pass while the comment field stays empty, so TotalOk is
            // true.
            var accepted = Validate("XLContractApi.SetPresaleSumm", new Dictionary<string, string> { { "txtPresaleSumm", "450000" }, { "txtMinPrice", "400000" }, { "txtPreSaleComment", "" } }, user);
            Assert.True(accepted.TotalOk);

            // With no user, Validate throws UnauthorizedAccessException, even when no fields are
            // given.
            Assert.Throws<UnauthorizedAccessException>(() => Validate("XLContractApi.SetPresaleSumm", new Dictionary<string, string>(), null));
        }

        [Fact]
        public void HistoryCountsByDaysNeedTwoDatesBeforeAnyQuery()
        {
            var user = (User)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(User));
            // Local helper that builds the same operation each time, varying only the two dates.
            ValidateObjectInputParams Input(string from, string to) => new ValidateObjectInputParams
            {
                CurrentUser = user, OperationCode = "XLContractHistoryApi.GetCountsByDays",
                Vals = new Dictionary<string, string> { { "dateAccountFrom", from }, { "dateAccountTo", to } }
            };

            // An unparsable dateAccountTo makes GetCountsByDays throw a plain Exception that
            // carries the validation message.
            var refused = Assert.Throws<Exception>(() => new XLContractHistoryApi().GetCountsByDays(Input("01.02.2026", "no date")));
            Assert.Equal("Объект не прошёл валидацию", refused.Message);
            // Validate on its own points to the field that failed, here dateAccountTo.
            Assert.Equal(FieldValidStates.Invalid, new XLContractHistoryApi().Validate(Input("01.02.2026", "no date")).Results["dateAccountTo"].State);
            // Two dates written as dd.MM.yyyy pass.
            Assert.True(new XLContractHistoryApi().Validate(Input("01.02.2026", "28.02.2026")).TotalOk);
        }
    }
}
