/*
 * Builds a list of PUMP steps for a prime, flush or purge run, then issues them one at a time to
 * the instrument. StartPumpSequence fills sequenceProtocols and sets sequenceState to 0, then
 * calls StartNextPumpAction for the first step. Each later step starts from a callback: pump
 * completion (PumpComplete) or a one-shot pause timer (onPause). The injectors field must be set
 * before AddProtocol runs, because each step copies it. userAbort is only checked before an
 * aspirate step, so an abort lets any other pending step run first.
 */
using System;
using System.Collections;
using System.Threading;
using Modulus.InjectorSetup;
using Beltetro.LLC.Client;
using Beltetro.LLC.Structures;

namespace Modulus
{
	internal class InstrumentPump
	{
		/// <summary>
		/// This value of the configured pump field means two pumps are fitted.
		/// </summary>
		const short bothPumpsInstalled = 3;

		InstrumentClient instrumentClient;
		ArrayList sequenceProtocols = new ArrayList();
		int sequenceState;
		bool userAbort;
		PumpCallback pumpCallback;
		InjectorOptions injectors;
		System.Threading.Timer pauseTimer;

		
		public InstrumentPump(InstrumentClient instrumentClient)
		{
			this.instrumentClient = instrumentClient;
		}
		
		public void StopPumpSequence()
		{
			userAbort = true;
		}
		
		public void StartPumpSequence(InjectorOptions injectors, ActionOptions pumpAction, int flushCycles, PumpCallback pumpCallback)
		{
			this.pumpCallback = pumpCallback;
			userAbort = false;
			sequenceProtocols.Clear();

			Instrument.PumpStatus(RunState.StartingRun);
			

			this.injectors = injectors;

			// When pumps are not yet initialized, an 'I' step goes first. If both pumps are
			// installed, injectors is switched to bothInjectors just for this step, then restored
			// to the caller's choice for the rest.
			if (!instrumentClient.PumpsInitialized)
			{
				short pump = Instrument.Config.Instrument.pump;

				if (pump == bothPumpsInstalled)
				{
					this.injectors = InjectorOptions.bothInjectors;
				}
				AddProtocol("I", 0, 4000);
				this.injectors = injectors;
			}

			switch (pumpAction)
			{
				case ActionOptions.prime:
				{
					SetPrimeSequence();
					break;
				}
				case ActionOptions.flush:
				{
					SetFlushSequence(flushCycles);
					break;
				}
				case ActionOptions.purge:
				{
					SetPurgeSequence();
					break;
				}
			}
			// If the door is open, the first step starts from the door-close callback instead of
			// directly.
			sequenceState = 0;
			if (!Instrument.Status.DoorClosed)
			{
                Instrument.CloseDoor(true, new EventHandler(this.StartNextPumpAction));
			}
			else
			{
				StartNextPumpAction(null, null);
			}
		}

		// all user settable injector pump functions set here
		private void SetPrimeSequence()
		{
			ConfigSettings.Application.Load();
			int primeVolume = (int) ConfigSettings.Application.GetValue("Pump", "PrimeVolume", 300);
			int primeAspRate = (int) ConfigSettings.Application.GetValue("Pump", "PrimeAspRate", 9000);
			int primeDispRate = (int) ConfigSettings.Application.GetValue("Pump", "PrimeDispRate", 3000);
			int primeShortVolume = (int) ConfigSettings.Application.GetValue("Pump", "PrimeShortVolume", 25);
			int primeStrokes = (int) ConfigSettings.Application.GetValue("Pump", "PrimeShortStrokes", 4);

			// With the values 300, 25 and 4, this builds 12 steps: one full aspirate/dispense pair
			// of 300, four short pairs of 25, then another full pair of 300.
			AddProtocol("A", primeVolume, primeAspRate);
			AddProtocol("D", primeVolume, primeDispRate);
			for (int i = 0; i < primeStrokes; i++)
			{
				AddProtocol("A", primeShortVolume, primeAspRate);
				AddProtocol("D", primeShortVolume, primeDispRate);
			}
			AddProtocol("A", primeVolume, primeAspRate);
			AddProtocol("D", primeVolume, primeDispRate);
		}

