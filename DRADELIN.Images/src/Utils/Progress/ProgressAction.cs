/*
 * Wraps a delegate as IProgress<T> and calls it directly on the reporting thread for each value. A
 * null delegate is rejected at construction.
 */
using System;

namespace DRADELIN.Images.Utils.Progress
{
    public class ProgressAction<T> : IProgress<T>
    {
        private readonly Action<T> _action;

        public ProgressAction(Action<T> action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public void Report(T value)
        {
            _action(value);
        }
    }
}
