/*
 * Checks the XDialogs loading helpers with no reactor. LoadingDataDialog either returns the
 * action's result or hands its exception to the caller. CloseFormIfExistLoadError answers from the
 * reactor's LoadingError.
 */
using System;
using DRADELIN.Controls;
using Xunit;

namespace Back.Tests.Controls
{
    /// <summary>
    /// XDialogs.LoadingDataDialog without a reactor runs the action in place, with no window.
    /// </summary>
    public class XDialogsTests
    {
        /// <summary>
        /// A plain implementation of EndActionInterface whose LoadingError each case sets.
        /// </summary>
        private class Reactor : XTypes.EndActionInterface
        {
            public bool ActionFinished { get; set; }
            public string LoadingError { get; set; }
        }

        [Fact]
        public void LoadingDataDialog_WithoutReactor_ReturnsTheResult()
        {
            Exception error = null;
            // The action succeeds, so the error callback leaves error as null.
            var result = XDialogs.LoadingDataDialog(() => 42, null, ex => error = ex);

            Assert.Equal(42, result);
            Assert.Null(error);
        }

        [Fact]
        public void LoadingDataDialog_FailingAction_HandsTheErrorOver()
        {
            // The out overload returns the exception instead of throwing it, and the cast makes
            // the null argument pick that overload.
            XDialogs.LoadingDataDialog(() => throw new InvalidOperationException("timeout"), (XTypes.EndActionInterface)null, out Exception error);

            Assert.IsType<InvalidOperationException>(error);
            Assert.Equal("timeout", error.Message);
        }

        [Fact]
        public void CloseFormIfExistLoadError_TellsWhetherLoadingFailed()
        {
            // An empty LoadingError counts as no failure, and a message counts as a failure.
            Assert.False(XDialogs.CloseFormIfExistLoadError(new Reactor { LoadingError = "" }));
            Assert.True(XDialogs.CloseFormIfExistLoadError(new Reactor { LoadingError = "no connection" }));
        }
    }
}
