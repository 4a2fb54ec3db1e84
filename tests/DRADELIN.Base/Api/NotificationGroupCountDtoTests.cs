/*
 * NewCount follows which ids are new relative to the previous SetNewObjects call.
 */
using System.Collections.Generic;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications;
using Xunit;

namespace Back.Tests.Base.Api
{
    public class NotificationGroupCountDtoTests
    {
        [Fact]
        public void NewCountFallsWhenANewItemLeavesTheGroup()
        {
            var group = new NotificationGroupCountDto();
            group.SetNewObjects(new List<long> { 1, 2 });
            group.SetNewObjects(new List<long> { 1, 2, 3 });
            Assert.Equal(1, group.NewCount);

            // After {1, 2} and then {1, 2, 3}, id 3 is the one new item, giving NewCount 1. Going
            // back to {1, 2} drops it and the count falls to 0.
            group.SetNewObjects(new List<long> { 1, 2 });

            Assert.Equal(0, group.NewCount);
        }
    }
}
