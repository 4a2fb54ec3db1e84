/*
 * Builds reminders for a fixed non-managing user and checks CanFinishNotification against target
 * users, roles, filials, event type, author and due time, with one manager case for contrast.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Notifications;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// Who may close a reminder: a user without the managing right closes only what is addressed to them (by user,
    /// role or to everyone) in their filials, never tasks or messages, and "any" reminders only once past due.
    /// </summary>
    public class NotificationFinishTests
    {
        private const long Me = 4;
        /// <summary>
        /// User 4, role "cashier", filial 2, with false passed for the managing right.
        /// </summary>
        private static readonly NotificationManager Slave = new NotificationManager(Me, "me", false, new List<string> { "cashier" }, new List<long> { 2 });

        /// <summary>
        /// minutesAgo moves NotificationTime into the past; 0 leaves it at the current UTC time.
        /// </summary>
        private static Notification Reminder(NotificationEventTypes type, long author, List<long> users, List<string> roles, List<long> filials, int minutesAgo = 0) =>
            new Notification
            {
                NotificationEventType = type, NotificationAuthorCode = author, TargetUserCodesList = users, TargetCustomRoles = roles,
                TargetBranchCodesList = filials, NotificationTime = DateTime.UtcNow.AddMinutes(-minutesAgo)
            };

        [Fact]
        public void ReminderToTheUsersRoleInTheirFilialCanBeClosed()
        {
            // Author 9 is someone else; the role matches, and filial 2 is among the user's
            // filials.
            Assert.True(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Common, 9, null, new List<string> { "cashier" }, new List<long> { 2 })));
            // Same role, but filial 3 is not one of the user's.
            Assert.False(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Common, 9, null, new List<string> { "cashier" }, new List<long> { 3 })));
            // A role the user lacks fails even with no filial limit.
            Assert.False(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Common, 9, null, new List<string> { "director" }, null)));
        }

        [Fact]
        public void TasksMessagesAndFreshAnyRemindersStayOpenUnlessSelfAddressedOrManaged()
        {
            // Addressed to user 4 but written by 9, so being addressed alone doesn't let a task be
            // closed.
            var task = Reminder(NotificationEventTypes.Task, 9, new List<long> { Me }, null, null);
            Assert.False(Slave.CanFinishNotification(task));
            Assert.False(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Message, 9, null, null, null)));
            // The same kind of task written by user 4 can be closed.
            Assert.True(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Task, Me, new List<long> { Me }, null, null)));
            // A manager created with true for the managing right closes the task the non-managing
            // user could not.
            Assert.True(new NotificationManager(Me, "me", true, new List<string>(), new List<long>()).CanFinishNotification(task));

            Assert.False(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Any, 9, null, null, null)));
            // Five minutes past due, the same "any" reminder can be closed.
            Assert.True(Slave.CanFinishNotification(Reminder(NotificationEventTypes.Any, 9, null, null, null, 5)));
            // A null reminder gives false rather than an exception.
            Assert.False(Slave.CanFinishNotification((Notification)null));
        }
    }
}
