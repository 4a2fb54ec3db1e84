/*
 * Builds, combines, filters and applies dictionaries of merge items keyed by property name, each
 * item pairing a source and a target value. CreateFinishedProperties collects the source side
 * through GetMergeProperties and mixes the target side in, so a key found on only one side ends up
 * readonly and unchecked. FixContactPersons splits the aggregate "ContactPersons" entry into
 * "ContactPerson_N" entries, and ApplyContactPersonsNewObject reads those keys back.
 * MeanfullChanges and FilterNotEquals select the entries that differ. Equality goes through
 * MergeEqualityFactory, and several methods change the dictionary they are given.
 */
namespace DRADELIN.Base.MergeUtils
{
	using global::System;
	using global::System.Collections;
	using global::System.Collections.Generic;
	using DRADELIN.Base.Classes;
	using DRADELIN.Base.DaData;
	using global::System.Linq;
	using DRADELIN.Base.MergeUtils;
	using DRADELIN.Base.Common.Utils.Enumerable;
	using Newtonsoft.Json;
	using Fio = DRADELIN.Base.Classes.Fio;


	public static class MergeHelper
	{
		/// <summary>
		/// The source flag picks the side that receives instance, and the other side is always
		/// marked missing. Checked defaults to !readOnly. Example: CreateItem(x, false, false,
		/// true, "N") gives Checked true, NotExistsSource false, NotExistsTarget true, Source x and
		/// Target default.
		/// </summary>
		public static MergeItem<T> CreateItem<T>(this T instance, bool readOnly, bool notExists, bool source, string displayName, bool? @checked = null)
		{
			var result = new MergeItem<T>
			{
				Readonly = readOnly,
				Checked = @checked ?? !readOnly,
				NotExistsSource = !source || notExists,
				NotExistsTarget = source || notExists,
				Name = displayName,
				Source = source ? instance : default(T),
				Target = source ? default(T) : instance
			};

			return result;
		}

		/// <summary>
		/// Merges targetItems into sourceItems in place and returns sourceItems. The source flag
		/// tells which side the items in targetItems describe.
		/// </summary>
		public static Dictionary<string, IMergeItem> MixInTo(this Dictionary<string, IMergeItem> targetItems, Dictionary<string, IMergeItem> sourceItems, string mergeTypeCode, bool source)
		{
			if (targetItems == null)
			{
				throw new ArgumentNullException(nameof(targetItems));
			}

			if (sourceItems == null)
			{
				throw new ArgumentNullException(nameof(sourceItems));
			}

			foreach (var pair in targetItems)
			{
				// A key known to one side only is copied over with its other side cleared and
				// marked missing. It is made readonly and unchecked, since there is nothing to
				// choose between.
				if (!sourceItems.ContainsKey(pair.Key))
				{
					sourceItems[pair.Key] = pair.Value;

					if (source)
					{
						sourceItems[pair.Key].NotExistsTarget = true;
						sourceItems[pair.Key].Target = null;
					}
					else
					{
						sourceItems[pair.Key].NotExistsSource = true;
						sourceItems[pair.Key].Source = null;
					}

					sourceItems[pair.Key].Readonly = true;
					sourceItems[pair.Key].Checked = false;
				}
				else
				{
					// For a shared key, only the side named by source is copied, so the other side
					// already stored in sourceItems survives.
					if (source)
					{
						sourceItems[pair.Key].NotExistsSource = pair.Value.NotExistsSource;
						sourceItems[pair.Key].Source = pair.Value.Source;
					}
					else
					{
						sourceItems[pair.Key].NotExistsTarget = pair.Value.NotExistsTarget;
						sourceItems[pair.Key].Target = pair.Value.Target;
					}
				}
			}

			return sourceItems;
		}

