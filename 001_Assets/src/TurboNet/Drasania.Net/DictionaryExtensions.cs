using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Typed reads of decoded JSON. A number may be read as any numeric type; other values must have the asked type.
	/// </summary>
	public static class DictionaryExtensions
	{
		/// <summary>The value under key; when there is none, the one create makes, kept under key.</summary>
		public static V GetOrAdd<K, V> (this IDictionary<K, V> dictionary, K key, Func<V> create)
		{
			V value;
			if (!dictionary.TryGetValue (key, out value)) {
				dictionary [key] = value = create ();
			}
			return value;
		}

		public static T GetValue<T> (this IDictionary<String, object> dictionary, String key, T defaultValue)
		{
			object value;
			if (dictionary == null || !dictionary.TryGetValue (key, out value) || value == null) {
				return defaultValue;
			}
			return Convert<T> (key, value);
		}

		public static T GetRequiredValue<T> (this IDictionary<String, object> dictionary, String key)
		{
			object value;
			if (dictionary == null || !dictionary.TryGetValue (key, out value)) {
				throw new KeyNotFoundException ("Missing required value '" + key + "'");
			}
			if (value == null) {
				if (default(T) != null) {
					throw new InvalidCastException ("Required value '" + key + "' is null");
				}
				return default(T);
			}
			return Convert<T> (key, value);
		}

		static T Convert<T> (String key, object value)
		{
			if (value is T) {
				return (T)value;
			}
			Type type = Nullable.GetUnderlyingType (typeof(T)) ?? typeof(T);
			if (IsNumber (value) && IsNumber (type)) {
				return (T)System.Convert.ChangeType (value, type);
			}
			throw new InvalidCastException ("Value '" + key + "' is a " + value.GetType ().Name + ", not a " + typeof(T).Name);
		}

		static bool IsNumber (object value)
		{
			return value is long || value is int || value is double || value is float;
		}

		static bool IsNumber (Type type)
		{
			return type == typeof(long) || type == typeof(int) || type == typeof(double) || type == typeof(float);
		}
	}
}
