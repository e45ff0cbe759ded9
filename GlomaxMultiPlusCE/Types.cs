using System;

namespace Modulus
{
	/// <summary>State of the instrument and of a run.</summary>
	public enum RunState { Ready, StartingRun, Running, RunComplete, Updating, UpdateComplete, NotDetected, Uninitialized, Idle, NoState = Uninitialized }

	/// <summary>State of the luminometer PMT (5 minutes of activation before reading).</summary>
	public enum PMTState { Activated, Deactivated, Activating, NotActivated = Deactivated }

	/// <summary>
	/// Checked before the temperature warning and before the heater is switched off for sleep.
	/// </summary>
	public enum HeaterState { Activated, Deactivated }

	/// <summary>The step a protocol performs; stored as a number in protocol and result files.</summary>
	public enum OperationType { Luminescence, Fluorescence, Absorbance, Dispense, Incubation, Shaking, UserPrompt }

	/// <summary>
	/// Explicit values. Left is reported as injector 1 and Right as injector 2 in the configuration
	/// check.
	/// </summary>
	public enum InjectorID { Left = 0, Right = 1 }

	/// <summary>Absorbance result display: OD, %T, %A.</summary>
	public enum AbsCalc { AB = 0, PercentT, PercentA, AVG = AB }

	/// <summary>
	/// Saved to settings as an int under LastProtocolCategory.
	/// </summary>
	public enum ProtocolCat { User, Factory }

	/// <summary>Fluorometer optical kits.</summary>
	public enum FluorometerFP { None, UV, Blue, Green, Red, AFC }

	public enum ShakeTypes { Linear, Orbital }

	public enum ShakeIntensities { Low, Medium, High }

	public delegate void PumpCallback(int currentStroke, int totalStrokes);
}
