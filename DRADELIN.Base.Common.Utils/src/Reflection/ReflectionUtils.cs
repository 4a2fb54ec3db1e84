/*
 * Reflection helpers that read constants, walk base-class chains, convert boxed values, and read,
 * write or copy members by name, non-public ones included. The two generic-subclass methods share
 * one loop that climbs BaseType until it reaches object. GetDistance builds on the lazy
 * GetTypeTree walk. Member access looks up a property first and falls back to a field of the same
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRADELIN.Base.Common.Utils.Enumerable;

namespace DRADELIN.Base.Common.Utils.Reflection
{
	public static class ReflectionUtils
	{
		public static IEnumerable<TValue> GetConstantsOfType<TType, TValue>()
		{
			return GetConstantsOfType<TValue>(typeof(TType));
		}

		public static IEnumerable<TValue> GetConstantsOfType<TValue>(this Type instance)
		{
			if (null == instance)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			// Only const fields count (literal, not readonly), public and static, inherited ones
			// included. The field type must equal TValue exactly, so an int constant is not
			// returned when asking for long, and the sequence is evaluated lazily.
			return instance
				.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
				.Where(fi => fi.IsLiteral && !fi.IsInitOnly && typeof(TValue)== fi.FieldType)
				.Select(fi => fi.GetValue(null))
				.OfType<TValue>();
		}

		public static bool IsSubclassOfGeneric (this Type instance, Type generic)
		{
			if (null == instance || null == generic)
			{
				return false;
			}

			// Each step first tests plain assignability, which covers closed types and interfaces,
			// then compares the open generic definition: List<int> against typeof(List<>) matches
			// on the first step.
			while (null != instance && typeof(object) != instance)
			{
				if (generic.IsAssignableFrom(instance))
				{
					return true;
				}

				var cur = instance.IsGenericType ? instance.GetGenericTypeDefinition() : instance;
				if (generic == cur)
				{
					return true;
				}

				instance = instance.BaseType;
			}

			return false;
		}

		/// <summary>
		/// Same walk as IsSubclassOfGeneric, but it returns the matching type: for class Foo :
		/// Base&lt;int&gt;, asking for typeof(Base&lt;&gt;) returns Base&lt;int&gt;, whose type
		/// arguments can then be read; null means no match.
		/// </summary>
		public static Type GetSubclassOfGeneric(this Type instance, Type generic)
		{
			if (null == instance || null == generic)
			{
				return null;
			}

			while (null != instance && typeof(object) != instance)
			{
				if (generic.IsAssignableFrom(instance))
				{
					return generic;
				}

				var cur = instance.IsGenericType ? instance.GetGenericTypeDefinition() : instance;
				if (generic == cur)
				{
					return instance;
				}

				instance = instance.BaseType;
			}

			return null;
		}

		public static object GetDefault(this Type type, object defaultValue = null)
		{
			if (null == type)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// The supplied default is kept only if it is an instance of type; otherwise value
			// types get their boxed zero value and reference types get null, so
			// typeof(int).GetDefault("x") returns 0.
			if (null == defaultValue || !type.IsInstanceOfType(defaultValue))
			{
				defaultValue = type.IsValueType ? Activator.CreateInstance(type) : null;
			}

			return defaultValue;
		}

		public static T GetValueOfType<T>(this object value)
		{
			return (T)GetValueOfType(value, typeof(T));
		}

		public static object GetValueOfType(this object value, Type type)
		{
			if (null == type)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// Null is accepted only for reference types; Nullable<T> counts as a value type here,
			// so it throws too.
			if (null == value)
			{
				if (type.IsValueType)
				{
					throw new ArgumentNullException(nameof(value));
				}
				return null;
			}

			// Integer and DateTime targets go through Convert, so "42" or 42L become an int, while
			// out-of-range values throw OverflowException.
			if (typeof(int) == type)
			{
				return Convert.ToInt32(value);
			}

			if (typeof(long) == type)
			{
				return Convert.ToInt64(value);
			}

			if (typeof(short) == type)
			{
				return Convert.ToInt16(value);
			}

			if (typeof(string) == type)
			{
				return value.ToString();
			}

			if (typeof(DateTime) == type)
			{
				return Convert.ToDateTime(value);
			}

			// These are plain unboxing casts that need the exact boxed type: (double)(object)1
			// throws InvalidCastException.
			if (typeof(bool) == type)
			{
				return (bool) value;
			}

			if (typeof(decimal) == type)
			{
				return (decimal) value;
			}

			if (typeof(double) == type)
			{
				return (double) value;
			}

			if (typeof(byte[]) == type)
			{
				return (byte[]) value;
			}

			throw new NotSupportedException();
		}

		public static T CreateInstance<T>(params object[] values)
		{
			return (T) Activator.CreateInstance(typeof(T), values);
		}

		public static T GetPrivateFieldOrProperty<T>(this object instance, string propertyName)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			// Public and non-public instance members of the runtime type are searched, property
			// before field. The field path casts without a type check, while the property path
			// first checks that T can hold the property type.
			var prop = instance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (null == prop)
			{
				var field = instance.GetType().GetField(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (null == field)
				{
					throw new ArgumentException("property or field not found");
				}

				return (T)field.GetValue(instance);
			}

			if (!prop.CanRead)
			{
				throw new ArgumentException("property has no getter");
			}

			if (!typeof(T).IsAssignableFrom(prop.PropertyType))
			{
				throw new ArgumentException("incorrect type of property");
			}

			return (T)prop.GetValue(instance);
		}

		public static void SetPrivateFieldOrProperty<T>(this object instance, string propertyName, T value)
		{
			SetPrivateFieldOrProperty(instance, propertyName, (object) value);
		}

		public static void SetPrivateFieldOrProperty(this object instance, string propertyName, object value)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			var prop = instance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (null == prop)
			{
				var field = instance.GetType().GetField(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (null == field)
				{
					throw new ArgumentException("property or field not found");
				}

				field.SetValue(instance, value);
				return;
			}

			if (!prop.CanWrite)
			{
				throw new ArgumentException("property has no getter");
			}

			// IsInstanceOfType is false for null, so null can be written through a field but never
			// through a property.
			if (!prop.PropertyType.IsInstanceOfType(value))
			{
				throw new ArgumentException("incorrect type of property");
			}

			prop.SetValue(instance, value);
		}

		public static void FillObject(this object to, object from, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
		{
			if (to == null)
			{
				throw new ArgumentNullException(nameof(to));
			}

			if (from == null)
			{
				throw new ArgumentNullException(nameof(from));
			}

			// Only instance members can be copied; flags that include Static or lack Instance
			// throw.
			if ((bindingFlags & BindingFlags.Static) != 0 || (bindingFlags & BindingFlags.Instance) == 0)
			{
				throw new NotSupportedException();
			}

			var fromProps = from.GetType().GetProperties(bindingFlags)
				.Where(p => p.CanRead)
				.NotNull()
				.ToList();

			var fromFields = from.GetType().GetFields(bindingFlags)
				.NotNull()
				.ToList();

			var toFields = to.GetType().GetFields(bindingFlags)
				.NotNull()
				.ToList();

			var toProps = to.GetType().GetProperties(bindingFlags)
				.Where(p => p.CanWrite)
				.NotNull()
				.ToList();

			// Members match by name and an assignable type. Properties are copied before fields,
			// so with the default flags an auto-property's non-public backing field, copied
			// afterwards, decides the final value.
			foreach (var getter in fromProps)
			{
				var setter = toProps.FirstOrDefault(p => p.PropertyType.IsAssignableFrom(getter.PropertyType) && p.Name == getter.Name);
				if (null != setter)
				{
					setter.SetValue(to, getter.GetValue(from));
				}
			}

			foreach (var fieldFrom in fromFields)
			{
				var fieldTo = toFields.FirstOrDefault(f => f.FieldType.IsAssignableFrom(fieldFrom.FieldType) && f.Name == fieldFrom.Name);
				if (null != fieldTo)
				{
					fieldTo.SetValue(to, fieldFrom.GetValue(from));
				}
			}
		}

		/// <summary>
		/// As an iterator it runs its argument checks only when enumeration starts, not at the
		/// call. It yields the type itself, then each base type up to object.
		/// </summary>
		public static IEnumerable<Type> GetTypeTree (this Type type)
		{
			if (null == type)
			{
				throw new ArgumentNullException(nameof(type));
			}

			if (type.IsInterface)
			{
				throw new AggregateException();
			}

			while (null != type)
			{
				yield return type;

				type = type.BaseType;
			}
		}

		public static IEnumerable<Type> GetTypeTree<T>()
		{
			return GetTypeTree(typeof(T));
		}

		public static int? GetDistance (this Type sourceType, Type targetType)
		{
			if (null == sourceType)
			{
				throw new ArgumentNullException(nameof(sourceType));
			}

			if (null == targetType)
			{
				throw new ArgumentNullException(nameof(targetType));
			}

			// An implemented interface gets int.MaxValue as its distance, and one not implemented
			// gets null.
			if (targetType.IsInterface)
			{
				return sourceType.GetInterfaces().Contains(targetType)
					? int.MaxValue
					: (int?)null;
			}

			// Otherwise the distance counts BaseType steps: string to object is 1, a type to
			// itself is 0, and a type outside the chain gives null.
			var i = 0;
			foreach (var type in GetTypeTree(sourceType))
			{
				if (type == targetType)
				{
					return i;
				}

				++i;
			}

			return null;
		}
	}
}
