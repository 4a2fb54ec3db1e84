using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace DRADELIN.Controls.Utils
{
    public static class DesignerModUtils
    {
        /// <summary>
        /// Проверка запущено ли приложение в дизайнер моде
        /// </summary>
        /// <returns>Да - приложение запущено для редактирования, Нет - приложение запущено для исполнения скомпилированного кода</returns>
        public static bool IsDesignerModeByUsageMode()
        {
            // UsageMode reports Designtime only while the designer is creating the component, so
            // this is reliable mainly inside constructors.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return true;
            }

            return false;
        }

        public static bool IsDesignerModeByExecutablePath()
        {
            // This matches "devenv.exe" anywhere in the host executable path, ignoring case.
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Проверка в дизайнер режиме
        /// </summary>
        /// <returns>true -  включена визуализация, false - нет визуализации</returns>
        public static bool IsDesignerModeByProcessName()
        {
            // ProcessName has no extension, and the comparison is case-sensitive. The Process
            // object is disposed after the check.
            using (Process process = Process.GetCurrentProcess())
            {
                if ("devenv" == process.ProcessName)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
