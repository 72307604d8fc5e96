/*
 * Carries the names of changed settings to event handlers, either as one key wrapped in a new list
 * or as a list that is kept as passed, not copied.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Core.SettingsManager
{
	public class SettingsChangedEventArgs : EventArgs
	{
        public List<string> ChangedKeys { get; private set; }
        
        public SettingsChangedEventArgs(string changedKey)
        {
            ChangedKeys = new List<string>(1);
            ChangedKeys.Add(changedKey);
        }

        public SettingsChangedEventArgs(List<string> changedKeys)
        {
            ChangedKeys = changedKeys;
        }

	}
}
