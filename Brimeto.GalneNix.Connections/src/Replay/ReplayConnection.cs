/*
 * Base for connections that replay a stream rather than talk to a live device. It keeps sending
 * disabled and holds replay settings in a typed field that is kept in step with the base class
 * settings.
 */
using System.IO;
using Brimeto.GalneNix.Connections.Streams;

namespace Brimeto.GalneNix.Connections.Replay
{
	public class ReplayConnection : StreamConnection
	{
		protected ReplayConnectionSettings _settings;

		/// <summary>
		/// Setting goes through the virtual SetSettings, so subclasses can hook changes while both
		/// settings fields stay in step.
		/// </summary>
		public ReplayConnectionSettings Settings
		{
			get { return _settings; }
			set { SetSettings(value); }
		}

		public ReplayConnection(Stream stream) : base(stream)
		{
			_settings = new ReplayConnectionSettings(false);
			base.settings = _settings;
			CanSendData = false;
		}

		public ReplayConnection(Stream stream, bool transferOwnership) : base(stream, transferOwnership)
		{
			_settings = new ReplayConnectionSettings(false);
			base.settings = _settings;
			CanSendData = false;
		}

		public override bool Open()
		{
			bool opened;
			opened = (!base.Open() ? false : true);
			// Cleared again after base.Open, so opening never leaves a replay able to send,
			// whatever the base class set.
			CanSendData = false;
			return opened;
		}

		protected virtual void SetSettings(ReplayConnectionSettings settings)
		{
			_settings = settings;
			base.settings = settings;
		}
	}
}
