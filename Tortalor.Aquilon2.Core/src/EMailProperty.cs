/*
 * Stores one catalog property holding an e-mail address as a string in a single backing field,
 * which the typed, object and string accessors all read and write. Each setter raises IsChanged
 * only when the new value differs from the stored one. Static helpers check an address against a
 * pattern and count users whose e-mail column already holds it. SafeValue turns the stored address
 * into a display form with the "@" replaced by a random bracketed token.
 */
namespace Tortalor.Aquilon2.Core
{
  using System;
  using Tortalor.KORM;
  using static Tortalor.KORM.ORM;
  using System.Text.RegularExpressions;

  [Serializable]
  [ClassMap("Properties_{CatalogId}")]
  public class EMailProperty : Property, ILikable
  {
    /// <summary>
    /// The one field behind TypedValue, ObjectValue and StringValue, so a write through any of them
    /// is seen by the others.
    /// </summary>
    [PropertyValue]
    private string _stringValue;

    /// <summary> Варианты "антиспамовой" реализации значков "@"
    /// <para>
    /// Например адрес должен выглядеть так:
    /// <code>
    /// user[at]mail.ru
    /// user{#}mail.ru
    /// user{NoSpam}mail.ru
    /// и так далее, таких вариантов может быть много.
    /// </code>
    /// </para>
    /// </summary>
    private string[] _antiSpamAtVariants = { "at", "NoSpam", "#" };
    /// <summary>
    /// Варианты "антиспамовых" скобок в которые помещается "@"
    /// </summary>
    private Pair<char, char>[] _antiSpamQuotes = { new Pair<char, char>('[', ']'), new Pair<char, char>('{', '}'), new Pair<char, char>('(', ')'), new Pair<char, char>('<', '>'), new Pair<char, char>('/', '/'), new Pair<char, char>('|', '|'), new Pair<char, char>(' ', ' ') };

    public EMailProperty()
    {
      // Every constructor except the full-argument one ends in this same Init call with a quoted
      // empty literal and the e-mail property type.
      Init("''", PropertyType.EMailProperty);
    }
    /// <param name="currentLanguage"> Текущий языковый ресурс</param>
    public EMailProperty(ContentLanguage currentLanguage) : base(currentLanguage)
    {
      Init("''", PropertyType.EMailProperty);
    }
    public EMailProperty(ContentLanguage currentLanguage, long catalogId) : base(currentLanguage, catalogId)
    {
      Init("''", PropertyType.EMailProperty);
    }
    public EMailProperty(ContentLanguage currentLanguage, long catalogId, long id) : base(currentLanguage, catalogId, id)
    {
      Init("''", PropertyType.EMailProperty);
    }
    /// <summary>
    /// Passes every value straight to the base and skips Init; Clone relies on this to copy an
    /// existing instance.
    /// </summary>
    public EMailProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem) : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
    {
    }

    public static bool IsEmailExists(string email)
    {
      //  ID свойства "email"
      long emailPropertyId = BaseInfo.ConfigSettings.EmailProperty;

      // Builds the column name from the default language and the configured e-mail property id,
      // e.g. language 1 and property 5 give "Property_1_5".
      string propName = "Property_" + BaseInfo.ConfigSettings.DefaultLanguage.ID + "_" + emailPropertyId;

      string query = "SELECT COUNT(*) FROM Items_" + BaseInfo.ConfigSettings.UserCatalog + " WHERE " + propName + " = @email";

      // The address goes in as a SQL parameter, while the table and column names come from
      // configuration.
      var count = DataQueries.GetScalar(query, new[] { new System.Data.SqlClient.SqlParameter("@email", email) });

      long id;
      // A result that does not parse as a long becomes -1, so the method then returns false.
      if (!long.TryParse(count.ToString(), out id))
        id = -1;

      return id > 0;
    }

    /// <summary> Свойство для прямого обращения к полю, без дополнительной обработки </summary>
    [PropertyMap(Ignore = true)]
    public string TypedValue
    {
      get
      {
        return _stringValue;
      }

      set
      {
        // Assigning an equal value leaves IsChanged as it was; the flag is only ever set here,
        // never cleared.
        if (_stringValue != value)
        {
          IsChanged = true;
        }
        _stringValue = value;
      }
    }


    /// <summary> Объектное значение. </summary>
    [PropertyMap(Ignore = true)]
    public override object ObjectValue
    {
      get
      {
        return _stringValue;
      }

      set
      {
        // The cast throws for a non-string value, while null passes through and is stored.
        if (_stringValue != (string)value)
        {
          IsChanged = true;
        }
        _stringValue = (string)value;
      }
    }
    /// <summary> Строковое значение. </summary>
    [PropertyMap(Ignore = true)]
    public override string StringValue
    {
      get
      {
        return _stringValue;
      }

      set
      {
        if (_stringValue != value)
        {
          IsChanged = true;
        }
        _stringValue = value;
      }
    }

    /// <summary>
    /// Фомирование "защищеного" от спама адреса эл. почты, для отображения на странице
    /// </summary>
    [PropertyMap(Ignore = true)]
    public string SafeValue
    {
      get
      {
        string email = TypedValue;

        // Seeded from the current millisecond, so reads within the same millisecond pick the same
        // variant and brackets.
        Random rnd = new Random(DateTime.Now.Millisecond);
        string atVariant = _antiSpamAtVariants[rnd.Next(0, _antiSpamAtVariants.Length)];
        // Next's upper bound is exclusive, so every index stays inside the array; picking index 0
        // in both arrays gives "user[at]mail.ru".
        var randQuote = _antiSpamQuotes[rnd.Next(0, _antiSpamQuotes.Length)];

        // Every "@" in the address is replaced, not just the first one.
        return email.Replace("@", randQuote.FirstObject.ToString() + atVariant + randQuote.SecondObject.ToString());
      }
    }

    /// <summary>
    /// Проверка правильности ввода email'а
    /// </summary>
    /// <param name="email">Проверяемый email</param>
    /// <returns>Возвращает true в случае, если email прошел проверку</returns>
    public static bool Validate(string email)
    {
      Regex reg = new Regex(@"\A([\w!#$%&'*+/=?^`{|}~-]+\.)*[\w!#$%&'*+/=?^`{|}~-]+@(\w+[-]?\w*\.)+[A-Za-z]+\z");
      return reg.IsMatch(email);
    }

    /// <summary>
    /// Тип соответствующего столбца таблицы БД
    /// </summary>
    public override string _systemColumnType
    {
      get
      {
        // Global properties get a plain varchar column; the others get the "StringData" type name.
        // The setter discards any assigned value.
        if (IsGlobal)
        {
          return "varchar(8000)";
        }
        return "StringData";
      }
      set
      { }
    }

    public override object Clone()
    {
      // Text fields are copied through Clone().ToString(), the author, owner and group objects are
      // passed as null, and their ids are kept.
      return new EMailProperty(_ID, _title.Clone().ToString(), _description.Clone().ToString(), _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), _metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
    }
  }
}
