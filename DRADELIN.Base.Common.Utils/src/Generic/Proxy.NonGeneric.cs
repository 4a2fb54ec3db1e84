using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using DRADELIN.Base.Common.Utils.Reflection;

namespace DRADELIN.Base.Common.Utils.Generic
{
	/// <summary>
	/// Base of the proxies: on creation it takes a copy of the origin's public properties (through
	/// the proxy's own setters), so it keeps the values the origin had at that moment. Properties
	/// written as GetValue/SetValue keep their values here, by property name.
	/// </summary>
	public class Proxy
	{
		private readonly Dictionary<string, object> _proxyValues = new Dictionary<string, object>();

		public Proxy(object origin)
		{
			if (origin == null)
			{
				throw new ArgumentNullException(nameof(origin));
			}

			ReflectionUtils.FillObject(this, origin, BindingFlags.Instance | BindingFlags.Public);
		}

		/// <summary>
		/// The value kept for the property that the lambda names, or its type's default.
		/// </summary>
		protected T GetValue<T>(Expression<Func<T>> property)
		{
			var name = GetPropertyName(property);

			lock (_proxyValues)
			{
				return _proxyValues.TryGetValue(name, out var value) && value is T typed ? typed : default(T);
			}
		}

		/// <summary>
		/// Keeps the value for the calling property.
		/// </summary>
		protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			lock (_proxyValues)
			{
				_proxyValues[propertyName] = value;
			}
		}

		private static string GetPropertyName<T>(Expression<Func<T>> property)
		{
			if (property == null)
			{
				throw new ArgumentNullException(nameof(property));
			}

			var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
			if (body is MemberExpression member)
			{
				return member.Member.Name;
			}

			throw new ArgumentException("The expression must name a property", nameof(property));
		}
	}
}
