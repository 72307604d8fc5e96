using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Core.SettingsManager
{
    /// <summary>
    /// An event handler that provides notification that a set of settings have changed.
    /// </summary>
    /// <param name="sender">The object who initiated this event.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);
    /// <summary>
    /// An interface that represents a generic settings store.
    /// </summary>
    public interface ISettingsStore
    {
        /// <summary>
        /// Called once (normally the first time a settings manager is loaded), to set the default value for each setting.
        /// Clears the list and re-adds from the sent dictionary.
        /// Only accepted object values in dictionary are int, string, bool
        /// </summary>
        /// <param name="defaultsDictionary">A dictionary of settings names and their default values.</param>
        void SetDefaults(Dictionary<string, object> defaultsDictionary);
                
        /// <summary>
        /// Save an integer value by name.
        /// </summary>
        /// <param name="name">The name of the setting</param>
        /// <param name="value">The value of the setting</param>
        void Save(String name, Int32 value);
        /// <summary>
        /// Save a string value by name.
        /// </summary>
        /// <param name="name">The name of the setting</param>
        /// <param name="value">The value of the setting</param>
        void Save(String name, String value);
        /// <summary>
        /// Save a boolean value by name.
        /// </summary>
        /// <param name="name">The name of the setting</param>
        /// <param name="value">The value of the setting</param>
        void Save(String name, Boolean value);

        /// <summary>
        /// Load an integer by name.
        /// </summary>
        /// <param name="name">The name of the setting to load</param>
        /// <param name="defaultValue">A default value in the event this setting is not found.</param>
        /// <returns>The value of the setting, if present, otherwise the default value</returns>
        Int32 Load(String name, Int32 defaultValue);
        /// <summary>
        /// Load a string by name.
        /// </summary>
        /// <param name="name">The name of the setting to load</param>
        /// <param name="defaultValue">A default value in the event this setting is not found.</param>
        /// <returns>The value of the setting, if present, otherwise the default value</returns>
        String Load(String name, String defaultValue);
        /// <summary>
        /// Load a boolean by name.
        /// </summary>
        /// <param name="name">The name of the setting to load</param>
        /// <param name="defaultValue">A default value in the event this setting is not found.</param>
        /// <returns>The value of the setting, if present, otherwise the default value</returns>
        Boolean Load(String name, Boolean defaultValue);

        /// <summary>
        /// Save an ordered list of Int32 values, by name.
        /// </summary>
        /// <param name="name">The name of the setting</param>
        /// <param name="values">An ordered list of values associated with this setting name.</param>
        void Save(String name, IList<Int32> values);
        /// <summary>
        /// Save an ordered list of String values, by name.
        /// </summary>
        /// <param name="name">The name of the setting</param>
        /// <param name="values">An ordered list of values associated with this setting name.</param>
        void Save(String name, IList<String> values);
        /// <summary>
        /// Save an ordered list of boolean values, by name.
        /// </summary>
        /// <param name="name">The name of the setting</param>
        /// <param name="values">An ordered list of values associated with this setting name.</param>
        void Save(String name, IList<Boolean> values);

        /// <summary>
        /// Loads an array of strings by name.
        /// </summary>
        /// <param name="name">The name of the array to load</param>
        /// <param name="defaultValue">The default array of strings in the event that the requested name is not found.</param>
        /// <returns>An array of strings if the setting name can be found, otherwise the default array of strings.</returns>
        IList<String> Load(String name, IList<String> defaultValue);
        /// <summary>
        /// Loads an array of Int32 by name.
        /// </summary>
        /// <param name="name">The name of the array to load</param>
        /// <param name="defaultValue">The default array of Int32 in the event that the requested name is not found.</param>
        /// <returns>An array of Int32 if the setting name can be found, otherwise the default array of Int32.</returns>
        IList<Int32> Load(String name, IList<Int32> defaultValue);
        /// <summary>
        /// Loads an array of booleans by name.
        /// </summary>
        /// <param name="name">The name of the array to load</param>
        /// <param name="defaultValue">The default array of booleans in the event that the requested name is not found.</param>
        /// <returns>An array of booleans if the setting name can be found, otherwise the default array of booleans.</returns>
        IList<Boolean> Load(String name, IList<Boolean> defaultValue);
    }

}
