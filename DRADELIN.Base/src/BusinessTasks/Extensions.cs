/*
 * Converts an ExecutorTypes value to its Russian display label. A value outside the four listed
 * cases returns an empty string.
 */
using System;

namespace DRADELIN.Base.BusinessTasks
{
    public static class Extensions
    {
        public static String ToBaseViewRepresentation(this ExecutorTypes instance)
        {
            String result = "";
            switch (instance)
            {
                case ExecutorTypes.Current: result = "Текущий сотрудник"; break;
                case ExecutorTypes.Any: result = "Любой сотрудник"; break;
                case ExecutorTypes.WithRole: result = "Сотрудник с назначенной ролью"; break;
                case ExecutorTypes.Specific: result = "Конкретный сотрудник"; break;
            }
            return result;
        }
    }
}
