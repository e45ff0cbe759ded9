// Stand-in for the serial link library Beltetro.SerialProtocol (not available): the instrument at the other end of the port.
// A plain in-memory model of the GloMax Multi+ controller (LLC): one record per controller structure, and the
// protocols that OPMODE starts (plate moves, plate detection, pumps, non-volatile dictionary, heater, reads).
// A plate move leaves its motion figures in RESULT until the next read starts.
// There is no timing but the pump's: a started protocol completes at once, a pump stroke takes a quarter second.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Beltetro.SerialProtocol
{
	internal class LinkedInstrument
	{
		private const short HomeCode = 0x0281, DoorCode = 0x0085, StepsCode = 0x0286;
		private const short LumiWithoutPmt = 0x0010;	// PMTM_PROT
		private const int WellPitch = 900;				// steps between wells (9 mm)
		private const int StrokeMilliseconds = 250;

		private static Dictionary<string, LinkedInstrument> ports = new Dictionary<string, LinkedInstrument>();

		private Dictionary<string, Dictionary<string, object>> records = new Dictionary<string, Dictionary<string, object>>();
		private Queue<KeyValuePair<int, float>> results = new Queue<KeyValuePair<int, float>>();
		private string[] heads = { "HD_LPMT", "HD_FLUO", "HD_ABSB" };
		private string nvd = "";
		private int nvdRead;
		private short ambient = 770;		// 25 °C in 0.1 °F
		private DateTime busyUntil;			// the pump stroke in progress
		private bool moved;					// RESULT holds the last move's motion figures

		public readonly string LoaderVersion = "LDR 1.2";

		/// <summary>The instrument attached to a serial port; every port has one.</summary>
		public static LinkedInstrument At(string port)
		{
			lock (ports)
			{
				LinkedInstrument instrument;
				if (!ports.TryGetValue(port, out instrument))
					ports[port] = instrument = new LinkedInstrument();
				return instrument;
			}
		}

		private LinkedInstrument()
		{
			Set("LLC", "pn", "LLC-9300"); Set("LLC", "sn", "L0004172"); Set("LLC", "fp_id", "FPGA-MP");
			Set("LLC", "fp_rev", "2.1"); Set("LLC", "fw_id", "LLC-MP"); Set("LLC", "fw_rev", "3.3.2");
			Set("LLC", "nv_rev", "1.4"); Set("LLC", "mode", (short)2);
			Set("INSTRUM", "pn", "GM3000"); Set("INSTRUM", "sn", "930000118"); Set("INSTRUM", "pump", (short)3);
			Set("INSTRUM", "plate", (short)-1);
			Set("HD_LPMT", "pn", "9300-031"); Set("HD_LPMT", "sn", "PMT0871");
			Set("HD_FLUO", "hpn", "9300-032"); Set("HD_FLUO", "hsn", "FLU0342"); Set("HD_FLUO", "fsg", "BLUE");
			Set("HD_FLUO", "fpn", "9301-011"); Set("HD_FLUO", "fsn", "KIT0516"); Set("HD_FLUO", "pld", "P3");
			Set("HD_ABSB", "pn", "9300-033"); Set("HD_ABSB", "sn", "ABS0209");
			Set("PLATE_REF", "col", 0); Set("PLATE_REF", "row", 0);
			Set("PLATE_REF", "cl", 4259); Set("PLATE_REF", "rl", 4847); Set("PLATE_REF", "cf", 6935);
			Set("PLATE_REF", "rf", 4797); Set("PLATE_REF", "ca", 6662); Set("PLATE_REF", "ra", 3340);
			Set("PLATE_MOVE", "vx", 4000); Set("PLATE_MOVE", "vy", 4000);
			Set("OINT", "door_closed", (short)1); Set("OINT", "y_door", (short)0);
			Set("TCS", "r0", ambient); Set("TCS", "r1", ambient);
		}

		public int Command(object structure, string[] fields)
		{
			string name = structure.GetType().Name;
			lock (this)
			{
				if (name != "EXCEPTION" && ExceptionWaiting)
					return -1;
				foreach (string field in fields)
				{
					FieldInfo info = PresentationClient.Field(structure, field);
					object value = info.GetValue(structure);
					object[] maxLength = info.GetCustomAttributes(typeof(MaxLengthAttribute), false);
					if (value is string && maxLength.Length > 0 && ((string)value).Length > ((MaxLengthAttribute)maxLength[0]).Length)
						value = ((string)value).Substring(0, ((MaxLengthAttribute)maxLength[0]).Length);
					Set(name, field, value);
				}
				if (name == "OPMODE" && Array.IndexOf(fields, "go") >= 0)
					Run(Convert.ToInt16(Get("OPMODE", "go")));
				return ExceptionWaiting && name != "EXCEPTION" ? -1 : 0;
			}
		}

		public int Query(object structure, string[] fields)
		{
			string name = structure.GetType().Name;
			lock (this)
			{
				if (name != "EXCEPTION" && ExceptionWaiting)
					return -1;
				if (name == "OPMODE" && DateTime.Now < busyUntil)
					return 1;		// the protocol is still running
				if (name == "RESULT")
				{
					if (results.Count > 0)
					{
						KeyValuePair<int, float> result = results.Dequeue();
						Set(name, "si", result.Key);
						Set(name, "r", result.Value);
					}
					else if (!moved)
						return 1;		// no result waiting yet
				}
				if (name == "INSTRUM" && Array.IndexOf(fields, "head") >= 0)
				{
					int head = Convert.ToInt16(Get("INSTRUM", "hix")) & 0x1F;
					Set(name, "head", head < heads.Length ? heads[head] : "NONE");
				}
				foreach (string field in fields)
				{
					object value = Get(name, field);
					if (value != null)
					{
						FieldInfo info = PresentationClient.Field(structure, field);
						info.SetValue(structure, info.FieldType == typeof(string) ? value.ToString() : Convert.ChangeType(value, info.FieldType));
					}
				}
				return 0;
			}
		}

		public void LoadFirmware(string name, byte[] image)
		{
			lock (this)
			{
				Reboot();
			}
		}

		private bool ExceptionWaiting
		{
			get { return Convert.ToInt16(Get("EXCEPTION", "code") ?? (short)0) != 0; }
		}

		private bool PmtOn
		{
			get { return (Convert.ToInt16(Get("INSTRUM", "hix") ?? (short)0) & 0x20) != 0; }
		}

		private void Raise(short code, string text)
		{
			Set("EXCEPTION", "code", code);
			Set("EXCEPTION", "s", text);
		}

		/// <summary>The controller restarts: volatile settings are lost, mechanics and non-volatile memory stay.</summary>
		private void Reboot()
		{
			Set("INSTRUM", "hix", (short)0);
			Set("INSTRUM", "sleep", (short)0);
			Set("TCS", "s0", (short)0); Set("TCS", "s1", (short)0);
			Set("TCS", "r0", ambient); Set("TCS", "r1", ambient);
			results.Clear();
		}

		private void Run(short go)
		{
			if (go < 0)
			{
				busyUntil = DateTime.MinValue;
				Set("OPMODE", "go", (short)0);
				return;
			}
			switch (Convert.ToString(Get("OPMODE", "prot")))
			{
				case "PLATE_MOVE": Move(); break;
				case "PLATE_DET": Set("INSTRUM", "plate", (short)1); break;
				case "PUMP": busyUntil = DateTime.Now.AddMilliseconds(StrokeMilliseconds); break;
				case "NVD": Dictionary(); break;
				case "TCS": Heat(); break;
				case "PROT_LUMI":
				case "PROT_FLUO":
				case "PROT_ABSB":
					if (go == 1)
						Read(Convert.ToString(Get("OPMODE", "prot")));
					break;
			}
			Set("OPMODE", "go", (short)0);
		}

		private void Move()
		{
			short code = Convert.ToInt16(Get("PLATE_MOVE", "code"));
			int row = Convert.ToInt32(Get("PLATE_MOVE", "row"));
			int col = Convert.ToInt32(Get("PLATE_MOVE", "col"));
			bool door = code == DoorCode;
			moved = true;
			Set("RESULT", "r", (float)Math.Abs(row) + Math.Abs(col));
			Set("OINT", "door_closed", (short)(door ? 0 : 1));
			Set("OINT", "y_door", (short)(door ? 1 : 0));
			if (door)
				Set("INSTRUM", "plate", (short)-1);		// the plate can be changed while the door is open
			if (code == StepsCode)
			{
				Set("PLATE_COORD", "row", row);
				Set("PLATE_COORD", "col", col);
			}
			else if (code != HomeCode && !door)
			{
				string head = (code & 0x0F00) == 0x0900 ? "a" : (code & 0x0F00) == 0x0500 ? "f" : "l";
				Set("PLATE_COORD", "row", Convert.ToInt32(Get("PLATE_REF", "r" + head)) + row * WellPitch);
				Set("PLATE_COORD", "col", Convert.ToInt32(Get("PLATE_REF", "c" + head)) + col * WellPitch);
			}
		}

		private void Heat()
		{
			short setting = Convert.ToInt16(Get("TCS", "s0") ?? (short)0);
			short setting1 = Convert.ToInt16(Get("TCS", "s1") ?? (short)0);
			Set("TCS", "r0", setting > 0 ? setting : ambient);
			Set("TCS", "r1", setting1 > 0 ? setting1 : ambient);
		}

		/// <summary>NVD: irw -1 restarts at the beginning, 0 reads the next 96 hex characters into pmap, 1 appends pmap.</summary>
		private void Dictionary()
		{
			short irw = Convert.ToInt16(Get("NVD", "irw"));
			if (irw < 0)
			{
				nvdRead = 0;
				return;
			}
			if (irw == 0)
			{
				int length = Math.Min(96, nvd.Length - nvdRead);
				Set("OPMODE", "pmap", nvd.Substring(nvdRead, length));
				nvdRead += length;
				return;
			}
			if (nvdRead == 0)
				nvd = "";
			string segment = Convert.ToString(Get("OPMODE", "pmap"));
			nvd += segment;
			nvdRead = nvd.Length;
			if (segment.EndsWith("00"))
				Reboot();
		}

		/// <summary>Queues one RESULT per reading the protocol makes over the wells of the plate map.</summary>
		private void Read(string protocol)
		{
			results.Clear();
			moved = false;
			string pmap = Convert.ToString(Get("OPMODE", "pmap") ?? "0");
			int wells = 0;
			foreach (char digit in pmap)
				for (int bits = Convert.ToInt32(digit.ToString(), 16); bits != 0; bits >>= 1)
					wells += bits & 1;
			int count = Math.Max(wells, 1);
			if (protocol == "PROT_LUMI")
			{
				if (!PmtOn)
				{
					Raise(LumiWithoutPmt, "PMT off");
					return;
				}
				count *= Math.Max((short)1, Convert.ToInt16(Get(protocol, "nk") ?? (short)1));
				if (Number(protocol, "ti1") > 0 && Number(protocol, "ti2") > 0)
					count *= 2;
			}
			else if (protocol == "PROT_FLUO")
			{
				if (Number(protocol, "vj1") > 0 && Number(protocol, "vj2") > 0)
					count *= 2;
			}
			else
			{
				count = wells + 2;		// reference with the lamp on and dark reference first
				if (Number(protocol, "flt1") > 0 && Number(protocol, "flt2") > 0)
					count *= 2;
			}
			double aperture = wells == 0 ? Aperture(protocol) : 1.0;
			for (int i = 0; i < count; i++)
				results.Enqueue(new KeyValuePair<int, float>(i, (float)(aperture * Signal(protocol, i, count))));
		}

		/// <summary>A single reading at the plate position: the signal falls off away from the centre of the nearest well.</summary>
		private double Aperture(string protocol)
		{
			string head = protocol == "PROT_ABSB" ? "a" : protocol == "PROT_FLUO" ? "f" : "l";
			double row = Offset(Number("PLATE_COORD", "row"), Number("PLATE_REF", "r" + head));
			double col = Offset(Number("PLATE_COORD", "col"), Number("PLATE_REF", "c" + head));
			return Math.Exp(-(row * row + col * col) / (2.0 * 300 * 300));
		}

		private static int Offset(int position, int reference)
		{
			int offset = (position - reference) % WellPitch;
			if (offset > WellPitch / 2)
				offset -= WellPitch;
			if (offset < -WellPitch / 2)
				offset += WellPitch;
			return offset;
		}

		/// <summary>The signal of the simulated plate: light output, fluorescence or transmitted light of reading i.</summary>
		private float Signal(string protocol, int i, int count)
		{
			switch (protocol)
			{
				case "PROT_LUMI":
					return (1000f + 250f * (i % 12)) * Math.Max(100, Number(protocol, "ti1") + Number(protocol, "ti2") + Number(protocol, "tik")) / 1000f;
				case "PROT_FLUO":
					return 5000f + 180f * (i % 12);
				default:
					int references = count > 0 && Number(protocol, "flt1") > 0 && Number(protocol, "flt2") > 0 ? 4 : 2;
					if (i < references)
						return i % 2 == 0 ? 40000f : 200f;
					double density = 0.05 * ((i - references) % 40);
					return (float)(200 + 39800 * Math.Pow(10, -density));
			}
		}

		private int Number(string record, string field)
		{
			object value = Get(record, field);
			return value == null ? 0 : Convert.ToInt32(value);
		}

		private object Get(string record, string field)
		{
			Dictionary<string, object> fields;
			object value;
			if (records.TryGetValue(record, out fields) && fields.TryGetValue(field, out value))
				return value;
			return null;
		}

		private void Set(string record, string field, object value)
		{
			Dictionary<string, object> fields;
			if (!records.TryGetValue(record, out fields))
				records[record] = fields = new Dictionary<string, object>();
			fields[field] = value;
		}
	}
}
