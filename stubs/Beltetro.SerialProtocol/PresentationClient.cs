// Stand-in for the serial link library Beltetro.SerialProtocol (not available): the presentation layer.
// Command writes the named fields of a controller structure to the instrument, Query reads them back.
// Both return what the controller answers: >0 busy, 0 done, <0 an EXCEPTION is waiting.
using System;
using System.Reflection;
using System.Text;

namespace Beltetro.SerialProtocol
{
	public class PresentationClient : IDisposable
	{
		public delegate void PortMonitor(object source, string data);

		public event PortMonitor PortConnected;
		public event PortMonitor PortDisconnected;
		public event PortMonitor DataSent;
		public event PortMonitor DataReceived;

		private SessionClient sessionClient = new SessionClient();
		private LinkedInstrument instrument;
		private string portName;

		public SessionClient SessionClient
		{
			get { return sessionClient; }
		}

		public bool Connected
		{
			get { return instrument != null; }
		}

		public void Connect(string port)
		{
			instrument = LinkedInstrument.At(port);
			portName = port;
			sessionClient.TransportClient.DataLink.Instrument = instrument;
			if (PortConnected != null)
				PortConnected(this, port);
		}

		public void Disconnect()
		{
			if (instrument == null)
				return;
			instrument = null;
			sessionClient.TransportClient.DataLink.Instrument = null;
			if (PortDisconnected != null)
				PortDisconnected(this, portName);
			sessionClient.RaiseDisconnected();
		}

		public void Dispose()
		{
			Disconnect();
		}

		public string GetObjectName(object structure)
		{
			return structure.GetType().Name;
		}

		public int Command(object structure, params string[] fields)
		{
			StringBuilder text = new StringBuilder(GetObjectName(structure));
			foreach (string field in fields)
				text.AppendFormat(" {0}={1}", field, Field(structure, field).GetValue(structure));
			Send(text.ToString());
			int status = Link().Command(structure, fields);
			Receive(status.ToString());
			return status;
		}

		public int Query(object structure, params string[] fields)
		{
			Send("? " + GetObjectName(structure) + " " + string.Join(" ", fields));
			int status = Link().Query(structure, fields);
			StringBuilder text = new StringBuilder(status.ToString());
			foreach (string field in fields)
				text.AppendFormat(" {0}={1}", field, Field(structure, field).GetValue(structure));
			Receive(text.ToString());
			return status;
		}

		internal static FieldInfo Field(object structure, string name)
		{
			FieldInfo field = structure.GetType().GetField(name);
			if (field == null)
				throw new ArgumentException(structure.GetType().Name + " has no field " + name);
			return field;
		}

		private LinkedInstrument Link()
		{
			LinkedInstrument linked = instrument;
			if (linked == null)
				throw new InvalidOperationException("Port is not connected.");
			return linked;
		}

		private void Send(string text)
		{
			if (DataSent != null)
				DataSent(this, "> " + text);
		}

		private void Receive(string text)
		{
			if (DataReceived != null)
				DataReceived(this, "< " + text);
		}
	}
}
