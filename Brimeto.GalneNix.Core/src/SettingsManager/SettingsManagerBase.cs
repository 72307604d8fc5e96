using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brimeto.GalneNix.Core.SettingsManager
{
	public partial class SettingsManagerBase
	{
		#region Events

		/// <summary>
		/// An event that client can use to be notified whenever
		/// a setting changes.
		/// </summary>
		public event SettingsChangedEventHandler SettingsChanged;

		#endregion Events

		#region Private Fields

		/// <summary>
		/// Each Load on the store reads the whole file again, so values are cached by name after
		/// the first read. Entries are never evicted; ClearValueCache drops them all at once.
		/// </summary>
		private ISettingsStore _store;
		private Dictionary<string, object> _valueCache;
        /// <summary>
        /// Subclasses fill this through Defaults. Each value must have the exact type its getter
        /// casts to (int, string, double, the enum type, List&lt;string&gt;, List&lt;bool&gt; or
        /// List&lt;int&gt;). A mismatch throws InvalidCastException on the first read of that name.
        /// </summary>
        private readonly Dictionary<string, object> _defaults = new Dictionary<string, object>();

		#endregion Private Fields

		#region Constructor

		public SettingsManagerBase(ISettingsStore store)
		{
			_store = store;
			this._valueCache = new Dictionary<string, object>();
		}

		#endregion Constructor

		#region Utility Methods

		/// <summary>
		/// Clears the value cache, so that values will be read again from store.
		/// </summary>
		public void ClearValueCache()
		{
			// A fresh dictionary replaces the old one rather than clearing it in place, so the
			// next Get for each name goes back to the store.
			this._valueCache = new Dictionary<string, object>();
		}

		/// <summary>
		/// Saves a new value to the store, and if there's a change to the value that was last read
		/// then updates the value cache, so that future property calls will get the new value out of the store.
		/// </summary>
		protected void SetStringValue(string name, string value)
		{
			if (name == null)
			{
				return;
			}

			// Null is stored as an empty string, so setting null over an empty value is not a
			// change and raises no event.
			if (value == null)
			{
				value = string.Empty;
			}

			// The current value is read first, which loads it into the cache if needed. An
			// unchanged value is not written again and listeners are not notified.
			if (this.GetStringValue(name) != value)
			{
				// The cache is updated before the store. If the store fails to write, it only logs
				// the error, so the cache still holds the new value for this session.
				this._valueCache[name] = value;
				this._store.Save(name, value);
				if (this.SettingsChanged != null)
				{
					// Listeners run on the caller's thread, after the value is already in the
					// cache and the file.
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Saves a new date/time value to the store, and if there's a change to the value that was last read
		/// then updates the value cache, so that future property calls will get the new value out of the store.
		/// </summary>
		protected void SetDateTimeValue(string name, DateTime? value)
		{
			// The "o" round-trip format keeps the DateTimeKind and the full tick precision, so
			// GetDateTimeValue can parse the value back exactly. Null is stored as an empty
			// string, which reads back as null.
			if (value.HasValue)
				this.SetStringValue(name, value.Value.ToString("o", CultureInfo.InvariantCulture));
			else
				this.SetStringValue(name, string.Empty);
		}

		/// <summary>
		/// Saves a new value to the store, and if there's a change to the value that was last read
		/// then updates the value cache, so that future property calls will get the new value out of the store.
		/// </summary>
		protected void SetIntValue(string name, int value)
		{
			if (name == null)
			{
				return;
			}

			if (this.GetIntValue(name) != value)
			{
				this._valueCache[name] = value;
				this._store.Save(name, value);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Saves a new value to the store, and if there's a change to the value that was last read
		/// then updates the value cache, so that future property calls will get the new value out of the store.
		/// </summary>
		protected void SetBoolValue(string name, bool value)
		{
			if (name == null)
			{
				return;
			}

			if (this.GetBoolValue(name) != value)
			{
				this._valueCache[name] = value;
				this._store.Save(name, value);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Saves a new value to the store, and if there's a change to the value that was last read
		/// then updates the value cache, so that future property calls will get the new value out of the store.
		/// </summary>
		protected void SetEnumValue(string name, object value)
		{
			if (name == null)
			{
				return;
			}

			// The value's runtime type selects the enum that is read back for comparison. Passing
			// null for the value throws here.
			bool hasValueChanged = !GetEnumValue(name, value.GetType()).Equals(value);

            if (hasValueChanged)
			{
				this._valueCache[name] = value;
				// Enum names are stored, not numbers, so renaming an enum member loses saved
				// values. Those values then read back as the enum's zero value.
				this._store.Save(name, value.ToString());
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Saves a new double value to the store, and if there's a change to the value that was last read
		/// then updates the value cache, so that future property calls will get the new value out of the store.
		/// </summary>
		protected void SetDoubleValue(string name, double value)
		{
			if (name == null)
			{
				return;
			}

			if (this.GetDoubleValue(name) != value)
			{
				this._valueCache[name] = value;
				this._store.Save(name, value.ToString(CultureInfo.InvariantCulture));
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected bool GetBoolValue(string name)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				var defaultValue = this._defaults.ContainsKey(name)
					? (bool)this._defaults[name]
					: false;

				this._valueCache[name] = this._store.Load(name, defaultValue);
			}

			return (bool)this._valueCache[name];
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected int GetIntValue(string name)
		{
			// ContainsKey is used instead of checking the value, because a cached value may
			// legitimately be 0, an empty string or null.
			if (!this._valueCache.ContainsKey(name))
			{
				var defaultValue = this._defaults.ContainsKey(name)
					? (int)this._defaults[name]
					: 0;

				this._valueCache[name] = this._store.Load(name, defaultValue);
			}

			return (int)this._valueCache[name];
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected object GetEnumValue(string name, Type type)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				// An empty stored value is treated the same as a missing attribute, so the default
				// is used in both cases.
				string valueString = this._store.Load(name, "");
				if (string.IsNullOrEmpty(valueString) && this._defaults.ContainsKey(name))
				{
					this._valueCache[name] = this._defaults[name];
				}
				else if (Enum.IsDefined(type, valueString))
				{
					this._valueCache[name] = Enum.Parse(type, valueString, true);
				}
				else
				{
					// An unknown or empty name with no default gives the enum's zero value, even
					// if no member has that value.
					this._valueCache[name] = Activator.CreateInstance(type);
				}
			}

			return this._valueCache[name];
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected double GetDoubleValue(string name)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				var val = 0.0;
				string valueString = this._store.Load(name, "");
				if (string.IsNullOrEmpty(valueString) && this._defaults.ContainsKey(name))
				{
					// Doubles are stored and read as invariant-culture strings, so "1.5" means the
					// same under any user locale.
					val = (double) this._defaults[name];
				}
				else if (!string.IsNullOrEmpty(valueString))
				{
					try
					{
						// Text that fails to parse gives 0.0, not the default, and that 0.0 is
						// cached until ClearValueCache.
						val = double.Parse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture);
					}
					catch (Exception)
					{
						// parse failure
					}
				}

				this._valueCache[name] = val;
			}

			var value = (double)this._valueCache[name];

			return value;
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected string GetStringValue(string name)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				var defaultValue = this._defaults.ContainsKey(name)
					? (string)this._defaults[name]
					: string.Empty;

				// Only a missing attribute falls back to the default. An attribute that is present
				// but empty is returned as an empty string.
				this._valueCache[name] = this._store.Load(name, defaultValue);
			}
			
			return (string)this._valueCache[name];
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected DateTime? GetDateTimeValue(string name)
		{
			var valueString = this.GetStringValue(name);
			if (String.IsNullOrEmpty(valueString))
				return null;

			try
			{
				return DateTime.ParseExact(valueString, "o", CultureInfo.InvariantCulture,
						DateTimeStyles.RoundtripKind);
			}
			catch(Exception exception)
			{
				// A value that cannot be parsed is logged at debug level and reads as null. The
				// bad text stays in the file and in the cache.
				var logger = Log.Instance(this);
				logger.Debug(string.Format("Could not parse DateTime value at {0}.", name), exception);
				return null;
			}
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected List<string> GetStringArray(string name)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				var defaultValue = this._defaults.ContainsKey(name)
					? (List<string>)this._defaults[name]
					: new List<string>();
				
				// When the attribute is missing or empty, the store also writes the default back
				// to the file, so reading a list can modify the file.
				this._valueCache[name] = this._store.Load(name, defaultValue);
			}

			// A copy is returned, so callers that change the list cannot alter the cached value
			// without calling the matching Set method.
			return new List<string>((List<string>) this._valueCache[name]);
		}

		/// <summary>
		/// Saves the list to the store and the value cache,
		/// and notifies listeners.
		/// </summary>
		protected void SetStringArray(string name, List<string> values)
		{
			var currentValues = this.GetStringArray(name);

			// This compares references. The list from GetStringArray is always a fresh copy, so
			// every call saves and notifies. The same holds for the bool and int list setters.
			if (currentValues != values)
			{
				// The caller's own list is cached, not a copy. Changing it later changes what the
				// next Get returns, until the cache is cleared.
				this._valueCache[name] = values;
				this._store.Save(name, values);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected List<bool> GetBooleanArray(string name)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				var defaultValue = this._defaults.ContainsKey(name)
					? (List<bool>)this._defaults[name]
					: new List<bool>();
				
				this._valueCache[name] = this._store.Load(name, defaultValue);
			}

			return new List<bool>((List<bool>) this._valueCache[name]);
		}

		/// <summary>
		/// Saves the list to the store and the value cache,
		/// and notifies listeners.
		/// </summary>
		protected void SetBooleanArray(string name, List<bool> values)
		{
			var currentValues = this.GetBooleanArray(name);

			if (currentValues != values)
			{
				this._valueCache[name] = values;
				this._store.Save(name, values);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// Read value from value cache
		/// or store.
		/// </summary>
		protected List<int> GetIntegerArray(string name)
		{
			if (!this._valueCache.ContainsKey(name))
			{
				var defaultValue = this._defaults.ContainsKey(name)
				                   	? (List<int>)this._defaults[name]
				                   	: new List<int>();

				this._valueCache[name] = this._store.Load(name, defaultValue);
			}

			return new List<int>((List<int>)this._valueCache[name]);
		}

		/// <summary>
		/// Saves the list to the store and the value cache,
		/// and notifies listeners.
		/// </summary>
		protected void SetIntegerArray(string name, List<int> values)
		{
			var currentValues = this.GetIntegerArray(name);

			if (currentValues != values)
			{
				this._valueCache[name] = values;
				this._store.Save(name, values);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}
		#endregion Utility Methods

		#region Default Values
		/// <summary>
		/// Protected use to access the defaults dictionary.
		/// </summary>
		protected Dictionary<string, object> Defaults { get { return _defaults; } }

		#endregion Default Values
	}
}
