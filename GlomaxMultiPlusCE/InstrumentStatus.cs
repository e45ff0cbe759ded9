/*
 * Mutable record of everything the UI shows about the instrument: run, pump, PMT and heater
 * states, errors, which heads and injectors are fitted, the current well and the timing. The copy
 * constructor takes a field-by-field snapshot so that a reader holds a stable copy while the
 * source keeps changing.
 */
using System;

namespace Modulus
{
	/// <summary>
	/// A snapshot of the instrument's state: Instrument fills the current status and publishes a copy.
	/// </summary>
	public class InstrumentStatus
	{
		/// <summary>
		/// A new status starts uninitialized with the PMT and heater off; IsValidResult starts
		/// true.
		/// </summary>
		public RunState RunState = RunState.Uninitialized;
		public RunState PumpState = RunState.Ready;
		public PMTState PMTState = PMTState.Deactivated;
		public HeaterState HeaterState = HeaterState.Deactivated;
		public OperationType OperationType;
		public Exception Error;
		public Exception PumpError;
		public int RunError;

		public bool LumoAvailable, FluoroAvailable, AbsAvailable;
		public int LumoHeadIndex, FluoroHeadIndex, AbsHeadIndex;
		public bool Injector1Available, Injector2Available;
		public int Injector1PumpIndex, Injector2PumpIndex;
		public bool DoorClosed;
		public bool Plate;
		public float TargetTemperature;

		public bool IsRunningScript, IsReading, IsShaking, IsIncubating, IsDispensing, IsUserPrompt, IsCalibrating;
		public bool IsInterrupted;
		public bool IsValidResult = true;
		public bool AddProtocol;
		public string AddProtocolFileName;
		public string Prefix;
		public string ResultsFilename;
		/// <summary>
		/// Zero-based indexes of the well being read; WellName converts them to a plate label.
		/// </summary>
		public int Row, Column;
		public int TotalTime, TimeRemaining;
		public DateTime DelayedRunStartTime;
		public DateTime PMTActivationStartTime;

		public InstrumentStatus()
		{
		}

		/// <summary>
		/// Copies every field one by one. A field added to the class must also be added here, or
		/// snapshots silently reset it to its default. The Exception fields are copied by
		/// reference.
		/// </summary>
		public InstrumentStatus(InstrumentStatus status)
		{
			RunState = status.RunState;
			PumpState = status.PumpState;
			PMTState = status.PMTState;
			HeaterState = status.HeaterState;
			OperationType = status.OperationType;
			Error = status.Error;
			PumpError = status.PumpError;
			RunError = status.RunError;
			LumoAvailable = status.LumoAvailable;
			FluoroAvailable = status.FluoroAvailable;
			AbsAvailable = status.AbsAvailable;
			LumoHeadIndex = status.LumoHeadIndex;
			FluoroHeadIndex = status.FluoroHeadIndex;
			AbsHeadIndex = status.AbsHeadIndex;
			Injector1Available = status.Injector1Available;
			Injector2Available = status.Injector2Available;
			Injector1PumpIndex = status.Injector1PumpIndex;
			Injector2PumpIndex = status.Injector2PumpIndex;
			DoorClosed = status.DoorClosed;
			Plate = status.Plate;
			TargetTemperature = status.TargetTemperature;
			IsRunningScript = status.IsRunningScript;
			IsReading = status.IsReading;
			IsShaking = status.IsShaking;
			IsIncubating = status.IsIncubating;
			IsDispensing = status.IsDispensing;
			IsUserPrompt = status.IsUserPrompt;
			IsCalibrating = status.IsCalibrating;
			IsInterrupted = status.IsInterrupted;
			IsValidResult = status.IsValidResult;
			AddProtocol = status.AddProtocol;
			AddProtocolFileName = status.AddProtocolFileName;
			Prefix = status.Prefix;
			ResultsFilename = status.ResultsFilename;
			Row = status.Row;
			Column = status.Column;
			TotalTime = status.TotalTime;
			TimeRemaining = status.TimeRemaining;
			DelayedRunStartTime = status.DelayedRunStartTime;
			PMTActivationStartTime = status.PMTActivationStartTime;
		}

		/// <summary>The well being read, as the plate labels it (A1 .. P24).</summary>
		public string WellName
		{
			// Row is offset from 'A' and Column is made one-based: Row 2, Column 4 gives "C5".
			get { return ((char)('A' + Row)).ToString() + (Column + 1); }
		}
	}
}
