/*
 * Extends the base connection settings with one FastReplay flag, set by the constructor and
 * changeable afterwards through its property.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;


namespace Brimeto.GalneNix.Connections.Replay
{
	public class ReplayConnectionSettings : ConnectionSettings
	{
		private bool fastReplay = false;
		public bool FastReplay
		{
			get { return this.fastReplay; }
			set { this.fastReplay = value; }
		}

		public ReplayConnectionSettings(bool fastReplay)
		{
			this.FastReplay = fastReplay;
		}
	}
}
