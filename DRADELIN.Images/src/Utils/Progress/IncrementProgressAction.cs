/*
 * Adapts two callbacks to IProgress<bool>: reporting true runs the increment action, reporting
 * false runs the decrement action. A null action is skipped through SafeInvoke.
 */
using System;

namespace DRADELIN.Images.Utils.Progress
{
    public class IncrementProgressAction : IProgress<bool>
    {
        private readonly Action _incrementAction;

        private readonly Action _decrementAction;

        public IncrementProgressAction(Action incrementAction, Action decrementAction = null)
        {
            _incrementAction = incrementAction;
            _decrementAction = decrementAction;
        }

        public void Report(bool value)
        {
            if (value)
            {
                _incrementAction.SafeInvoke();
            }
            else
            {
                _decrementAction.SafeInvoke();
            }
        }
    }
}
