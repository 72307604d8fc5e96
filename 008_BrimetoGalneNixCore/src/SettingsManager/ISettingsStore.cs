using System.Collections.Generic;

namespace Brimeto.GalneNix.Core.SettingsManager
{
    public interface ISettingsStore
    {
		/// <summary>
		/// Pass in a dictionary of default values to be used.
		/// Clears the list and re-adds from the sent dictionary.
		/// Only accepted object values in dictionary are int, string, bool
		/// </summary>
		void SetDefaults(Dictionary<string, object> defaultsDictionary);

    	/// <summary>
    	/// Base method to saves int to the underlying store.
    	/// </summary>
    	void Save(string name, int value);

		/// <summary>
		/// Base method to save string to the underlying store.
		/// </summary>
		void Save(string name, string value);

		/// <summary>
		/// Base method to save bool to the underlying store.
		/// </summary>
		void Save(string name, bool value);
	
		/// <summary>
		/// Base method to load int from the underlying store.
		/// </summary>
		int Load(string name, int defaultValue);
		
		/// <summary>
		/// Base method to load string from the underlying store.
		/// </summary>
		string Load(string name, string defaultValue);
		
		/// <summary>
		/// Base method to load bool from the underlying store.
		/// </summary>
		bool Load(string name, bool defaultValue);

		/// <summary>
		/// Saves supplied list of integers using the supplied setting name.
		/// </summary>
		void Save(string name, IList<int> values);

		/// <summary>
		/// Saves supplied list of strings using the supplied setting name.
		/// </summary>
		void Save(string name, IList<string> values);

		/// <summary>
		/// Saves supplied list of booleans using the supplied setting name.
		/// </summary>
		void Save(string name, IList<bool> values);

		/// <summary>
		/// Returns string list identified by name from the underlying store or default value.
		/// </summary>
		IList<string> Load(string name, IList<string> defaultValue);

		/// <summary>
		/// Returns int list identified by name from the underlying store or default value.
		/// </summary>
		IList<int> Load(string name, IList<int> defaultValue);

		/// <summary>
		/// Returns boolean list identified by name from the underlying store or default value.
		/// </summary>
		IList<bool> Load(string name, IList<bool> defaultValue);
	}
}