		/// <summary>
		/// Works the same as the dictionary overload, but the incoming side comes from
		/// instance.GetMergeProperties and the result is written into items.
		/// </summary>
		public static Dictionary<string, IMergeItem> MixInTo(this IPropertiesMergeable instance, Dictionary<string, IMergeItem> items, string mergeTypeCode, bool source)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			foreach (var pair in instance.GetMergeProperties(mergeTypeCode, source))
			{
				if (!items.ContainsKey(pair.Key))
				{
					items[pair.Key] = pair.Value;

					if (source)
					{
						items[pair.Key].NotExistsTarget = true;
						items[pair.Key].Target = null;
					}
					else
					{
						items[pair.Key].NotExistsSource = true;
						items[pair.Key].Source = null;
					}

					items[pair.Key].Readonly = true;
					items[pair.Key].Checked = false;
				}
				else
				{
					if (source)
					{
						items[pair.Key].NotExistsSource = pair.Value.NotExistsSource;
						items[pair.Key].Source = pair.Value.Source;
					}
					else
					{
						items[pair.Key].NotExistsTarget = pair.Value.NotExistsTarget;
						items[pair.Key].Target = pair.Value.Target;
					}
				}
			}

			return items;
		}

		public static Dictionary<string, IMergeItem> CreateFinishedProperties(this IPropertiesMergeable source, IPropertiesMergeable target, string mergeTypeCode)
		{
			// The source object's properties form the base dictionary. The target's properties
			// then fill in the Target side, and keys that only the target has become readonly,
			// unchecked, source-missing entries.
			var newTarget = source.GetMergeProperties(mergeTypeCode, true);

			return target.MixInTo(newTarget, mergeTypeCode, false);
		}

		/// <summary>
		/// Always passes ignoreLessValidFio as true, so this check can remove the "Fio" entry from
		/// changes as a side effect.
		/// </summary>
		public static bool HasMeanfullChanges(
			this Dictionary<string, IMergeItem> changes,
			bool ignoreEquals,
			bool ignoreReadonlyUnchecked,
			bool ignoreNotExistsSource,
			bool ignoreNotExistsTarget,
			bool ignoreNullTarget,
			bool ignoreNullSource)
		{
			return changes.MeanfullChanges(
				ignoreEquals,
				ignoreReadonlyUnchecked,
				ignoreNotExistsSource,
				ignoreNotExistsTarget,
				ignoreNullTarget,
				ignoreNullSource,
				true).Any();
		}

