using System.Windows.Forms;

namespace DRADELIN.Controls.Utils
{
    public static class BasicFunctional
    {
        /// <summary>
        /// Показ сообщения об "ошибке"
        /// </summary>
        /// <param name="parent">Владелец окан</param>
        public static void TextShadowType(this IWin32Window parent)
        {
            // With an owner, the box is modal to that window. With a null owner it is shown
            // without one.
            if (parent == null)
            {
                // показ окна в независимости, от сфокусированного окна
                MessageBox.Show("функция находится в стадии разработки", "В разработке", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // Показ окна относительно формы
                MessageBox.Show(parent, "функция находится в стадии разработки", "В разработке", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
    }
}
