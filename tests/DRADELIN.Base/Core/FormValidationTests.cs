/*
 * Tests the field-by-field results of two operations' form checks: each Validate call takes an
 * operation name and the posted form and returns per-field states, error codes and descriptions,
 * plus the TotalOk summary. The personal SMS cases cover an empty text, a non-numeric or zero
 * client ID, and optional fields left out. The flag case swaps the static flag-template cache so
 * that a template's RequiredComment setting decides whether an empty comment is refused, and it
 * restores the cache afterwards.
 */
using System.Collections.Generic;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Smses.Processor;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using FlagsConfig = DRADELIN.Base.Flags.Config;
using Item = Tortalor.Aquilon2.Core.Item;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// Form checks of the JSON-RPC operations: the operation's ValidationProcessor lists the fields, the base checks
    /// each value and the summary says whether the operation may run.
    /// </summary>
    public class FormValidationTests
    {
        /// <summary>
        /// Builds the SMS form with the given client ID and text; contract and request are -1, and
        /// no Phone field is posted at all.
        /// </summary>
        private static Dictionary<string, string> SmsForm(string clientId, string text) => new Dictionary<string, string>
        {
            { "ClientId", clientId }, { "ContractId", "-1" }, { "RequestId", "-1" },
            { "chbSendToWhatsApp", "false" }, { "ddlChannel", "" }, { "txtSmsText", text }
        };

        [Fact]
        public void PersonalSmsWithAnEmptyTextIsRefused()
        {
            var refused = new SendPersonalSms().Validate("", SmsForm("12", ""));

            Assert.False(refused.TotalOk);
            Assert.Equal(FieldValidStates.Invalid, refused.Results["txtSmsText"].State);
            // The exact description text is asserted, so changing the message wording breaks this
            // test.
            Assert.Equal("строка не может быть пустой", refused.Results["txtSmsText"].ErrorDesription);

            // phone and name are left out: optional fields missing do not stop the send
            var accepted = new SendPersonalSms().Validate("", SmsForm("12", "hello"));
            Assert.True(accepted.TotalOk);
            // Phone still carries the EmptyRequiredValue code while TotalOk is true, so the code
            // alone does not make the form fail.
            Assert.Equal(ValidErrorCodes.EmptyRequiredValue, accepted.Results["Phone"].ErrorCode);
        }

        [Fact]
        public void ClientIdMustBeAPositiveNumber()
        {
            // A value that does not parse gets the conversion code rather than a range error.
            var notANumber = new SendPersonalSms().Validate("", SmsForm("abc", "hello")).Results["ClientId"];
            Assert.Equal(ValidErrorCodes.TypeConversationError, notANumber.ErrorCode);

            // Zero parses but fails the greater-than-0 check, and that stops the whole form.
            var zero = new SendPersonalSms().Validate("", SmsForm("0", "hello"));
            Assert.False(zero.TotalOk);
            Assert.Equal("значение должно быть больше 0", zero.Results["ClientId"].ErrorDesription);
        }

        [Fact]
        public void FlagWhoseTemplateDemandsACommentNeedsOne()
        {
            // The cache is static and shared; the finally block puts the original back even when
            // an assertion fails.
            var cache = FlagsConfig.FlagsCache;
            try
            {
                // Each template reads RequiredComment from the JSON kept in its Item's
                // Description.
                FlagsConfig.FlagsCache = new Dictionary<long, FlagTemplate>
                {
                    { 5, new FlagTemplate(new Item { ID = 5, Description = "{\"RequiredComment\":true}" }) },
                    { 6, new FlagTemplate(new Item { ID = 6, Description = "{\"RequiredComment\":false}" }) }
                };
                var processor = new ObjectValidationProcessor();
                // The comment field is always empty, so only the chosen flag's template decides
                // the result.
                Dictionary<string, string> Form(string flag) => new Dictionary<string, string> { { "ddlFlags", flag }, { "txtDescription", "" } };

                var demanding = processor.Validate("addFlag", Form("5"));
                Assert.False(demanding.TotalOk);
                Assert.True(demanding.Results["txtDescription"].IsRequired);
                Assert.True(processor.Validate("addFlag", Form("6")).TotalOk);

                // 9 has no template in the cache, so the flag field itself is invalid, and its
                // message names the ID.
                var unknown = processor.Validate("addFlag", Form("9")).Results["ddlFlags"];
                Assert.Equal(FieldValidStates.Invalid, unknown.State);
                Assert.Contains("9", unknown.ErrorDesription);
            }
            finally
            {
                FlagsConfig.FlagsCache = cache;
            }
        }
    }
}
