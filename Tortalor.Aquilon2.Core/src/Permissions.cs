/*
 * Holds a user's rights on a page in two separate forms: four obsolete boolean flags filled by the
 * four-argument constructor, and a PermissionTypes value. The enum is readable directly and, as a
 * long, through Permission. The flags and the enum are not linked, so setting one form leaves the
 * other unchanged.
 */
using System;
using System.Data.SqlClient;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Объект хранящий права на редактирование страницы
    /// Для пользователя
    /// </summary>
    public class Permissions
    {
        private bool _canCreate = false;
        private bool _canDelete = false;
        private bool _canRead = false;
        private bool _canWrite = false;
        private PermissionTypes _permissionType;

        [Obsolete]
        /// <summary>
        /// Флаг разрешения на создание
        /// </summary>
        public bool CanCreate
        {
            get { return _canCreate; }
            set { _canCreate = value; }
        }

        [Obsolete]
        /// <summary>
        /// Флаг разрешения на удаление
        /// </summary>
        public bool CanDelete
        {
            get { return _canDelete; }
            set { _canDelete = value; }
        }

        [Obsolete]
        /// <summary>
        /// Флаг разрешения на чтение
        /// </summary>
        public bool CanRead
        {
            get { return _canRead; }
            set { _canRead = value; }
        }

        [Obsolete]
        /// <summary>
        /// Флаг разрешения на запись
        /// </summary>
        public bool CanWrite
        {
            get { return _canWrite; }
            set { _canWrite = value; }
        }
        /// <summary>
        /// The numeric form used for mapping, since PermissionType is marked Ignore for the KORM
        /// mapper. The setter narrows the long to int before the cast, so only the low 32 bits are
        /// kept. Example: 3 becomes (PermissionTypes)3.
        /// </summary>
        public long Permission
        {
            get { return (int) PermissionType; }
            set { PermissionType = (PermissionTypes) ((int) value); }
        }

        /// <summary>
        /// Список разрешений в виде строки
        /// </summary>
        [PropertyMap(Ignore=true)]
        public PermissionTypes PermissionType
        {
            get { return _permissionType; }
            set { _permissionType = value; }
        }

        /// <summary>
        /// Константрутор
        /// </summary>
        /// <param name="canCreate">флаг разрешения на создание</param>
        /// <param name="canDelete">флаг разрешения на удаление</param>
        /// <param name="canRead">флаг разрешения на чтение</param>
        /// <param name="canWrite">флаг разрешения на запись</param>
        public Permissions(bool canCreate, bool canDelete, bool canRead, bool canWrite)
        {
            // Sets only the flags; PermissionType keeps its default zero value.
            CanCreate = canCreate;
            CanDelete = canDelete;
            CanRead = canRead;
            CanWrite = canWrite;
        }

        /// <summary>
        /// No arguments
        /// </summary>
        public Permissions()
        {
        }
    }
}
