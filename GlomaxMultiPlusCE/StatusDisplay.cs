/*
 * Draws an instrument status strip on a skinned panel, with text rows, head and plate icons, two
 * progress bars, heater temperature and flash-drive state. There are two redraw paths. A paint
 * event forces a full redraw, and an instrument status event redraws only what changed. Both set
 * the shared field g first, because every draw helper paints through it. UpdateStatus compares
 * newStatus against lastStatus and against cached flash and reader-type values to decide which
 * areas to erase and repaint, then makes newStatus the baseline for the next pass. A change of run
 * state or reading flag clears the background and rebuilds the view for the new state.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using UIControls; 

namespace Modulus
{
	public class StatusDisplay : SkinPanel
	{
		/// <summary>
		/// Picks a text row; DrawMessage, ClearMessageLine and ClearHeadMessageLine map it to
		/// topTextTop, middleTextTop or bottomTextTop.
		/// </summary>
		enum MessageLine { top, middle, bottom };
		
		/// <summary>
		/// Pixel layout; the derived values put text rows at y 18, 31 and 41, icons at 28 and bars
		/// at 34, with icon columns at x 35, 65, 90, 115, 235, 256, 283 and 336.
		/// </summary>
		const int topTextTop = 18;
		const int middleTextTop = topTextTop + 13;
		const int bottomTextTop = middleTextTop + 10;
		const int iconTop = topTextTop + 10;
		const int iconWidth = 21;
		const int iconHeight = 18;
		const int iconGap = 4;
		const int plateIconLeft = 10;
		const int readerTypeIconLeft = plateIconLeft + iconWidth + iconGap;
		const int warningIconLeft = readerTypeIconLeft;
		const int absIconLeft = 65;
		const int fluoroIconLeft = absIconLeft + iconWidth + iconGap;
		const int lumoIconLeft = fluoroIconLeft + iconWidth + iconGap;
		const int injector1IconLeft = 235;
		const int injector2IconLeft = injector1IconLeft + iconWidth;
		const int flashIconLeft = 336;
		const int heaterIconLeft = 283;
		const int tempStringLeft = heaterIconLeft + 17;
		const int runBarLeft = 108;
		const int pmtBarLeft = 146;
		const int barTop = middleTextTop + 3;
		const int runBarWidth = 150;
		const int pmtBarWidth = 74;
		const int barHeight = 6;
		/// <summary>
		/// When set, a RunComplete state is drawn as the ready view instead of the completion
		/// message.
		/// </summary>
		bool hideComplete;
 
		/// <summary>
		/// Only a real change acts, and the view repaints at once only in RunComplete, the one
		/// state whose drawing reads this flag; it runs outside a paint event, so it creates and
		/// disposes its own Graphics for the helpers.
		/// </summary>
		public bool HideComplete { set { if (hideComplete != value)
												{
													hideComplete = value;
													if (newStatus.RunState == RunState.RunComplete)
													{
														g = CreateGraphics();
														DrawInstrumentStatus();
														g.Dispose();
													}
												}
										} }
		/// <summary>
		/// Display strings; readingWellMessage and minutesRemainingMessage are joined to a well
		/// name or minute count, and startingMessage also prefixes repeat-run progress.
		/// </summary>
		private string noInstrumentMessage = "No instrument control";
		private string readyMessage = "Ready";
		private string readingWellMessage = "Reading well ";
		private string minutesRemainingMessage = " minutes remaining";
		private string lessThanMinuteMessage = "Less than a minute remaining";
		private string runCompleteMessage = "Plate read complete";
		private string runStoppedMessage = "Plate read stopped by user";
		private string runErrorMessage = "Plate read error";
		private string startingMessage = "Preparing to Run";
		private string updatingMessage = "Updating Firmware";
		private string updateCompleteMessage = "Firmware update complete";
		private string deactivatedPMT = "PMT Deactivated";
		private string activatingPMT = "Activating PMT";
		private string shakingMessage = "Shaking...";
		private string incubatingMessage = "Incubating...";
		private string dispensingMessage = "Dispensing...";
		private string userPromptMessage = "User Prompt...";
		private string calibratingMessage = "Calibrating...";

		/// <summary>
		/// Shared surface for every draw helper, set by OnPaint or created per status event, valid
		/// only during that call.
		/// </summary>
		private Graphics g;
		
		private Brush messageBrush = new SolidBrush( Color.Black );
		private Font messageFont = new Font( "Tahoma", 8, FontStyle.Regular );
		private Font temperatureFont = new Font( "Arial", 8, FontStyle.Regular );

		/// <summary>
		/// Background colour used to erase icon slots and text areas before they are redrawn.
		/// </summary>
		private Brush iconBrush = new SolidBrush( Color.FromArgb( 214, 219, 191 ) );
		
		
		/// <summary>
		/// Loaded once by LoadIconResources; the dim variants mark heads that are available but not
		/// selected.
		/// </summary>
		private Bitmap newPlateIconBmp;
		private Bitmap plateReadIconBmp;
		private Bitmap flashIconBmp;
		private Bitmap flashDataIconBmp;
		private Bitmap lumoIconBmp;
		private Bitmap fluoroIconBmp;
		private Bitmap absIconBmp;
		private Bitmap lumoIconDimBmp;
		private Bitmap fluoroIconDimBmp;
		private Bitmap absIconDimBmp;
		private Bitmap injectorLeftIconBmp;
		private Bitmap injectorRightIconBmp;
		private Bitmap warningIconBmp;
		private Bitmap heaterIconBmp;
		/// <summary>
		/// Flash-drive flags as last drawn by DrawFlashState; MonitorFlash compares against them.
		/// </summary>
		private bool lastDetected;
		private bool lastDataWritten;
		/// <summary>
		/// Reader type last drawn by MonitorType, seeded in the constructor.
		/// </summary>
		private OperationType lastReaderType;
		/// <summary>
		/// Total span of a delayed start, set by DrawStartingState and used by MonitorProgressBar
		/// as the bar's full length.
		/// </summary>
		private TimeSpan maxDelaySpan;

		/// <summary>
		/// Baseline for change detection; UpdateStatus replaces it with newStatus after each pass.
		/// </summary>
		private InstrumentStatus lastStatus = new InstrumentStatus();
		private InstrumentStatus newStatus = new InstrumentStatus();

		
		
		public StatusDisplay( Control parent, string normalArt, string downArt ) : base(parent, normalArt, downArt)
		{
			LoadIconResources();
			
			UIManager manager	= UIManager.Instance();

			// Each instrument status event triggers an incremental redraw through
			// InstrumentStatusHandler.
			manager.InstrumentStatus += new EventHandler( InstrumentStatusHandler );

			// Seeding from the current protocol means an unforced MonitorType redraws only if the
			// type changes later.
			lastReaderType		= manager.CurrentProtocol.Type;
		}

		private void LoadIconResources()
		{
			try
			{
				newPlateIconBmp 		= new Bitmap( Resource.ResourceImage("IconPlate.png") );
				plateReadIconBmp 		= new Bitmap( Resource.ResourceImage("IconPlateBlack.png") );
				flashIconBmp			= new Bitmap( Resource.ResourceImage("IconFlash.png") );
				flashDataIconBmp		= new Bitmap( Resource.ResourceImage("IconFlashFull.png") );
				lumoIconBmp				= new Bitmap( Resource.ResourceImage("IconLumo.png") );
				fluoroIconBmp			= new Bitmap( Resource.ResourceImage("IconFluoro.png") );
				absIconBmp				= new Bitmap( Resource.ResourceImage("IconAbs.png") );
				lumoIconDimBmp			= new Bitmap( Resource.ResourceImage("IconLumoDim.png") );
				fluoroIconDimBmp		= new Bitmap( Resource.ResourceImage("IconFluoroDim.png") );
				absIconDimBmp			= new Bitmap( Resource.ResourceImage("IconAbsDim.png") );
				injectorLeftIconBmp		= new Bitmap( Resource.ResourceImage("IconInjectorLeft.png") );
				injectorRightIconBmp	= new Bitmap( Resource.ResourceImage("IconInjectorRight.png") );
				warningIconBmp			= new Bitmap( Resource.ResourceImage("IconWarning.png") );
				heaterIconBmp			= new Bitmap( Resource.ResourceImage("HeaterIcon.png") );
			}
			catch ( Exception e)
			{
				// On a load failure the error is shown and the bitmaps after the failing one stay
				// unassigned.
				MessageBox.Show( e.Message, "StatusDisplay", 
									MessageBoxButtons.OK, 
									MessageBoxIcon.Error, 
									MessageBoxDefaultButton.Button1 );
				return;
			}		

		}

		protected override void OnPaint(PaintEventArgs e) 
		{ 
			// Paint always forces a full redraw onto the event's own Graphics.
			g = e.Graphics;
			UpdateStatus(true) ;
		}

  		private void InstrumentStatusHandler( object sender, EventArgs e )
		{
			// Any exception from reading status or drawing is discarded here, so it never reaches
			// the event's raiser.
			try
			{
				// newStatus is replaced before drawing so the monitors compare the new values
				// against lastStatus.
				newStatus = Instrument.Status;
				g = CreateGraphics();
				UpdateStatus(false) ;
				g.Dispose();
			}
			catch {}
		}

		# region Monitor UI
		
		private void UpdateStatus( bool forceUpdate )
		{
			// Both monitors read lastStatus, so it is replaced only after they run.
			MonitorRunState(forceUpdate);
			MonitorFlash(forceUpdate);

			lastStatus = newStatus;
		}

		private void MonitorRunState(bool forceUpdate)
		{
			// if we're switching states, force a complete redraw

			if ( forceUpdate 								|| 
				 newStatus.RunState != lastStatus.RunState 	|| 
				 newStatus.IsReading != lastStatus.IsReading ) 
				 
			{
				// ClearBackground inside this call blanks the strip, so every area of the new
				// state is drawn again, including flash.
				DrawInstrumentStatus();
				DrawFlashState();
			}
			else
			{
				// This branch runs only when forceUpdate is false, so each monitor below redraws
				// only what differs from lastStatus; MonitorHeater gets true and repaints the
				// temperature on every event.
				switch ( newStatus.RunState )
				{
					case RunState.Ready:
						MonitorInReadyState( forceUpdate );
						break;
					case RunState.StartingRun:
						MonitorHeater(true);
						// During a luminescence start the PMT state drives the head message and
						// countdown; other types get only the delayed-start bar, which
						// MonitorProgressBar skips when there is no delay.
						if ( newStatus.OperationType == OperationType.Luminescence )
						{
							MonitorPMTStatus( forceUpdate );
						}
						else MonitorProgressBar( );
						break;
					case RunState.Running:
						// Order sets the top row's final text: MonitorWell runs later and
						// overwrites a shaking or incubating message whenever the well name
						// changes.
						MonitorShaking(forceUpdate);
						MonitorIncubation(forceUpdate);
						MonitorDispense(forceUpdate);
						MonitorUserPrompt(forceUpdate);
						MonitorCalibration(forceUpdate);
						MonitorWell( forceUpdate );
						MonitorBar( forceUpdate );
						MonitorPlate( forceUpdate );
						MonitorMinsRem(  forceUpdate  );
						MonitorHeater(true);
						break;
					case RunState.RunComplete:
						// Only the hidden view needs refreshing; the completion text is static.
						if (hideComplete)
						{
							MonitorInReadyState( forceUpdate );						
						}
						break;		
					// These states show a fixed message drawn during the full redraw.
					case RunState.NotDetected:			
					case RunState.Updating:
					case RunState.UpdateComplete:
						break;
				}	
				MonitorFlash(forceUpdate);
			}					
		}

		/// <summary>
		/// Refreshes the parts of the ready view that change without a state change: selected head,
		/// plate presence and heater.
		/// </summary>
		private void MonitorInReadyState( bool forceUpdate )
		{
				MonitorType( forceUpdate );
				MonitorPlate( forceUpdate );
				MonitorHeater(true);
		}

		private void MonitorPlate( bool forceUpdate )
		{
			if ( forceUpdate || 
				 newStatus.Plate != lastStatus.Plate )
			{

				// Plate present draws the icon, absent erases its slot.
				if ( newStatus.Plate )
					DrawIcon( newPlateIconBmp, iconTop, plateIconLeft );
				
				else
					ClearIcon( iconTop, plateIconLeft );
			
			}		
		}

		private void MonitorWell( bool forceUpdate )
		{
			// Calibration owns all three rows, so well, bar and remaining-time updates are
			// suppressed while it runs.
			if ( !newStatus.IsCalibrating )
			{

				if ( forceUpdate || 
					 newStatus.WellName != lastStatus.WellName )
				{
					ClearMessageLine( MessageLine.top );
					DrawMessage( MessageLine.top, readingWellMessage+newStatus.WellName );
				}
			}
		}

		private void MonitorBar( bool forceUpdate )
		{
			if ( !newStatus.IsCalibrating )
			{

				if ( forceUpdate || 
					 newStatus.TotalTime != lastStatus.TotalTime  ||
					 newStatus.TimeRemaining != lastStatus.TimeRemaining
					 )
				{
					// Dividing as floats keeps the fraction: TotalTime 200 and TimeRemaining 50
					// give 1 - 50/200 = 0.75, filling (int)(150 * 0.75) = 112 pixels.
					float totalTimeF = newStatus.TotalTime;
					float timeRemF = newStatus.TimeRemaining;
					ClearMessageLine( MessageLine.middle );
					DrawProgressBar( 1-timeRemF/totalTimeF, runBarLeft, runBarWidth );
				}
			}
		}

		private void MonitorMinsRem( bool forceUpdate )
		{
			if ( !newStatus.IsCalibrating )
			{

				if ( forceUpdate || 
					 newStatus.TimeRemaining != lastStatus.TimeRemaining )
				{
					ClearMessageLine( MessageLine.bottom );
					// Integer division rounds down before adding 1, so 0 to 59 gives 1 (the
					// less-than-a-minute text), 60 gives 2 and 125 gives 3.
					int timeRem = 1 + newStatus.TimeRemaining / 60;
					if ( timeRem == 1 )
						DrawMessage( MessageLine.bottom, lessThanMinuteMessage );

					else
						DrawMessage( MessageLine.bottom, timeRem+minutesRemainingMessage );
				}		
			}
		}

		private void MonitorFlash( bool forceUpdate)
		{
			// Draws only when forced or when either FlashDrive flag differs from the cached pair.
			if ( forceUpdate 				||
				 FlashDrive.Detected != lastDetected ||
				 FlashDrive.DataWritten != lastDataWritten )
			{
				DrawFlashState();
			}
		}

		private void DrawFlashState()
		{
			// Caching first means MonitorFlash sees no change until FlashDrive reports something
			// new.
			lastDetected = FlashDrive.Detected;
			lastDataWritten = FlashDrive.DataWritten;

			// Full icon once data is written, plain icon when the drive is only detected, erased
			// slot when there is none.
			if ( lastDetected )
				if ( lastDataWritten )
					DrawIcon( flashDataIconBmp, iconTop, flashIconLeft );
				else
					DrawIcon( flashIconBmp, iconTop, flashIconLeft );
			else
				ClearIcon( iconTop, flashIconLeft );
		}

		private void MonitorHeater(bool forceUpdate)
		{
			// Every caller in this class passes true, so each call repaints the heater area.
			if ( forceUpdate)
			{
				DrawHeaterState();
			}
		}
	
		private void MonitorShaking(bool forceUpdate)
		{
			if ( newStatus.IsShaking )
			{
				// Repainting on each TimeRemaining change restores the text after another top-row
				// writer has drawn over it.
				if ( forceUpdate						|| 
					 newStatus.TimeRemaining != lastStatus.TimeRemaining ) 
				{					
					ClearMessageLine(MessageLine.top);				
					DrawMessage(MessageLine.top, shakingMessage);
				}		
			}									
		}

		private void MonitorIncubation(bool forceUpdate)
		{
			if ( newStatus.IsIncubating )
			{
				if ( forceUpdate						|| 
					 newStatus.TimeRemaining != lastStatus.TimeRemaining ) 
				{					
					ClearMessageLine(MessageLine.top);				
					DrawMessage(MessageLine.top, incubatingMessage);
				}		
			}									
		}

		private void MonitorDispense(bool forceUpdate)
		{
			// forceUpdate is ignored; the top row repaints on every pass while dispensing.
			if ( newStatus.IsDispensing )
			{					
				ClearMessageLine(MessageLine.top);				
				DrawMessage(MessageLine.top, dispensingMessage);
			}		
		}
		
		private void MonitorUserPrompt(bool forceUpdate)
		{
			// All three rows are cleared and only the middle one written, on every pass while the
			// prompt is active; monitors called after this in a pass can still draw on these rows.
			if ( newStatus.IsUserPrompt )
			{
				ClearMessageLine(MessageLine.top);				
				ClearMessageLine(MessageLine.middle);				
				ClearMessageLine(MessageLine.bottom);				
				DrawMessage(MessageLine.middle, userPromptMessage);
			}		
		}	
		
		private void MonitorCalibration(bool forceUpdate)
		{
			// In MonitorRunState's incremental branch forceUpdate is false, so this text is drawn
			// only on a full redraw through DrawRunningState.
			if ( newStatus.IsCalibrating )
			{
				if ( forceUpdate )
				{
					ClearMessageLine(MessageLine.top);				
					ClearMessageLine(MessageLine.middle);				
					ClearMessageLine(MessageLine.bottom);							

					DrawMessage(MessageLine.middle, calibratingMessage);
					
				}

			}	
		}		
		# endregion

		# region Draw UI
		
		private void DrawHeaterState()
		{
			// This local Graphics handles the fills and text, while DrawIcon and ClearIcon below
			// still draw through the field g, so g must also be set.
			Graphics g = CreateGraphics();
			if ( Instrument.Status.HeaterState == HeaterState.Activated )
			{
				float tempC = Instrument.GetTemperature();
				// The 26 by 27 icon slot and 33 by 15 text area are erased first, since DrawString
				// paints over old text.
				g.FillRectangle(iconBrush, heaterIconLeft, iconTop, 26, 27);
				g.FillRectangle(iconBrush, tempStringLeft, iconTop, 33, 15);
				DrawIcon( heaterIconBmp, iconTop, heaterIconLeft );
				// Red when more than one degree off target: with target 37, a reading of 38.5 is
				// red and 37.8 black; "n1" shows one decimal.
				if ( Math.Abs(tempC - Instrument.TargetTemp) > 1 )
					g.DrawString(tempC.ToString("n1")+"°C", temperatureFont, Brushes.Red, tempStringLeft, iconTop);
				else
					g.DrawString(tempC.ToString("n1") + "°C", temperatureFont, Brushes.Black, tempStringLeft, iconTop);

			}
			else
			{
				// Heater off erases both the icon and the temperature text.
				ClearIcon( iconTop, heaterIconLeft );
				g.FillRectangle(iconBrush, tempStringLeft, iconTop, 33, 15);
			}
			g.Dispose();
		}

		private void DrawInstrumentStatus()
		{
            // Blanks the band holding the text rows, bars and head icons so the state drawing
            // starts from background.
            ClearBackground();
			switch ( newStatus.RunState )
			{
				// NotDetected and both update states show only a centred middle message.
				case RunState.NotDetected:
					DrawMessage(MessageLine.middle, noInstrumentMessage);
					break;
				case RunState.Ready:
					DrawReadyState();
					break;
				case RunState.StartingRun:
					DrawStartingState();
					break;
				case RunState.Updating:
					DrawMessage(MessageLine.middle,updatingMessage);
					break;
				case RunState.UpdateComplete:
					DrawMessage(MessageLine.middle,updateCompleteMessage);
					break;
				case RunState.Running:
					DrawRunningState();
					break;
				case RunState.RunComplete:
					if (hideComplete)
						DrawReadyState();
					else
						DrawRunCompleteState();
					break;
		
			}	
			
			// ClearBackground erased the flash icon, so it is redrawn regardless of the cached
			// flags.
			MonitorFlash(true);

		}

        private void DrawReadyState()
        {
			DrawAvailableHeads();

			// Injector icons are drawn here but never erased; ClearBackground has already blanked
			// their slots.
			if ( newStatus.Injector1Available )
				DrawIcon( injectorLeftIconBmp, iconTop, injector1IconLeft );
			if ( newStatus.Injector2Available )
				DrawIcon( injectorRightIconBmp, iconTop, injector2IconLeft );
		
			// Forced calls lay the selected head, plate and heater over the dim head icons.
			MonitorType( true );
			MonitorPlate( true );
			MonitorHeater(true);


        }

		private void DrawAvailableHeads()
		{
			// Unavailable heads leave their slot as background.
			if ( newStatus.LumoAvailable )
				DrawIcon( lumoIconDimBmp, iconTop, lumoIconLeft );
			if ( newStatus.FluoroAvailable )
				DrawIcon( fluoroIconDimBmp, iconTop, fluoroIconLeft );
			if ( newStatus.AbsAvailable )
				DrawIcon( absIconDimBmp, iconTop, absIconLeft );
		}

		private void MonitorType( bool forceUpdate )
		{
			UIManager manager 			= UIManager.Instance();
			OperationType newReaderType	= manager.CurrentProtocol.Type;

			// On force or type change, heads reset to dim and the head message area is cleared,
			// then the selected head is drawn bright with its message; a selected head that is
			// unavailable leaves only dim icons.
			if ( forceUpdate || 
				 newReaderType != lastReaderType )
			{	
				DrawAvailableHeads();
				ClearHeadMessage();

				switch ( newReaderType )
				{
					case OperationType.Absorbance:
						if ( newStatus.AbsAvailable )
						{
							DrawIcon( absIconBmp, iconTop, absIconLeft );
							DrawMessage(MessageLine.middle, readyMessage);
						}
						break;
					case OperationType.Luminescence:
						if ( newStatus.LumoAvailable )
						{
							DrawIcon( lumoIconBmp, iconTop, lumoIconLeft );
							// Luminescence shows the PMT state in place of the plain ready text.
							MonitorPMTStatus( true );
						}
						break;
					case OperationType.Fluorescence:
						if ( newStatus.FluoroAvailable )
						{
							DrawIcon( fluoroIconBmp, iconTop, fluoroIconLeft );
							DrawMessage(MessageLine.middle, readyMessage);
						}
						break;
				}		
				lastReaderType = newReaderType;

			}
		
			// Runs even without a type change so the PMT countdown advances on each status event.
			if ( newStatus.LumoAvailable )
			{
				if ( newReaderType == OperationType.Luminescence )
					MonitorPMTStatus( forceUpdate );
				
			}
		
		}

		private void MonitorPMTStatus( bool forceUpdate )
		{
			// The message redraws only on force or PMT state change, but the bar and countdown
			// below refresh on every call.
			if ( forceUpdate || 
				 newStatus.PMTState != lastStatus.PMTState )
			{
				ClearHeadMessage();

				switch ( newStatus.PMTState )
				{
					case PMTState.Deactivated:
						DrawMessage( MessageLine.middle, deactivatedPMT );
						break;
					case PMTState.Activating:
						// The same activating state reads as preparing to run during a start,
						// otherwise as PMT activation.
						if ( newStatus.RunState == RunState.StartingRun  )
							DrawMessage(MessageLine.top, startingMessage);
						else
							DrawMessage(MessageLine.top, activatingPMT);
						break;
					case PMTState.Activated:
						if ( newStatus.RunState == RunState.StartingRun  )
						{
							// In a repeat run the top row shows which run of the series is
							// starting.
							if ( Instrument.GetRepeatRun )
								DrawRepeatRun();
							else
								DrawMessage(MessageLine.top, startingMessage);
						}
						else
							DrawMessage(MessageLine.middle, readyMessage);
						break;
				}
			}
			MonitorProgressBar( );
		}

		private void MonitorProgressBar( )
		{
			// Stays 0 unless PMT activation or a longer start delay sets it; 0 means no bar is
			// drawn.
			double activationSeconds = 0;
			TimeSpan elapsed = new TimeSpan();
			TimeSpan countdown = new TimeSpan();
			
			if (newStatus.PMTState == PMTState.Activating)
			{
				// Elapsed time is measured from the recorded activation start, and countdown is
				// what remains of the activation span.
				activationSeconds = Instrument.ActivationSpan.TotalSeconds;
				elapsed = DateTime.Now.Subtract(newStatus.PMTActivationStartTime);
				countdown = Instrument.ActivationSpan.Subtract( elapsed );
			}
			if ( newStatus.RunState == RunState.StartingRun )
			{
				TimeSpan delayRemainSpan = newStatus.DelayedRunStartTime.Subtract( DateTime.Now );
				// The longer wait wins: a delay outlasting activation switches the bar to the
				// delay with maxDelaySpan as its total, so 120 s total with 90 s left gives
				// elapsed 30 s.
				if ( delayRemainSpan > countdown )
				{
					// Delayed start mode
					countdown		= delayRemainSpan;
					elapsed			= maxDelaySpan.Subtract( countdown );
					activationSeconds	= maxDelaySpan.TotalSeconds;
				}
			}
			
			if ( activationSeconds == 0 )
				// not activating, or starting without delay
				return;

			// With a 60 s activation and 20 s elapsed, (20 + 1) / 60 = 0.35, filling (int)(74 *
			// 0.35) = 25 pixels; Min caps the fraction at 1.
			double elapsedSeconds = elapsed.TotalSeconds + 1;
			float fraction = (float)Math.Min(1, elapsedSeconds/activationSeconds );
			DrawProgressBar(fraction, pmtBarLeft, pmtBarWidth);
			string timeString = string.Empty;

			// Minutes appear only when a whole minute remains: 40 s shows "40", 95 s shows "1:35".
			if ( (int)countdown.TotalMinutes > 0)
				timeString = ((int)countdown.TotalMinutes).ToString() + ":";

			string remainingString = timeString + countdown.Seconds.ToString( "00" );
			// Only the bottom row of the head area is erased, keeping the PMT message above it.
			ClearHeadMessageLine(MessageLine.bottom);
			DrawTimeRem(remainingString);


		}

		private void DrawStartingState()
		{
			DrawRunningType( newStatus.OperationType );
			
			if ( newStatus.OperationType == OperationType.Luminescence &&
				!Instrument.GetRepeatRun)
			{
				UIManager manager = UIManager.Instance();
				// maxDelaySpan is set before MonitorPMTStatus reads it through MonitorProgressBar;
				// PreRunDelay is taken as minutes here and RunPeriod below as seconds.
				maxDelaySpan = new TimeSpan( 0, manager.CurrentProtocol.PreRunDelay, 0 );
				MonitorPMTStatus( true );
			}
			else if ( Instrument.GetRepeatRun)
			{
				UIManager	manager = UIManager.Instance();
				maxDelaySpan = new TimeSpan( 0, 0, manager.CurrentProtocol.RunPeriod );
				DrawRepeatRun();
			}
			else
				DrawMessage(MessageLine.middle, startingMessage );

			MonitorPlate( true );

		}

		private void DrawRepeatRun()
		{
			// Run 2 of 5 reads as startingMessage followed by "2 of 5".
			string msg = string.Format("{0} {1} of {2}", startingMessage, Instrument.GetRepeatRunIndex, Instrument.GetRepeatRunCount);
			DrawMessage( MessageLine.top, msg );
		}
		
		private void DrawRunningState()
		{

			// Calibration comes first; while it is active the next three monitors skip and leave
			// its text, then icons and activity messages are layered on.
			MonitorCalibration(true);
			MonitorWell( true );
			MonitorBar( true );
			MonitorMinsRem(  true );

			DrawRunningType( newStatus.OperationType );
			MonitorPlate( true );
			MonitorHeater(true);
			MonitorIncubation(true);
			MonitorShaking(true);
			MonitorDispense(true);
			MonitorUserPrompt(true);

		}

		private void DrawProgressBar(float fraction,int barLeft,int barWidth)
		{
			
			// The outline spans the full width and the fill the fraction, so 0.5 on the run bar
			// fills 75 of 150 pixels.
			int fillWidth = (int)(barWidth*fraction);

			g.DrawRectangle( Pens.Black, barLeft, barTop, barWidth, barHeight );
			g.FillRectangle( messageBrush, barLeft, barTop, fillWidth, barHeight );
		}
		
		private void DrawRunCompleteState()
		{
			// The plate slot switches to the read-plate icon.
			DrawIcon( plateReadIconBmp, iconTop, plateIconLeft );

			if ( newStatus.RunError != 0 )
			{
			
				// -2 selects the stopped-by-user text, any other nonzero value the error text, and
				// zero the completion text.
				if ( newStatus.RunError == -2 )
					DrawMessage( MessageLine.top, runStoppedMessage );

				else
					DrawMessage( MessageLine.top, runErrorMessage );
			}
			else
				DrawMessage( MessageLine.top, runCompleteMessage );

			// The results filename goes on the middle row for every outcome.
			DrawMessage( MessageLine.middle, newStatus.ResultsFilename );

		}

	 	private void DrawRunningType( OperationType operationType )
		{
			
			// Draws the run type's bright icon beside the plate icon; any other type draws
			// nothing.
			switch ( operationType )
			{
				case OperationType.Luminescence:
					DrawIcon( lumoIconBmp, iconTop, readerTypeIconLeft );
					break;
				case OperationType.Fluorescence:
					DrawIcon( fluoroIconBmp, iconTop, readerTypeIconLeft );
					break;
				case OperationType.Absorbance:
					DrawIcon( absIconBmp, iconTop, readerTypeIconLeft );
					break;
			}
		}

		private void DrawMessage( MessageLine messageLine, string message )
		{
			int messageTop, messageLeft;
			SizeF messageSize;

			switch ( messageLine )
			{
				case MessageLine.top:
					messageTop = topTextTop;
					break;
				case MessageLine.middle:
					messageTop = middleTextTop;
					break;
				case MessageLine.bottom:
					messageTop = bottomTextTop;
					break;
				default:
					messageTop = middleTextTop;
					break;
			}

			messageSize = g.MeasureString( message, messageFont );
			// Centres the text: in a 380-pixel-wide panel a 100-pixel message starts at x 140.
			messageLeft = (Width - (int)messageSize.Width)/2;

			g.DrawString( message, messageFont, messageBrush, messageLeft, messageTop );



		}

		private void DrawTimeRem( string message )
		{
			int messageLeft;
			SizeF messageSize;

			messageSize = g.MeasureString( message, messageFont );
			// Right-aligns the countdown at x 220, the right edge of the PMT bar (146 + 74).
			messageLeft = 220 - (int)messageSize.Width;

			g.DrawString( message, messageFont, messageBrush, messageLeft, bottomTextTop );



		}

		private void DrawIcon( Bitmap icon, int top, int left )
		{
			g.DrawImage( icon, left, top );
		}
		private void ClearIcon( int top, int left )
		{
			// Erases one 21 by 18 icon slot.
			g.FillRectangle(iconBrush, left, top, iconWidth, iconHeight);
		}
	
		private void ClearHeadMessage()
		{
			// Covers x 136 to 238 and y 19 to 57, right of the luminescence icon, where head
			// messages, the PMT bar and the countdown sit.
			g.FillRectangle(iconBrush, lumoIconLeft+iconWidth, middleTextTop-12, 102, 38);
		}				

		private void ClearHeadMessageLine( MessageLine messageLine )
		{
			int messageTop;

			switch ( messageLine )
			{
				case MessageLine.top:
					messageTop = topTextTop;
					break;
				case MessageLine.middle:
					messageTop = middleTextTop;
					break;
				case MessageLine.bottom:
					messageTop = bottomTextTop;
					break;
				default:
					messageTop = middleTextTop;
					break;
			}

			// Erases one 12-pixel row inside that same head area.
			g.FillRectangle(iconBrush, lumoIconLeft+iconWidth, messageTop+1, 102, 12);
		}		

		private void ClearMessageLine( MessageLine messageLine )
		{
			int messageTop;

			switch ( messageLine )
			{
				case MessageLine.top:
					messageTop = topTextTop;
					break;
				case MessageLine.middle:
					messageTop = middleTextTop;
					break;
				case MessageLine.bottom:
					messageTop = bottomTextTop;
					break;
				default:
					messageTop = middleTextTop;
					break;
			}

			// Erases a 200-pixel-wide row from x 60, starting one pixel below the row's top.
			g.FillRectangle(iconBrush, 60, messageTop+1, 200, 12);
		}

		private void ClearBackground()
		{
			
			ClearIcon( iconTop, flashIconLeft );
			ClearIcon( iconTop, plateIconLeft );
			// Covers x 24 to 345 and y 20 to 54; the plate icon starts left of it and the flash
			// icon extends past it, hence their separate clears above.
			g.FillRectangle(iconBrush, 24, 20, 321, barTop);
		}

		# endregion
	}
}
