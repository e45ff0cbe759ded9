/*
 * Tracks the photomultiplier tube through deactivated, activating and activated states. Activate
 * passes the on/off request to the instrument client and updates the caller's status; switching on
 * also starts a one-shot timer that reports Activated to Instrument after activationSpan, five
 * minutes. Switching off or calling Clear disposes any pending timer and marks the status
 * deactivated.
 */
using System;
using System.Threading;
using Beltetro.LLC.Client;

namespace Modulus
{
  class InstrumentPMT
  {
    private InstrumentClient instrumentClient;
    private Timer activationTimer;
    private TimeSpan activationSpan = new TimeSpan( 0, 5, 0 );

    public InstrumentPMT( InstrumentClient instrumentClient )
    {
      this.instrumentClient = instrumentClient;
      Instrument.PMTStatus(PMTState.Deactivated);
    }

    public TimeSpan ActivationSpan
    {
      get { return activationSpan; }
    }

    public void Activate( bool state, ref InstrumentStatus currentStatus )
    {
      instrumentClient.ActivatePMT(state);

      if(state)
      {
        currentStatus.PMTState = PMTState.Activating;
        currentStatus.PMTActivationStartTime = DateTime.Now;

        if ( activationTimer != null )
          activationTimer.Dispose();
        // Passing Timeout.Infinite as the period makes the callback fire once. Any earlier timer
        // is disposed first, so a repeated activation restarts the five-minute wait.
        activationTimer = new Timer( new TimerCallback( onActivated ), null, (int)activationSpan.TotalMilliseconds, Timeout.Infinite );
      }
      else
      {
        if ( activationTimer != null )
          activationTimer.Dispose();

        currentStatus.PMTState = PMTState.Deactivated;
      }
    }

    private void onActivated(object state)
    {
          // Runs on a timer thread. It reports the new state through Instrument.PMTStatus and does
          // not touch the InstrumentStatus passed to Activate.
          Instrument.PMTStatus(PMTState.Activated);
    }

    public void Clear(ref InstrumentStatus currentStatus)
    {
      if ( activationTimer != null )
        activationTimer.Dispose();

      currentStatus.PMTState = PMTState.Deactivated;
    }
  }
}
