/*
 * Builds a call form by hand, runs the call-saving operation's Validate on it and checks that the
 * client and contact ID fields both pass when the client is new, has only a name, and the
 * not-a-client box is false.
 */
using System.Collections.Generic;
using DRADELIN.Base.Telephony.Processor;
using DRADELIN.Validator.Validation;
using Xunit;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// The call form's client checks follow the not-a-client box as it is ticked.
    /// </summary>
    public class SaveCallTests
    {
        [Fact]
        public void ANewClientWithOnlyANameIsAcceptedWhenTheNotAClientBoxIsUnticked()
        {
            // Client ID and type -1 with a filled name is the new-client case; the contact part
            // has ID -1 and an empty name, and its ID field must still pass.
            var form = new Dictionary<string, string>
            {
                { "FilialCode", "1" }, { "chbNotClient", "false" },
                { "infoClient_ClientID", "-1" }, { "infoClient_ClientName", "Иван Петров" }, { "infoClient_ClientType", "-1" },
                { "InfoContact_ClientID", "-1" }, { "InfoContact_ClientName", "" }, { "InfoContact_ClientType", "-1" },
                { "FlagsChanged", "false" }, { "ctrlRemindersPanel_Checked", "false" }
            };

            // The empty first argument is passed as the operation name; only the per-field Results
            // are read here.
            var results = new SaveCall().Validate("", form).Results;

            Assert.Equal(FieldValidStates.Valid, results["infoClient_ClientID"].State);
            Assert.Equal(FieldValidStates.Valid, results["InfoContact_ClientID"].State);
        }
    }
}
