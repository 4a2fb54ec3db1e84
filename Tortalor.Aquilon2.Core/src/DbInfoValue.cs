using Tortalor.KORM;
#if NET_4_6
using Newtonsoft.Json;
#endif
namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Храним строковые(текст) значения базы данных в ключ-значениях начиная с версии 7.0.3278
    /// </summary>
    [ClassMap("DbInfo")]
    public class DbInfoValue : Tortalor.KORM.TableBinding
    {
        #region FIELDS
        private string _group;
        private string _key;
        private string _value;

        #endregion FIELDS

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public DbInfoValue() { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="group"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public DbInfoValue(string group, string key, string value)
        {
            _group = group;
            _key = key;
            _value = value;
        }
        #region PROPERTIES

        [PropertyMap(Rename = "_Group")]
        public string Group
        {
            get{return _group;}
            set{_group = value;}
        }

        [PropertyMap(Rename = "_Key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [PropertyMap(Rename = "_Value")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion PROPERTIES

        #region METHODS

        public bool Insert()
        {
            return base.Insert();
        }

#if NET_2_8
        public bool Insert(System.Data.IDbTransaction transaction)
#else
        public new bool Insert(System.Data.IDbTransaction transaction)
#endif
        {
            return base.Insert(transaction);
        }
        #endregion METHODS

    }
}
