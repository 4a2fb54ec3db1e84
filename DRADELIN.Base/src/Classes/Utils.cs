/*
 * Extension helpers for three jobs: merging contact persons into a list or into a client's
 * ContactPersons, pulling phone digit strings out of free text, and giving a gender its Russian
 * display name. Both MergeContactPersons overloads use MergeContactPerson for the match-or-add
 * rule and then assign the merged collection back to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.FrameworkExtensions;
using DRADELIN.Base.Contacts;

namespace DRADELIN.Base.Classes
{
    /// <summary>
    /// Вспомогательные методы для работы с классами
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Matches on ClientCode. Every existing entry with that code gets its Type and AddInfo
        /// overwritten and keeps its other data; only when no entry matches is the person object
        /// itself appended. A null list or null person does nothing.
        /// </summary>
        public static void MergeContactPerson(this List<ContactPerson> list, ContactPerson person)
        {
            if (list == null || person == null)
            {
                return;
            }

            var exec = true;
            var items = list.Where(c => c.ClientCode == person.ClientCode);

            foreach (var i in items)
            {
                i.Type = person.Type;
                i.AddInfo = person.AddInfo;
                exec = false;
            }

            if (exec)
            {
                list.Add(person);
            }
        }

        public static void MergeContactPersons(this IContact client, ContactPerson person)
        {
            if (client == null || person == null)
            {
                return;
            }

            // Merges into CloneSelf of the current collection, or into a new ContactPersons when
            // the client has none, and then assigns that collection back to client.ContactPersons.
            var persons = client.ContactPersons?.CloneSelf() ?? new ContactPersons();


            persons.List.MergeContactPerson(person);

            client.ContactPersons = persons;
        }

        public static void MergeContactPersons(this IContact client, IEnumerable<ContactPerson> persons)
        {
            if (client == null || persons == null)
            {
                return;
            }

            var contactPersons = client.ContactPersons?.CloneSelf() ?? new ContactPersons();

            // Persons are merged one at a time, so a later person with the same ClientCode
            // overwrites the Type and AddInfo set by an earlier one. Null entries are skipped by
            // MergeContactPerson.
            foreach (var person in persons)
            {
                contactPersons.List.MergeContactPerson(person);
            }

            client.ContactPersons = contactPersons;
        }

        /// <summary>
        /// Получить телефоны из строки
        /// </summary>
        public static IEnumerable<string> GetPhonesFromSearchString(this string instance, int digitsThreshold = 1)
        {
            // Splits on commas, trims and drops blank parts, then extracts phones from each part;
            // null input gives an empty sequence. With the default threshold of 1, "8 900
            // 000-00-00, abc" yields only the variants from the first part, because "abc" has no
            // digits.
            return instance?
                       .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?
                       .Select(s => s.Trim())?
                       .Where(s => !string.IsNullOrEmpty(s))?
                       .SelectMany(item => item.GetPhonesFromString(digitsThreshold)) ??
                   Enumerable.Empty<string>();
        }

        /// <summary>
        /// Получить телефоны из строки
        /// </summary>
        public static IEnumerable<string> GetPhonesFromString(this string instance, int digitsThreshold = 1)
        {
            if (instance == null)
            {
                yield break;
            }

            // Keeps only digits, so "8 (900) 000-00-00" becomes "89000000000". Fewer digits than
            // digitsThreshold yield nothing. Because this is an iterator, none of this runs until
            // the result is enumerated.
            var digits = instance.Where(char.IsDigit).ToArray();

            if (digitsThreshold > digits.Length)
            {
                yield break;
            }

            var phone = new string(digits);
            yield return phone;

            // An 11-digit number starting with 8 is also returned with the 8 replaced by 7, so the
            // example above gives "89000000000" and then "79000000000".
            if (digits[0] != '8' || digits.Length != 11)
            {
                yield break;
            }

            digits[0] = '7';
            yield return new string(digits);
        }

        public static string ToBaseViewRepresentation(this Gender gender)
        {
            switch (gender)
            {
                case Gender.Unknown:
                    return "Неизвестно";

                case Gender.Male:
                    return "Мужской";

                case Gender.Female:
                    return "Женский";
            }
            // Any Gender value not listed above gives an empty string.
            return "";
        }
    }
}
