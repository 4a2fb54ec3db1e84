/*
 * Keeps a password property as the Base64 SHA-1 hash of the UTF-8 text, and supplies helpers to
 * hash, compare, generate and validate passwords. A plain password enters through TypedValue: its
 * setter hashes, and its getter returns a fixed mask, which StringValue also reads. ObjectValue,
 * the StringValue setter and SetPasswordHash store the given string unchanged, so they expect a
 * hash. IsEqual hashes the candidate the same way and compares it with the stored text.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class PasswordProperty : Property
    {
        /// <summary>
        /// Holds the hash. Of the members here, only ObjectValue's getter returns it; TypedValue
        /// and StringValue return the mask.
        /// </summary>
        [PropertyValue]
        private string _stringValue;

        public PasswordProperty()
            : base()
        {
            Init("''", PropertyType.PasswordProperty);
        }

        public PasswordProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("''", PropertyType.PasswordProperty);
        }

        public PasswordProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("''", PropertyType.PasswordProperty);
        }

        public PasswordProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("''", PropertyType.PasswordProperty);
        }

        public PasswordProperty(
            long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords,
            DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
            User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype,
            object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo,
            string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
            lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group,
            isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        }

        [PropertyMap(Ignore = true)]
        public string TypedValue
        {
            get
            {
                // Every read gets eight asterisks, whatever is stored.
                return "********";
            }
            set
            {
                // For example, setting "secret" stores the Base64 form of its 20-byte SHA-1 hash,
                // a 28-character string. IsChanged is raised only when that string differs from
                // the stored one.
                string hash = GetHash(value);
                if (this._stringValue != hash)
                    IsChanged = true;
                this._stringValue = hash;
            }
        }

        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get { return this._stringValue; }
            set
            {
                // The value is cast to string, so a non-string value throws InvalidCastException.
                // The string is stored without hashing.
                if (this._stringValue != (string)value)
                    IsChanged = true;
                this._stringValue = (string)value;
            }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            // Reads return the mask from TypedValue, while writes store the given text without
            // hashing, like ObjectValue.
            get { return TypedValue; }
            set
            {
                if (this._stringValue != value)
                    IsChanged = true;
                this._stringValue = value;
            }
        }

        public void SetPasswordHash(string passwordHash)
        {
            // Stores the value exactly as given, so the value is expected to come from GetHash.
            StringValue = passwordHash;
        }

        public static string GetHash(string original)
        {
            string hashString = null;
            // The UTF-8 bytes are hashed with SHA-1 and Base64-encoded. A null original makes
            // Encoding.GetBytes throw ArgumentNullException.
            using (var hasher = new SHA1Managed())
                hashString = Convert.ToBase64String(
                    hasher.ComputeHash(Encoding.UTF8.GetBytes(original)));
            return hashString;
        }

        public bool IsEqual(string compareWith)
        {
            return this._stringValue == GetHash(compareWith);
        }

        /// <summary>
        /// метод для генерации нового пароля
        /// </summary>
        /// <param name="passwordLength">длина пароля</param>
        /// <returns>сгенерированный пароль</returns>
        public static string Generate(int passwordLength)
        {
            // The length is clamped to 6 through 12: a request for 20 gives 12, and a request for
            // 3 gives 6.
            if (passwordLength > 12)
                passwordLength = 12;

            if (passwordLength < 6)
                passwordLength = 6;

            char[] chars = new char[12];
            // Nine random bytes encode to exactly 12 Base64 characters with no padding (9 / 3 * 4
            // = 12), which fills the char array.
            byte[] key = GenerateRandom(9);
            Convert.ToBase64CharArray(key, 0, key.Length, chars, 0);
            // The random bytes are zeroed once they have been encoded.
            Array.Clear(key, 0, key.Length);

            string password = "";
            for (int i = 0; i < chars.Length; i++)
            {
                password += chars[i].ToString();
            }
            // Only the first passwordLength characters are kept. They can include '+' and '/' from
            // the Base64 alphabet.
            password = password.Substring(0, passwordLength);

            return password;
        }

        private static byte[] GenerateRandom(int size)
        {
            byte[] arr = new byte[size];
            RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider();
            rnd.GetBytes(arr);

            return arr;
        }

        /// <summary>
        /// метод для проверки нового пароля на выполнение необходимых ограничений
        /// </summary>
        /// <param name="password">проверяемый пароль</param>
        /// <returns>результат проверки пароля</returns>
        public static PasswordValidationResult Validate(string password)
        {
            //сперва проверяем длину
            if (password.Length < 6)
                return PasswordValidationResult.TooShortPassword;
            // Lengths 6 through 12 pass, the same range Generate produces. A null password throws
            // NullReferenceException at the Length read.
            if (password.Length > 12)
                return PasswordValidationResult.TooLongPassword;

            //слова типа password, admin, qwerty, 123456, 654321 недопустимы
            foreach (string word in _dirtyWords)
            {
                // The match is a case-sensitive substring search, so "Admin1" passes while
                // "myadmin1" returns IncorrectWord.
                if (password.Contains(word))
                    return PasswordValidationResult.IncorrectWord;
            }
            return PasswordValidationResult.PasswordValid;
        }

        /// <summary>
        /// Words are checked in this order, and the first one found decides the result.
        /// </summary>
        private static string[] _dirtyWords =
            new string[] { "password", "admin", "qwerty", "123456", "654321" };

        public enum PasswordValidationResult
        {
            PasswordValid = 0,
            TooShortPassword = 1,
            TooLongPassword = 2,
            IncorrectWord = 3
        }

        public override string _systemColumnType
        {
            get
            {
                // Global properties use varchar(8000), and the rest use the StringData type name.
                // The setter ignores assignments.
                if (IsGlobal)
                    return "varchar(8000)";
                return "StringData";
            }
            set { }
        }

        /// <summary>
        /// Создает копию текущего объекта
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Copies through the loading constructor, passing _value and leaving the user and
            // group references null.
            return new PasswordProperty(_ID, this._title.Clone().ToString(), this._description.Clone().ToString(), this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null, _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus, _catalogId, _propertiesGroupId, _ptype, _value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, _additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
        }
    }
}
