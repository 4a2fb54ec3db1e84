/*
 * Tests EventTypeFilterHelper, which maps an event tape's caption, or its aggregated type
 * directly, to the slave object types shown in that tape.
 */
using System.Linq;
using DRADELIN.Base.Events;
using Xunit;

namespace Back.Tests.Base.Core
{
    public class EventTapeFilterTests
    {
        [Fact]
        public void CaptionAndGroupGiveTheSlaveTypesOfTheTape()
        {
            // The caption comes from GetViewText, and the three types must come back in exactly
            // this order.
            var byCaption = EventTypeFilterHelper.GetEventTypesFilter(AggregatedEventType.Message.GetViewText()).ToList();
            Assert.True(byCaption.SequenceEqual(new[] { EventSlaveObjectType.Comment, EventSlaveObjectType.Message, EventSlaveObjectType.JSonImagesMessage }));

            // the warning group also holds monitoring events, its caption does not
            Assert.Contains(EventSlaveObjectType.TpsEvent, AggregatedEventType.Warning.GetEventTypesFilter());
            Assert.DoesNotContain(EventSlaveObjectType.TpsEvent, EventTypeFilterHelper.GetEventTypesFilter(AggregatedEventType.Warning.GetViewText()));
        }

        [Fact]
        public void UnknownCaptionGivesNoTypes()
        {
            // An unknown caption gives an empty result rather than an exception.
            Assert.Empty(EventTypeFilterHelper.GetEventTypesFilter("no such caption"));
        }
    }
}