		private void SetPurgeSequence()
		{
			ConfigSettings.Application.Load();
			int purge	= (int)ConfigSettings.Application.GetValue("Pump", "PurgeVolume", 400);
			int purgeAsp	= (int)ConfigSettings.Application.GetValue("Pump", "PurgeAspRate", 6000);
			int purgeDis	= (int)ConfigSettings.Application.GetValue("Pump", "PurgeDispRate", 3000);
			int purgePause	= (int)ConfigSettings.Application.GetValue("Pump", "PurgePause", 1000);

			// The pause step's rate field holds the delay in milliseconds used by the timer in
			// StartNextPumpAction.
			AddProtocol("a", purge, purgeAsp);
			AddProtocol("P", 0, purgePause);
			AddProtocol("d", purge, purgeDis);
		}

		private void SetFlushSequence(int flushCycles)
		{
			ConfigSettings.Application.Load();
			int vol	= (int)ConfigSettings.Application.GetValue("Pump", "FlushVolume", 900);
			int asp	= (int)ConfigSettings.Application.GetValue("Pump", "FlushAspRate", 6000);
			int dis	= (int)ConfigSettings.Application.GetValue("Pump", "FlushDispRate", 3000);
			// A flushCycles of zero means the configured count is used; for example, 3 cycles give
			// 6 steps.
			if (flushCycles == 0)
			{
				flushCycles = (int) ConfigSettings.Application.GetValue("Pump", "FlushCycles", 3);
			}

			for (int i = 0; i < flushCycles; i++)
			{
				AddProtocol("A", vol, asp);
				AddProtocol("D", vol, dis);
			}
		}

		private void AddProtocol(string act, int vol, int rate)
		{
			PUMP protocol = new PUMP();
			// ix is the injectors enum value plus one, and vol and rate are narrowed from int to
			// short.
			protocol.ix = (short)((int)injectors + 1);
			protocol.act = act;
			protocol.vol = (short) vol;
			protocol.rate = (short) rate;
			sequenceProtocols.Add(protocol);
		}

		private void StartNextPumpAction(object sender, EventArgs eArgs)
		{
			try
			{
				// Past the last step, the index is clamped to Count and the run is reported
				// complete.
				if (sequenceState >= sequenceProtocols.Count)
				{
					sequenceState = sequenceProtocols.Count;
					Instrument.PumpStatus(RunState.RunComplete);
				}
				else
				{
					// ToUpper makes both 'A' and 'a' aspirate steps end an aborted run; the flag
					// is cleared for the next run.
					if (userAbort)
					{
						string nextAction = ((PUMP) sequenceProtocols[sequenceState]).act;
						if (nextAction.ToUpper() == "A")
						{
							userAbort = false;
							Instrument.PumpStatus(RunState.RunComplete);
							return;
						}
					}

					PUMP pumpStep = (PUMP) sequenceProtocols[sequenceState];

					if (pumpStep.act.ToUpper() == "P")
					{
						// A period of -1 makes the timer fire once, after rate milliseconds, and
						// onPause then moves on to the next step.
						pauseTimer = new System.Threading.Timer(new TimerCallback(onPause), null, pumpStep.rate, -1);
					}
					else
					{
						// Before the first non-pause step, a plate must be detected and moved to
						// the injector; a detect result of zero or less throws into the catch
						// below.
						if (sequenceState == 0)
						{
							// plate is at rest before first aspirate
							int detect = instrumentClient.DetectPlate();
							if (detect <= 0)
							{
								throw new InvalidOperationException("No Plate Detected");
							}
							instrumentClient.MovePlate(PlateTargets.Injector, 3, 4);
							Instrument.PumpStatus(RunState.Running);
						}

						instrumentClient.BeginPump(pumpStep, new InstrumentCallback(PumpComplete));
					}
				}
				// The callback receives the index of the step just issued and the total count; at
				// the end it gets Count, Count.
				if (pumpCallback != null)
				{
					pumpCallback(sequenceState, sequenceProtocols.Count);
				}
				sequenceState++;
			}
			catch (Exception ex)
			{
				Instrument.PumpErrorStatus(ex);
				Instrument.PumpStatus(RunState.RunComplete);
			}
		}

		private void onPause(object state)
		{
			StartNextPumpAction(null, null);
		}

		private void PumpComplete(InstrumentClient instrumentClient)
		{
			try
			{
				// The pump step is ended before the next one is started.
				instrumentClient.EndPump();
				StartNextPumpAction(null, null);
			}
			catch (Exception ex)
			{
				Instrument.PumpErrorStatus(ex);
				Instrument.PumpStatus(RunState.RunComplete);
			}
		}
	}
}
