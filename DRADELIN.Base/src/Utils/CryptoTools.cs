using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DRADELIN.Base.Utils
{
  public class CryptoTools
  {


    /// <summary>
    /// Хеширует строку
    /// </summary>
    /// <param name="data">Строка, которую нужно хешировать</param>
    public static string GetHash(string data)
    {
      string hash = "";
      using (HashAlgorithm hashSha = new SHA1Managed())
      {
        // SHA-1 digest of the UTF-8 bytes, returned as Base64 (28 characters). A null input throws
        // from GetBytes.
        hash = Convert.ToBase64String(hashSha.ComputeHash(Encoding.UTF8.GetBytes(data)));
      }

      return hash;


    }

    /// <summary>
    /// Возвращает MD5 хэш строки
    /// </summary>
    /// <param name="input">Строка для хэширования</param>
    /// <returns>MD5-Хэш строки</returns>
    public static string GetMD5Hash(string input)
    {

      // Преобразуем входную строку в массив байт и вычисляем хэш
      byte[] data;
      using (MD5 md5Hash = MD5.Create())
      {
        data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
      }

      // Создаем новый Stringbuilder (Изменяемая строка) для набора байт
      StringBuilder sBuilder = new StringBuilder();

      // Преобразуем каждый байт хэша в шестнадцатеричную строку
      for (int i = 0; i < data.Length; i++)
      {
        // "X2" gives two uppercase hex digits per byte, so the result is always 32 characters.
        sBuilder.Append(data[i].ToString("X2"));
      }

      // Возвращаем шестнадцатеричную строку
      return sBuilder.ToString();
    }

  }
}
