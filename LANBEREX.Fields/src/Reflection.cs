using System;
using System.Linq;

namespace LANBEREX.Fields
{
    /// <summary>
    /// Reflection supporting classes
    /// </summary>
    public class Reflection
    {
        /// <summary>
        /// Тип данных по строковому описанию
        /// </summary>
        /// <param name="typeName">Описание типа «пространство_имен|типданных» или «пространство_имен+типданных»</param>
        /// <returns>Тип данных</returns>
        public static Type GetTypeByStringName(string typeName)
        {
            Type rtrn = null;
            string assemblyName = "";
            // "|" form: the assembly name also prefixes the namespace, e.g. "Asm|Ns.T" resolves
            // "Asm.Ns.T, Asm".
            int divPosition = typeName.IndexOf("|");
            if (divPosition > -1)
            {
                assemblyName = typeName.Substring(0, divPosition);
                typeName = typeName.Substring(divPosition + 1, typeName.Length - (divPosition + 1));
                if (!string.IsNullOrEmpty(typeName) && !string.IsNullOrEmpty(assemblyName))
                {
                    // Type.GetType returns null rather than throwing when the type is not found.
                    rtrn = Type.GetType(assemblyName + "." + typeName + ", " + assemblyName);
                }
            }
            else
            {
                // "+" form gives the full type name, e.g. "Asm+Other.T" resolves "Other.T, Asm";
                // text with neither separator returns null.
                divPosition = typeName.IndexOf("+");
                if (divPosition > -1)
                {
                    assemblyName = typeName.Substring(0, divPosition);
                    typeName = typeName.Substring(divPosition + 1, typeName.Length - (divPosition + 1));
                }
                if (!string.IsNullOrEmpty(typeName) && !string.IsNullOrEmpty(assemblyName))
                {
                    rtrn = Type.GetType(typeName + ", " + assemblyName);
                }
            }
            return rtrn;
        }

        /// <summary>
        /// Строковое представление типа данных
        /// </summary>
        /// <param name="type">Исходный тип данных</param>
        /// <returns>Строковое описание, касательно пространства имен</returns>
        public static string GetStringByType(Type type)
        {
            string rtrn = "";
            if(type!=null&&type.Assembly!=null)
            {
                try
                {
                    // The simple assembly name is the part of FullName before the first comma.
                    rtrn = type.Assembly.FullName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                    if (!string.IsNullOrEmpty(rtrn))
                    {
                        // The assembly name is dropped only as a namespace prefix; the "|" form
                        // is used only in that case, matching the parser.
                        string classFullName = type.FullName.StartsWith(rtrn + ".") ? type.FullName.Substring(rtrn.Length) : type.FullName;
                        if (type.FullName.StartsWith(rtrn + "."))
                        {
                            if (classFullName.StartsWith("."))
                            {
                                classFullName = classFullName.Substring(1, classFullName.Length - 1);
                            }
                            rtrn = rtrn + "|" + classFullName;
                        }
                        else
                        {
                            rtrn = rtrn + "+" + classFullName;
                        }
                    }
                }
                catch
                {
                    rtrn = "";
                }
            }

            return rtrn;
        }
        /// <summary>
        /// Строковое представление списка типов
        /// </summary>
        /// <param name="types">Список типов</param>
        /// <returns>Строковое представление типов, с разделением запятой</returns>
        public static string GetStringByTypesList(Type[] types)
        {
            return string.Join(",", types.Select(x => GetStringByType(x)).ToArray());
        }

        /// <summary>
        /// Список типов по строковому описанию
        /// </summary>
        /// <param name="typesString">Строковое описание, где типы разделены запятой</param>
        /// <returns>Список типов</returns>
        public static Type[] GetTypesFromTypesString(string typesString)
        {
            // Empty entries are skipped, so "A,,B" gives two types; the array can hold nulls for
            // names that did not resolve.
            string[] typesStringList = typesString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Type[] types = new Type[typesStringList.Length];

            for (int i = 0; i < typesStringList.Length; i++)
            {
                types[i] = GetTypeByStringName(typesStringList[i]);
            }
            return types;
        }
    }
}
