/*
 * Gives user controls one override point for cleanup, InternalDispose. A flag is set just before
 * that cleanup runs, so IsNotAvaliable reports true from the start of disposal.
 */
using System.Windows.Forms;

namespace DRADELIN.Controls
{
    public class CommonDisposableControl : UserControl
    {
        bool InternalDisposingCallled { get; set; }

        public bool IsNotAvaliable => InternalDisposingCallled || IsDisposed || Disposing;

        protected void InternalDisposeCommon( bool disposing )
        {
            // The flag is set first, so code running inside InternalDispose already sees
            // IsNotAvaliable as true.
            InternalDisposingCallled = true;
            InternalDispose( disposing );
        }

        protected override void Dispose( bool disposing )
        {
            InternalDisposeCommon( disposing );

            base.Dispose( disposing );
        }

        protected virtual void InternalDispose( bool disposing )
        {
        }
    }
}
