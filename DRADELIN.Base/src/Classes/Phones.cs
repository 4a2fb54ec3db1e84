/*
 * Keeps an ordered list of phones with two selections, the main phone and the notification phone,
 * each stored as an index where -1 means "no choice". Reading a selection resolves the index: the
 * phone at that index is used if it is valid, otherwise the first valid phone, otherwise null.
 * Each selection has an event that carries the resolved phone. The constructor wires ListChanged
 * to both events, so replacing List notifies both. RemoveAt shifts the indices so they keep
 * pointing at the same phones, and ToDto/FromDto carry the selections as IsMain and IsNotification
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Phone;

namespace DRADELIN.Base.Classes
{
    [Serializable]
    public class Phones : JsonObject
    {
        public const string ClassDescriptionConst = "Список телефонов";
        private const string Delimiter = "_";
        public const string ListFC = "Phones_List";
     
        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        /// <summary>
        /// The list is readonly and never null; the List setter copies into it rather than
        /// replacing it.
        /// </summary>
        [JsonIgnore]
        private readonly List<PhoneInfo> _list = new List<PhoneInfo>();

        [JsonProperty]
        public IEnumerable<PhoneInfo> List
        {
            get => _list;
            // A null value just empties the list. The stored indices are not reset, so they apply
            // to the new contents.
            set
            {
                _list.Clear();
                if (value != null)
                    _list.AddRange(value);

                ListChanged.SafeInvoke();
            }
        }

        /// <summary>
        /// The first, second and third phones by position, or null when the list is shorter.
        /// </summary>
        [JsonIgnore]
        public PhoneInfo FirstPhone => List.FirstOrDefault();
        [JsonIgnore]
        public PhoneInfo SecondPhone => List.Skip(1).FirstOrDefault();
        [JsonIgnore]
        public PhoneInfo ThirdPhone => List.Skip(2).FirstOrDefault();

        /// <summary>
        /// An empty list gives "". Two phones give their formatted forms joined as "a,b".
        /// </summary>
        public string SplitPhones(string separator = ",")
        {
            var phoneString = "";
            if (_list != null)
            {
               phoneString = string.Join(separator, _list.Select(x => x.FormattedPhone));
            }

            return phoneString;
        }

        [JsonProperty] private int _notificationIndex = -1;

        public int NotificationIndex
        {
            get => _notificationIndex;
            // Any integer is stored unchecked; out-of-range values are handled when the phone is
            // resolved.
            set
            {
                _notificationIndex = value;
                FireNotificationPhoneCahnged();
            }
        }

        public event Action<PhoneInfo> NotificationPhoneCahnged;

        private void FireNotificationPhoneCahnged()
        {
            // Subscribers get the resolved phone, which may be a fallback, not the phone at the
            // raw index.
            NotificationPhoneCahnged.SafeInvoke(NotificationPhone);
        }

        [JsonIgnore]
        public PhoneInfo NotificationPhone
        {
            get
            {
                if (0 >= _list.Count) return null;

                // Example: list [invalid, valid] with index 0 returns element 1, and so does index
                // -1 or 5. If no phone is valid the result is null.
                if (0 <= NotificationIndex && _list.Count > NotificationIndex && _list[NotificationIndex].IsValid)
                    return _list[NotificationIndex];


                return List.FirstOrDefault(p => p.IsValid);
            }
            set
            {
                // The phone is found by reference; a phone not in the list stores -1, which falls
                // back to the first valid phone.
                NotificationIndex = value == null ? -1 : _list.FindIndex(p => p == value);
            }
        }

        [JsonIgnore]
        public string NotificationClearingNumber
        {
            get
            {
                var notificationPhone = NotificationPhone;
                // The resolved phone is valid whenever it is not null, so this gives "" exactly
                // when the list has no valid phone.
                return notificationPhone?.IsValid == true ? notificationPhone.ClearingPhone : "";
            }
        }

        [JsonProperty] private int _mainIndex = -1;

        public int MainIndex
        {
            get => _mainIndex;
            set
            {
                _mainIndex = value;
                FireMainPhoneCahnged();
            }
        }

        public event Action<PhoneInfo> MainPhoneCahnged;

        private void FireMainPhoneCahnged()
        {
            MainPhoneCahnged.SafeInvoke(MainPhone);
        }

        [JsonIgnore]
        public PhoneInfo MainPhone
        {
            get
            {
                if (0 >= _list.Count) return null;

                // Resolved the same way as NotificationPhone: the phone at the stored index if
                // valid, else the first valid one.
                if (0 <= MainIndex && _list.Count > MainIndex && _list[MainIndex].IsValid)
                    return _list[MainIndex];


                return List.FirstOrDefault(p => p.IsValid);
            }
            set
            {
                // The lookup is by reference; a phone not in the list gives -1.
                MainIndex = value == null ? -1 : _list.FindIndex(p => p == value);
            }
        }

        [JsonIgnore]
        public string MainClearingNumber
        {
            get
            {
                var mainPhone = MainPhone;
                return mainPhone?.IsValid == true ? mainPhone.ClearingPhone : "";
            }
        }

        public Phones()
        {
            // These subscriptions let the List setter raise both selection events through
            // ListChanged.
            ListChanged += FireNotificationPhoneCahnged;
            ListChanged += FireMainPhoneCahnged;
        }

        public event Action ListChanged;

        public void Remove(PhoneInfo phone)
        {
            // Not found means nothing happens.
            var ind = _list.FindIndex(p => p == phone);
            if (0 <= ind) RemoveAt(ind);
        }
        public bool TryRemove(PhoneInfo phone, out Exception e)
        {
            return ExceptionsEater.TryCallDefault(() => Remove(phone), out e);
        }

        public void Add(PhoneInfo phone)
        {
            if (phone == null) return;

            // The events fire only when the list was empty before this add; later adds raise
            // nothing.
            var first = _list.Count == 0;

            _list.Add(phone);

            if (!first) return;

            FireNotificationPhoneCahnged();
            FireMainPhoneCahnged();
        }

        public void AddRange(IEnumerable<PhoneInfo> phones)
        {
            var first = _list.Count == 0;

            // List<T>.AddRange throws on null, so phones must not be null. If the list was empty,
            // both events fire even when phones adds nothing.
            _list.AddRange(phones);

            if (!first) return;

            FireNotificationPhoneCahnged();
            FireMainPhoneCahnged();
        }

        public void RemoveAt(int index)
        {
            // A negative index or one past the end throws before anything changes.
            if (0 > index || index >= _list.Count) throw new IndexOutOfRangeException();

            _list.RemoveAt(index);

            // Example: with four phones and NotificationIndex 3, removing index 1 sets it to 2,
            // the same phone. Removing the selected phone sets -1, so the fallback applies. The
            // setter already fires the event, so subscribers may get it twice.
            if (index < NotificationIndex)
                NotificationIndex--;

            else if (index == NotificationIndex)
                NotificationIndex = -1;

            FireNotificationPhoneCahnged();

            if (index < MainIndex)
                MainIndex--;

            else if (index == MainIndex)
                MainIndex = -1;

            FireMainPhoneCahnged();
        }

        public bool TryRemoveAt(int index, out Exception e)
        {
            return ExceptionsEater.TryCallDefault(() => RemoveAt(index), out e);
        }

        public int IndexOf(PhoneInfo phone)
        {
            return _list.IndexOf(phone);
        }

        public override void Clear()
        {
            // Resetting the indices first raises each event while the phones are still present;
            // after the list is emptied, both events fire again with null.
            NotificationIndex = -1;
            MainIndex = -1;
            _list.Clear();

            FireNotificationPhoneCahnged();
            FireMainPhoneCahnged();
        }
        public override string ClassDescription => ClassDescriptionConst;
        public override string ShortValue => $"{_list.Count}";
        public override bool IsEmpty => 0 >= _list.Count;

        /// <summary>
        /// An empty list has no MainPhone and is never valid; so is a list with any unparsed entry.
        /// </summary>
        public override bool IsValid => List.All(pi => pi.IsValid) && MainPhone?.IsValid == true;

        public override bool Remove(System.Data.SqlClient.SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override bool IsFullyCompleted => false;

        public override void SetFieldsValues(FieldGroup group)
        {

        }

        public override FieldGroup GetFieldsValues()
        {
            return null;
        }


        public List<PhoneDto> ToDto(CommonPermitionLevels level)
        {
            var list = new List<PhoneDto>();

            // The flags follow the getters' rules, but the fallback picks the first DTO with a
            // non-empty OriginalPhone instead of the first valid phone. Example: indices -1 and
            // DTO originals ["", "x"] mark element 1 as both main and notification.
            if (List != null && List.Count() > 0)
            {
                list = List.Select(x => x.ToDto(level)).ToList();

                if (0 > NotificationIndex || list.Count <= NotificationIndex ||
                    string.IsNullOrEmpty(list[NotificationIndex].OriginalPhone))
                {
                    if (list.FirstOrDefault(x => !string.IsNullOrEmpty(x.OriginalPhone)) != null)
                        list.FirstOrDefault(x => !string.IsNullOrEmpty(x.OriginalPhone)).IsNotification = true;
                }
                else
                {
                    list[NotificationIndex].IsNotification = true;
                }

                if (0 > MainIndex || list.Count <= MainIndex || string.IsNullOrEmpty(list[MainIndex].OriginalPhone))
                {
                    if (list.FirstOrDefault(x => !string.IsNullOrEmpty(x.OriginalPhone)) != null)
                        list.FirstOrDefault(x => !string.IsNullOrEmpty(x.OriginalPhone)).IsMain = true;
                }
                else
                {
                    list[MainIndex].IsMain = true;
                }
            }

            return list;
        }

        public static Phones FromDto(List<PhoneDto> phones)
        {
            var item = new Phones();
            if (phones != null && phones.Count > 0)
            {
                // Setting List fires both events, and each index assignment fires its event again.
                // FindIndex gives -1 when no DTO carries the flag, which falls back to the first
                // valid phone.
                item.List = phones.Select(x => PhoneInfo.FromDto(x));
                item.MainIndex = phones.FindIndex(x => x.IsMain);
                item.NotificationIndex = phones.FindIndex(x => x.IsNotification);
            }

            // Null or empty input gives an empty Phones with both indices at -1.
            return item;
        }
    }
}
