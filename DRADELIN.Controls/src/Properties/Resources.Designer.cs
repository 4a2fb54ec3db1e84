namespace DRADELIN.Controls.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("DRADELIN.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap @add
        {
            get { return (Bitmap)ResourceManager.GetObject("add", resourceCulture); }
        }

        internal static Bitmap call
        {
            get { return (Bitmap)ResourceManager.GetObject("call", resourceCulture); }
        }

        internal static Bitmap chat
        {
            get { return (Bitmap)ResourceManager.GetObject("chat", resourceCulture); }
        }

        internal static Bitmap check
        {
            get { return (Bitmap)ResourceManager.GetObject("check", resourceCulture); }
        }

        internal static Bitmap dataIn
        {
            get { return (Bitmap)ResourceManager.GetObject("dataIn", resourceCulture); }
        }

        internal static Bitmap dataOut
        {
            get { return (Bitmap)ResourceManager.GetObject("dataOut", resourceCulture); }
        }

        internal static Bitmap del2
        {
            get { return (Bitmap)ResourceManager.GetObject("del2", resourceCulture); }
        }

        internal static Bitmap down
        {
            get { return (Bitmap)ResourceManager.GetObject("down", resourceCulture); }
        }

        internal static Bitmap edit
        {
            get { return (Bitmap)ResourceManager.GetObject("edit", resourceCulture); }
        }

        internal static Bitmap error_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("error_icon", resourceCulture); }
        }

        internal static Bitmap folder_blue
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_blue", resourceCulture); }
        }

        internal static Bitmap folder_red
        {
            get { return (Bitmap)ResourceManager.GetObject("folder_red", resourceCulture); }
        }

        internal static Bitmap imgChatAllAcces_grey
        {
            get { return (Bitmap)ResourceManager.GetObject("imgChatAllAcces_grey", resourceCulture); }
        }

        internal static Bitmap imgChatAllAcces_red
        {
            get { return (Bitmap)ResourceManager.GetObject("imgChatAllAcces_red", resourceCulture); }
        }

        internal static Bitmap imgChatAllAcces_yellow
        {
            get { return (Bitmap)ResourceManager.GetObject("imgChatAllAcces_yellow", resourceCulture); }
        }

        internal static Bitmap left
        {
            get { return (Bitmap)ResourceManager.GetObject("left", resourceCulture); }
        }

        internal static Bitmap open2
        {
            get { return (Bitmap)ResourceManager.GetObject("open2", resourceCulture); }
        }

        internal static Bitmap print
        {
            get { return (Bitmap)ResourceManager.GetObject("print", resourceCulture); }
        }

        internal static Bitmap refresh
        {
            get { return (Bitmap)ResourceManager.GetObject("refresh", resourceCulture); }
        }

        internal static Bitmap right
        {
            get { return (Bitmap)ResourceManager.GetObject("right", resourceCulture); }
        }

        internal static Bitmap save
        {
            get { return (Bitmap)ResourceManager.GetObject("save", resourceCulture); }
        }

        internal static Bitmap sms
        {
            get { return (Bitmap)ResourceManager.GetObject("sms", resourceCulture); }
        }

        internal static Bitmap success_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("success_icon", resourceCulture); }
        }

        internal static Bitmap up
        {
            get { return (Bitmap)ResourceManager.GetObject("up", resourceCulture); }
        }

        internal static Bitmap warning_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("warning_icon", resourceCulture); }
        }
    }
}
