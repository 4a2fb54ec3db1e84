using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using Xunit;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// The text a call's subject is shown and stored with (the call form, its list filter, the saved call).
    /// </summary>
    public class CallSubjectTests
    {
        [Fact]
        public void ACommonCallIsShownAsAGeneralCallAndAConsultationAsATransfer()
        {
            Assert.Equal("Общий звонок", CallSubject.Common.ToBaseViewRepresentation());
            Assert.Equal("Перевод звонка на другого сотрудника", CallSubject.Consultation.ToBaseViewRepresentation());
        }
    }
}
