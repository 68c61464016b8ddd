/*
 * Wraps a JSON-shaped tree of Dictionary<string, object>, List<object> and plain values so callers
 * can read and write it with indexers and casts. Every indexer returns a Wrapper_DoNotUseDirectly
 * around the raw value, and nothing is copied. MutableDictionary and Array keep the very
 * collection given to them, so a write through any view changes the shared tree. Loading and
 * saving go through JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// A JSON object that is read and written through loosely typed values:
/// dict["key"] = 5; int n = (int)dict["key"]; string s = dict["a"]["b"].WithDefault("none");
/// </summary>
public class MutableDictionary
{
	/// <summary>
	/// Kept by reference: the constructor stores the passed dictionary itself, so its owner sees
	/// every later write.
	/// </summary>
	public Dictionary<string, object> hashtable { get; private set; }

	public MutableDictionary() : this(new Dictionary<string, object>()) {}

	public MutableDictionary(Dictionary<string, object> dictionary)
	{
		hashtable = dictionary;
	}

	/// <summary>Loads the JSON file at path.</summary>
	public MutableDictionary(string path) : this(JSON.DeserializeString(File.ReadAllText(path, Encoding.UTF8))) {}

	/// <summary>Loads the JSON text of the stream, from its position to its end.</summary>
	public MutableDictionary(Stream stream) : this(JSON.DeserializeString(new StreamReader(stream, Encoding.UTF8).ReadToEnd())) {}

	public static MutableDictionary DeserializeJSON(string json)
	{
		return new MutableDictionary(JSON.DeserializeString(json));
	}

	public Wrapper_DoNotUseDirectly this[string key]
	{
		get
		{
			object value;
			// A missing key is not an error here: TryGetValue leaves value null, and the casts
			// later turn that into null or an exception.
			hashtable.TryGetValue(key, out value);
			return new Wrapper_DoNotUseDirectly(value);
		}
		// Assigning null keeps the key with a null value rather than removing it, so HasKey stays
		// true.
		set { hashtable[key] = value == null ? null : value.value; }
	}

	public bool HasKey(string key)
	{
		return hashtable.ContainsKey(key);
	}

	public string Serialize()
	{
		return JSON.Serialize(hashtable);
	}

	public void SaveToFile(string path)
	{
		JSON.SaveToFile(path, hashtable);
	}

	/// <summary>A JSON array of values.</summary>
	public class Array
	{
		internal readonly List<object> list;

		public Array() : this(new List<object>()) {}

		public Array(List<object> list)
		{
			this.list = list;
		}

		public int Count { get { return list.Count; } }

		public Wrapper_DoNotUseDirectly this[int index]
		{
			get { return new Wrapper_DoNotUseDirectly(list[index]); }
			set { list[index] = value == null ? null : value.value; }
		}

		/// <summary>
		/// Adds the item's own dictionary, so later edits to item show in the array.
		/// </summary>
		public void Add(MutableDictionary item)
		{
			list.Add(item.hashtable);
		}
	}

	/// <summary>
	/// One value (or a missing one) of a MutableDictionary, converted on a cast to the type it is read as.
	/// </summary>
	public class Wrapper_DoNotUseDirectly
	{
		internal readonly object value;

		internal Wrapper_DoNotUseDirectly(object value)
		{
			this.value = value;
		}

		public Wrapper_DoNotUseDirectly this[string key]
		{
			// Chained reads such as w["a"]["b"] need w to hold a dictionary; a missing value casts
			// to null, so the lookup then throws.
			get { return ((MutableDictionary)this)[key]; }
			set { ((MutableDictionary)this)[key] = value; }
		}

		public Wrapper_DoNotUseDirectly this[int index]
		{
			get { return ((Array)this)[index]; }
			set { ((Array)this)[index] = value; }
		}

		/// <summary>The value as a T, or defaultValue when it is missing or not a T.</summary>
		public T WithDefault<T>(T defaultValue)
		{
			if (value is T)
			{
				return (T)value;
			}
			// Converts only between non-string IConvertible types. A stored long 300 read with
			// WithDefault(0.0) gives 300.0; read as a byte it overflows and falls back to
			// defaultValue. A stored string "5" read as an int gives defaultValue.
			if (value is IConvertible && !(value is string) && typeof(IConvertible).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(string))
			{
				try
				{
					return (T)Convert.ChangeType(value, typeof(T));
				}
				catch (Exception)
				{
				}
			}
			return defaultValue;
		}

		T Required<T>()
		{
			if (value == null)
			{
				throw new InvalidCastException("The value is missing");
			}
			// Unlike WithDefault, strings are converted here too: (int) on "5" gives 5, while on
			// "abc" Convert.ChangeType throws to the caller.
			return (T)Convert.ChangeType(value, typeof(T));
		}

		public static implicit operator Wrapper_DoNotUseDirectly(string value) { return new Wrapper_DoNotUseDirectly(value); }
		/// <summary>
		/// int and float are widened to long and double before storing, so a value written as 5
		/// passes the is-check of WithDefault&lt;long&gt;.
		/// </summary>
		public static implicit operator Wrapper_DoNotUseDirectly(int value) { return new Wrapper_DoNotUseDirectly((long)value); }
		public static implicit operator Wrapper_DoNotUseDirectly(long value) { return new Wrapper_DoNotUseDirectly(value); }
		public static implicit operator Wrapper_DoNotUseDirectly(float value) { return new Wrapper_DoNotUseDirectly((double)value); }
		public static implicit operator Wrapper_DoNotUseDirectly(MutableDictionary value) { return new Wrapper_DoNotUseDirectly(value == null ? null : value.hashtable); }
		public static implicit operator Wrapper_DoNotUseDirectly(Array value) { return new Wrapper_DoNotUseDirectly(value == null ? null : value.list); }
		public static implicit operator Wrapper_DoNotUseDirectly(List<object> value) { return new Wrapper_DoNotUseDirectly(value); }

		public static explicit operator string(Wrapper_DoNotUseDirectly w) { return w.value == null ? null : Convert.ToString(w.value, System.Globalization.CultureInfo.InvariantCulture); }
		public static explicit operator int(Wrapper_DoNotUseDirectly w) { return w.Required<int>(); }
		public static explicit operator long(Wrapper_DoNotUseDirectly w) { return w.Required<long>(); }
		/// <summary>
		/// Only this nullable cast lets a missing value through as null; the plain (long) cast
		/// throws on it.
		/// </summary>
		public static explicit operator long?(Wrapper_DoNotUseDirectly w) { return w.value == null ? (long?)null : w.Required<long>(); }
		public static explicit operator float(Wrapper_DoNotUseDirectly w) { return w.Required<float>(); }
		public static explicit operator byte(Wrapper_DoNotUseDirectly w) { return w.Required<byte>(); }

		public static explicit operator MutableDictionary(Wrapper_DoNotUseDirectly w)
		{
			if (w.value == null)
			{
				return null;
			}
			var dictionary = w.value as Dictionary<string, object>;
			if (dictionary == null)
			{
				throw new InvalidCastException("Not a dictionary: " + w.value);
			}
			return new MutableDictionary(dictionary);
		}

		public static explicit operator Array(Wrapper_DoNotUseDirectly w)
		{
			if (w.value == null)
			{
				return null;
			}
			var list = w.value as List<object>;
			if (list == null)
			{
				throw new InvalidCastException("Not an array: " + w.value);
			}
			return new Array(list);
		}
	}
}
