/*
 * Phone list set operations compare PhoneInfo entries by their ClearingPhone value, and a string
 * extension formats a number with masking and locality options.
 */
using System.Collections.Generic;
using System.Linq;

using DRADELIN.Base.Classes;
using DRADELIN.Phone;

namespace DRADELIN.Base.Helpers
{
    public class MergeOptions
    {
    }

    public static class PhoneHelper
    {
        private class ClearNumberPhoneComparer : IEqualityComparer<PhoneInfo>
        {
            public bool Equals(PhoneInfo x, PhoneInfo y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                // Two nulls count as equal and one null as different; otherwise only ClearingPhone
                // decides, so entries differing in other fields still match.
                return x.ClearingPhone == y.ClearingPhone;
            }

            public int GetHashCode(PhoneInfo obj) => obj.ClearingPhone.GetHashCode();
        }

        public static string MaskIfNeed(this string instance, bool mask, bool international)
        {
            // The format string is two letters, m or s for mask then i or l for international:
            // mask true and international false gives "ml". A null phone number yields an empty
            // string.
            return instance.CreatePhoneNumber(international)?.ToString(new string(new[] { mask ? 'm' : 's', international ? 'i' : 'l' })) ?? "";
        }

        public static Phones MergePhones(this Phones instance,
            Phones data,
            MergeOptions options = null)
        {
            var res = new Phones();
            instance = instance ?? new Phones();
            data = data ?? new Phones();
            // A null list on either side acts as empty; Union yields instance entries first, then
            // data entries, keeping the first entry for each ClearingPhone.
            res.AddRange(instance.List.Union(data.List, new ClearNumberPhoneComparer()));
            return res;
        }

        public static Phones ExceptPhones(this Phones instance,
            Phones data,
            MergeOptions options = null)
        {
            var res = new Phones();
            instance = instance ?? new Phones();
            data = data ?? new Phones();
            // Yields instance entries whose ClearingPhone is absent from data, each ClearingPhone
            // once.
            res.AddRange(instance.List.Except(data.List, new ClearNumberPhoneComparer()));
            return res;
        }

        public static Phones IntersectPhones(this Phones instance,
            Phones data,
            MergeOptions options = null)
        {
            var res = new Phones();
            instance = instance ?? new Phones();
            data = data ?? new Phones();
            // Yields instance entries whose ClearingPhone also occurs in data, each ClearingPhone
            // once.
            res.AddRange(instance.List.Intersect(data.List, new ClearNumberPhoneComparer()));
            return res;
        }
    }
}