		/// <summary>
		/// The Fio step runs at call time and edits the dictionary. The filter below is deferred
		/// and reads the dictionary only when the result is enumerated. A null dictionary yields an
		/// empty sequence.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, IMergeItem>> MeanfullChanges(
			this Dictionary<string, IMergeItem> changes,
			bool ignoreEquals,
			bool ignoreReadonlyUnchecked,
			bool ignoreNotExistsSource,
			bool ignoreNotExistsTarget,
			bool ignoreNullTarget,
			bool ignoreNullSource,
			bool ignoreLessValidFio = true)
		{
			//заглушка для обхода ошибки в DataFix
			//по правилу:
			//1) оба не существуют - игнорируются
			//2) оба существуют - включается в выборку авторезолва
			//3) существующий включается в выборку авторезолва, несуществующий - игнорируется
			//В конкретном случае Фио загружаетя из Ларго, если человек не найден, бросается ошибка
			//и в физ.лицо добавляется пустое заначение Фио
			//Чтобы обойти это ограничения добавляется фильтр - если одно из значений Фио пустое - 
			//запись удаляется из списка объединений и не попадает в список расхождений
			//P.S. нельзя так же ориентироваться на RecognitionResult.NotFound, т.к. в Ларго может вернуть 
			//Успешное распознавание, но без значения ФИО
			//P.P.S: в этом же случае начинает работать режим автоматического объединения
			if (ignoreLessValidFio && changes != null && changes.ContainsKey("Fio"))
			{
				var fioChanges = changes["Fio"];

				// This step is skipped when either side is missing or is not a Fio instance.
				if (!fioChanges.NotExistsSource && !fioChanges.NotExistsTarget)
				{
					var sItem = fioChanges.Source as Fio;
					var tItem = fioChanges.Target as Fio;

					if (sItem != null && tItem != null)
					{
						if (sItem.RecognitionResult == RecognitionResult.Success
							&& tItem.RecognitionResult != RecognitionResult.Success)
						{
							//если ФИО в новом значении распознано - пихаем его, языком все вылижет БД
							changes.Remove("Fio");
						}
						else
						{
							// Word counts are nullable. If either Result is null, the comparison
							// below is false and the entry stays. Example: a source of three words
							// against a target of two removes "Fio".
							var sItemLength = sItem.Result?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
							var tItemLength = tItem.Result?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;

							//если новые ФИО имеет слов в составе больше чем старое - тоже пихаем
							if (sItemLength > tItemLength)
							{
								changes.Remove("Fio");
							}
						}
					}
				}
			}

			//Конец заглушки

			return changes
				?.Where(pair =>
						pair.Value != null &&
						(ignoreReadonlyUnchecked || pair.Value.Checked || !pair.Value.Readonly) &&
						(ignoreNotExistsSource || !pair.Value.NotExistsSource) &&
						(ignoreNotExistsTarget || !pair.Value.NotExistsTarget) &&
						(ignoreNullTarget || pair.Value?.Target != null) &&
						(ignoreNullSource || pair.Value?.Source != null) &&
						(ignoreEquals || !pair.Value.AreEqual()))
			   ?? Enumerable.Empty<KeyValuePair<string, IMergeItem>>();
		}

		/// <summary>
		/// Replaces the aggregate "ContactPersons" entry with one entry per person. Incoming people
		/// (Source) are paired with stored people (Target) by ClientCode.
		/// </summary>
		public static Dictionary<string, IMergeItem> FixContactPersons(this Dictionary<string, IMergeItem> instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (!instance.ContainsKey("ContactPersons"))
			{
				return instance;
			}

			var overall = instance["ContactPersons"] as MergeItem<ContactPersons>;

			// The aggregate entry is removed before the type check, so an entry of another type is
			// dropped with nothing added in its place.
			instance.Remove("ContactPersons");

			if (overall == null)
			{
				return instance;
			}

			// A side marked missing counts as an empty list, and null persons are skipped.
			var incoming = (overall.NotExistsSource ? null : overall.Source)
						   ?.List?.NotNull()
						   ?.ToList()
						   ?? new List<ContactPerson>();

			var stored = (overall.NotExistsTarget ? null : overall.Target)
						 ?.List?.NotNull()
						 ?.ToList()
						 ?? new List<ContactPerson>();

			var newKeyString = "ContactPerson_";

			var newKeyCount = 0;

			// A missing side on the aggregate makes every generated entry readonly and unchecked,
			// whatever the aggregate's own flags say.
			var readonlyFlag = overall.Readonly || overall.NotExistsTarget || overall.NotExistsSource;

			var checkFlag = overall.Checked && !overall.NotExistsTarget && !overall.NotExistsSource;

			foreach (var incomingItem in incoming)
			{
				// The first stored person with the same ClientCode becomes the Target, and matched
				// stored persons are not reused by the second loop. Dictionary.Add throws if a
				// ContactPerson_N key already exists.
				var target = stored.RemoveWhere(p => p.ClientCode == incomingItem.ClientCode);

				instance.Add(
					$"{newKeyString}{newKeyCount}",
					new MergeItem<ContactPerson>
					{
						Readonly = readonlyFlag,
						Checked = checkFlag,
						Name = $"Контактное лицо {newKeyCount}",
						NotExistsSource = overall.NotExistsSource,
						Source = incomingItem,

						NotExistsTarget = overall.NotExistsTarget,
						Target = target.Count > 0 ? target[0] : null
					});
				newKeyCount++;
			}

			// Stored persons left without an incoming match get a null Source. Numbering continues
			// from the first loop: two incoming and one leftover give keys _0, _1 and _2.
			foreach (var storedItem in stored)
			{
				instance.Add(
					$"{newKeyString}{newKeyCount}",
					new MergeItem<ContactPerson>
					{
						Readonly = readonlyFlag,
						Checked = checkFlag,
						Name = $"Контактное лицо {newKeyCount}",
						NotExistsSource = overall.NotExistsSource,
						Source = null,

						NotExistsTarget = overall.NotExistsTarget,
						Target = storedItem
					});
				newKeyCount++;
			}

			return instance;
		}

		public static Dictionary<string, IMergeItem> FilterNotEquals(this Dictionary<string, IMergeItem> instance)
		{
			if (instance == null)
			{
				return null;
			}

			// A null value counts as equal through AreEqual, so it is dropped. Only entries whose
			// sides differ remain.
			var items = instance
				.Where(p => !p.Value.AreEqual())
				?.ToDictionary(p => p.Key, p => p.Value);

			if (items == null)
			{
				return null;
			}

			return items;
		}

		/// <summary>
		/// Null counts as equal, and so do two missing sides. If only one side is missing, the
		/// sides are not equal. If both exist, MergeEqualityFactory decides.
		/// </summary>
		public static bool AreEqual(this IMergeItem instance)
		{
			if (instance == null)
			{
				return true;
			}

			return (instance.NotExistsSource && instance.NotExistsTarget)
				   || (!instance.NotExistsSource && !instance.NotExistsTarget
					   && MergeEqualityFactory.Instance.Compare(instance.Source, instance.Target));
		}

		/// <summary>
		/// Same rule as the IMergeItem overload, but it compares the serialized JSON strings stored
		/// in the DTO.
		/// </summary>
		public static bool AreEqual(this MergeItemDto instance)
		{
			if (instance == null)
			{
				return true;
			}

			return (instance.NotExistsSource && instance.NotExistsTarget)
				   || (!instance.NotExistsSource && !instance.NotExistsTarget &&

					   MergeEqualityFactory.Instance.Compare<string>(instance.Source, instance.Target));
		}

		/// <summary>
		/// Builds a new list from the non-null persons of instance, leaving instance's list
		/// unchanged. It then applies the "ContactPerson_N" entries made by FixContactPersons.
		/// </summary>
		public static ContactPersons ApplyContactPersonsNewObject(this ContactPersons instance, Dictionary<string, IMergeItem> changes)
		{
			if (changes == null)
			{
				throw new ArgumentNullException(nameof(changes));
			}

			var result = instance?.List
						   ?.NotNull()
						   ?.ToList()
						 ?? new List<ContactPerson>();

			var cpString = "ContactPerson_";

			// Keys are ordered by their numeric suffix, so _10 comes after _2. A suffix that is
			// not an integer makes int.Parse throw FormatException.
			foreach (var change in changes
				.Where(p => p.Key.StartsWith(cpString))
				.ToDictionary(
					p => int.Parse(p.Key.Substring(cpString.Length)), p => p.Value)
				.OrderBy(p => p.Key)
				.Select(p => p.Value)
				.NotNull()
				.ToList())
			{
				// An empty Target means the stored person is gone, so every person with the
				// Source's ClientCode is removed. When both sides are empty, nothing changes.
				if (change.NotExistsTarget || change.Target == null)
				{
					if (!change.NotExistsSource && change.Source != null)
					{
						result.RemoveWhere(cp => cp.ClientCode == ((ContactPerson)change.Source).ClientCode);
					}

					continue;
				}

				// An empty Source with a Target present appends the Target person.
				if (change.NotExistsSource || change.Source == null)
				{
					if (!change.NotExistsTarget && change.Target != null)
					{
						result.Add((ContactPerson)change.Target);
					}

					continue;
				}

				// With both sides present, every person whose ClientCode matches the Target's is
				// replaced by the Target.
				for (var i = 0; i < result.Count; i++)
				{
					if (result[i].ClientCode == ((ContactPerson)change.Target).ClientCode)
					{
						result[i] = (ContactPerson)change.Target;
					}
				}
			}

			return new ContactPersons
			{
				List = result
			};
		}
	}
}
