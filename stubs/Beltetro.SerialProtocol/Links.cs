// Stand-in for the serial link library Beltetro.SerialProtocol (not available): the session, transport and data link layers.
// They carry no framing here; they hold the settings the client reads and writes and report a lost connection.
namespace Beltetro.SerialProtocol
{
	public class SessionClient
	{
		public delegate void DisconnectHandler(SessionClient sender);

		public event DisconnectHandler Disconnected;

		private TransportClient transportClient = new TransportClient();

		public TransportClient TransportClient
		{
			get { return transportClient; }
		}

		internal void RaiseDisconnected()
		{
			if (Disconnected != null)
				Disconnected(this);
		}
	}

	public class TransportClient
	{
		public int RetryMaximum = 3;

		private DataLink dataLink = new DataLink();

		public DataLink DataLink
		{
			get { return dataLink; }
		}
	}

	public class DataLink
	{
		public bool ManualMode;

		internal LinkedInstrument Instrument;

		/// <summary>The loader of the instrument on the other end of the link.</summary>
		public Loader Loader
		{
			get { return new Loader(Instrument); }
		}
	}
}
