/*
 * Persists settings as attributes on one root element of an XML file, one attribute per setting
 * name. Every load and save rereads the file through LoadRootElement, and every save writes the
 * whole element back. Scalars are stored as their own text, while lists are joined with a pipe
 * separator and split and converted back with the invariant culture. Integer and boolean text that
 * cannot be parsed falls back to the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.GalneNix.Core.SettingsManager
{
	/// <summary>
	/// Settings store that uses an xml file to store its data.
	/// </summary>
	public class XmlSettingsStore : ISettingsStore
	{
		#region Private Fields

		/// <summary>
		/// Separates list items inside one attribute value, so an item whose own text contains this
		/// character comes back as extra items on load.
		/// </summary>
		private const char ItemSeparator = '|';
		private string _settingsFilePath;

		#endregion Private Fields

		#region Constructor

		public XmlSettingsStore(string settingsFilePath)
		{
			SettingsFilePath = settingsFilePath;
		}

		#endregion Constructor

		#region Public Properties

		public string SettingsFilePath
		{
			get { return _settingsFilePath; }
			private set { _settingsFilePath = value; }
		}

		#endregion Public Properties

		#region Private Methods

		/// <summary>
		/// If loading throws, the unreadable file is copied beside itself with an ".obsolete"
		/// suffix, overwriting any earlier copy, and replaced by an empty root, so stored values
		/// are lost but the caller still gets an element.
		/// </summary>
		private XElement LoadRootElement()
		{
			if (!File.Exists(SettingsFilePath))
			{
				CreateDefaultSettingsFile();
			}

			XElement settingsElement = null;
			try
			{
				settingsElement = XElement.Load(SettingsFilePath);
			}
			catch (Exception)
			{
				// could not read file.
				// try to back up, and create a new file.
				File.Copy(SettingsFilePath, SettingsFilePath + ".obsolete", true);

				CreateDefaultSettingsFile();
				settingsElement = XElement.Load(SettingsFilePath);
			}

			return settingsElement;
		}

		/// <summary>
		/// Deletes any existing file, creates the parent directory when needed, and writes an empty
		/// Settings root.
		/// </summary>
		private void CreateDefaultSettingsFile()
		{
			if (File.Exists(SettingsFilePath))
			{
				File.Delete(SettingsFilePath);
			}

			var path = Path.GetDirectoryName(SettingsFilePath);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			var settingsElement = new XElement("Settings");
			settingsElement.Save(SettingsFilePath);
		}

		/// <summary>
		/// Returns null rather than an empty string when the attribute is absent, which lets the
		/// string Load tell absence from a stored empty value.
		/// </summary>
		private string GetAttributeValue(XElement settingsElement, XName name)
		{
			var attr = settingsElement.Attributes().Where(a => a.Name == name).SingleOrDefault();
			return attr != null ? attr.Value : null;
		}

		/// <summary>
		/// Sets the attribute.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		private void SetAttributeValue(string name, object value)
		{
			// Reloads the file, sets one attribute and saves the whole element; a null value
			// removes the attribute, and any failure is logged and swallowed, so callers get no
			// sign the value was not stored.
			try
			{
				var settingsElement = this.LoadRootElement();
				settingsElement.SetAttributeValue(name, value);
				settingsElement.Save(this.SettingsFilePath);
			}
			catch (Exception exception)
			{
				var logger = Log.Instance(this);
				logger.Error(string.Format("Failed to save setting '{0}' with value '{1}'.", name, value != null ? value.ToString() : "null"), exception);
			}
		}

		#endregion Private Methods

		#region ISettingStore Methods
		/// <summary>
		/// Ignores the dictionary; this store takes defaults only from each Load call's
		/// defaultValue argument.
		/// </summary>
		public void SetDefaults(Dictionary<string, object> defaultsDictionary)
		{
		}

		public void Save(string name, int value)
		{
			this.SetAttributeValue(name, value);
		}

		public void Save(string name, string value)
		{
			this.SetAttributeValue(name, value);
		}

		public void Save(string name, bool value)
		{
			this.SetAttributeValue(name, value);
		}
		
		/// <summary>
		/// Missing, empty or unparsable text returns defaultValue, e.g. "42" gives 42 but "abc"
		/// gives the default.
		/// </summary>
		public int Load(string name, int defaultValue)
		{
			var value = defaultValue;
			var settingsElement = this.LoadRootElement();
			var valueString = this.GetAttributeValue(settingsElement, name);
			if (!string.IsNullOrEmpty(valueString))
			{
				try
				{
					value = int.Parse(valueString, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					// parse failure
				}
			}

			return value;
		}
		
		/// <summary>
		/// An attribute that is present but empty returns the empty string, not defaultValue.
		/// </summary>
		public string Load(string name, string defaultValue)
		{
			var settingsElement = this.LoadRootElement();
			var value = this.GetAttributeValue(settingsElement, name) ?? defaultValue;

			return value;
		}
		
		/// <summary>
		/// Booleans saved through the object overload are written as "true" or "false", which
		/// bool.Parse reads back; any other text returns defaultValue.
		/// </summary>
		public bool Load(string name, bool defaultValue)
		{
			var value = defaultValue;
			var settingsElement = this.LoadRootElement();
			var valueString = this.GetAttributeValue(settingsElement, name);
			if (!string.IsNullOrEmpty(valueString))
			{
				try
				{
					value = bool.Parse(valueString);
				}
				catch (Exception)
				{
					// parse failure
				}
			}

			return value;
		}

		#region Array methods

		public void Save(string name, IList<int> values)
		{
			var strValue = this.ConvertToCommaSeparatedValue(values);
			this.SetAttributeValue(name, strValue);
		}

		public void Save(string name, IList<string> values)
		{
			var strValue = this.ConvertToCommaSeparatedValue(values);
			this.SetAttributeValue(name, strValue);
		}

		public void Save(string name, IList<bool> values)
		{
			var strValue = this.ConvertToCommaSeparatedValue(values);
			this.SetAttributeValue(name, strValue);
		}

		public IList<string> Load(string name, IList<string> defaultValue)
		{
			return this.GetArrayValue(name, defaultValue);
		}

		public IList<int> Load(string name, IList<int> defaultValue)
		{
			return this.GetArrayValue(name, defaultValue);
		}

		public IList<bool> Load(string name, IList<bool> defaultValue)
		{
			return this.GetArrayValue(name, defaultValue);
		}

		/// <summary>
		/// When the attribute is missing or empty, the default list is written to the file before
		/// it is returned, so a load can also save.
		/// </summary>
		private IList<T> GetArrayValue<T>(string name, IList<T> defaultValue)
		{
			var element = this.LoadRootElement();
			if ((element == null) ||
				(element.Attribute(name) == null) ||
				(string.IsNullOrEmpty(element.Attribute(name).Value)))
			{
				this.SaveArrayValue(name, defaultValue);
				return defaultValue;
			}

			return this.GetList<T>(element.Attribute(name).Value);
			
		}

		/// <summary>
		/// Converts each piece with Convert.ChangeType, e.g. "1|2|3" as int gives 1, 2, 3; a piece
		/// that does not convert throws, because no fallback is used here.
		/// </summary>
		private IList<T> GetList<T>(string separatedValues)
		{
			return separatedValues.Split(ItemSeparator).Select(s => Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture)).Cast<T>().ToList();
		}

		private void SaveArrayValue<T>(string name, IList<T> values)
		{
			var strValue = this.ConvertToCommaSeparatedValue(values);
			this.SetAttributeValue(name, strValue);
		}

		/// <summary>
		/// Skips null items, and since the separator is added only once the text is non-empty,
		/// leading empty strings vanish: "", "a" gives "a", while "a", "", "b" gives "a||b".
		/// </summary>
		private string ConvertToCommaSeparatedValue<T>(IList<T> values)
		{
			var current = string.Empty;
			foreach (var element in values)
			{
				if (element == null)
				{
					continue;
				}

				if (!string.IsNullOrEmpty(current))
				{
					current += ItemSeparator;
				}

				// Items are joined with the invariant culture's text, which matches the
				// invariant parse used when the list is read.
				current += Convert.ToString(element, CultureInfo.InvariantCulture);
			}

			return current;
		}

		/// <summary>
		/// The array saves bind to this string overload.
		/// </summary>
		private void SetAttributeValue(string name, string value)
		{
			try
			{
				var settingsElement = this.LoadRootElement();
				settingsElement.SetAttributeValue(name, value);
				settingsElement.Save(this.SettingsFilePath);
			}
			catch (Exception exception)
			{
				var logger = Log.Instance(this);
				logger.Error(string.Format("Failed to save setting '{0}' with value '{1}'.", name, value ?? "null"), exception);
			}
		}

		#endregion

		#endregion
	}
}
