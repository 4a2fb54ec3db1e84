using System.Drawing;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Money;

namespace DRADELIN.Base.Utils
{
  /// <summary>
  /// Методы расширения для работы с цветами
  /// </summary>
  public static class ColorUtils
  {
    /// <summary>
    /// Возвращает "яркость" цвета
    /// </summary>
    /// <param name="color">Цвет</param>
    /// <returns>Яркость</returns>
    public static double GetLuminance(this Color color)
    {
      // Weighted sum normalised to 0..1. White gives about 1.001 because the weights add up to
      // 1.001; pure green (0,255,0) gives 0.7152.
      return (0.2126 * color.R + 0.7152 * color.G + 0.0732 * color.B) / 255;
    }

    /// <summary>
    /// Возвращает следует ли считать цвет темным(чтобы на нем не видно было темных символов)
    /// </summary>
    /// <param name="color">Цвет</param>
    public static bool IsDark(this Color color)
    {
      // Colors below mid luminance get a light foreground. For example, pure red scores about 0.21
      // and counts as dark.
      return GetLuminance(color) < 0.5;
    }

    /// <summary>
    /// Возвращает контрастный к фоновому цвет
    /// </summary>
    /// <param name="backColor">Фоновый цвет</param>
    /// <returns>Контрастный цвет</returns>
    public static Color GetBwForeColor(this Color backColor)
    {
      return backColor.IsDark() ? Color.AliceBlue : Color.Black;
    }

    /// <summary>
    /// Создает цвет из строкового представления
    /// </summary>
    /// <param name="instance">Строковое представление, defaultColor если ошибка или строка пустая</param>
    /// <param name="defaultColor">Цвет по умолчанию</param>
    public static Color ConvertToColor(this string instance, Color defaultColor)
    {
      Color color = defaultColor;
      if (!string.IsNullOrEmpty(instance))
      {
        var conv = new ColorConverter();
        // Unparseable strings leave color at defaultColor because the assignment inside the lambda
        // never runs when parsing throws.
        ExceptionsEater.CallDefault(()=> color = (Color) conv.ConvertFromString(instance), default(Color));
      }
      return color;
    }

    /// <summary>
    /// Создает цвет из строкового представления
    /// </summary>
    /// <param name="instance">Строковое представление, Color.Transparent если ошибка или строка пустая</param>
    public static Color ConvertToColor(this string instance)
    {
      return instance.ConvertToColor(Color.Transparent);
    }

    /// <summary>
    /// Создает строковое представление RGB цвета
    /// </summary>
    /// <param name="c">Цвет</param>
    /// <returns>Строковое представление RGB цвета(#RRGGBB)</returns>
    public static string ConvertColorToHex(this Color c)
    {
      // Alpha is dropped, so semi-transparent colors lose their transparency in the hex form.
      return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
    }

    /// <summary>
    /// Возвращает цвет строки, основанной на результатах проверки оплаты, которая будет использована в UI
    /// </summary>
    /// <param name="instance">Вариант проверки оплаты</param>
    /// <returns>Цвет строки в формате System.Drawing.Color</returns>
    public static Color PaymentResultToBaseColorRepresentation(this PaymentResultStates instance)
    {
      switch (instance)
      {
        // Part-paid and overpaid share yellow, and paid plus any unlisted state use the system
        // window color.
        case PaymentResultStates.NotPayd:
          return Color.Pink;
        case PaymentResultStates.PartPayd:
          return Color.Yellow;
        case PaymentResultStates.Payd:
          return SystemColors.Window;
        case PaymentResultStates.Over:
          return Color.Yellow;
        case PaymentResultStates.NotNeedPay:
          return Color.Aqua;
        default:
          return SystemColors.Window;
      }
    }
  }
}
