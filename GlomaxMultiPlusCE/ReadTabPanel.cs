/*
 * Builds the read tab, which has a palette of operation buttons, a scrolling list of the script's
 * steps, and body panels that edit the selected step. Releasing a palette button over the list
 * area adds a list button and appends a new Protocol to UIManager's ProtocolFiles.Script.
 * Releasing a list button sideways outside the list removes that protocol and renumbers the
 * buttons below it. List buttons are kept in the same order as Script, so a button's ButtonIndex
 * is its protocol's index, and selecting one sets CurrentInfo.ProtocolIndex and calls
 * ProtocolChanged. Start checks disk space, asks for a result prefix, then executes the script;
 * while the instrument runs, the palette and editors are locked.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using UIControls;
using log4net;
#endregion

namespace Modulus
{
	/// <summary>
	/// Every position used here comes from the pixel constants at the end of the class, and the
	/// ScriptButton code depends on them matching what CreateControls lays out.
	/// </summary>
	public class ReadTabPanel: Panel
	{
		#region ScriptButton class
		/// <summary>
		/// Serves two roles: a palette button (IsInList false) that lives directly on the
		/// ReadTabPanel, and a list entry (IsInList true) that lives inside the scripting panel.
		/// </summary>
		public class ScriptButton: TouchButton
		{
			#region Constructor
			/// <summary>
			/// Keeps the art so a list button dragged from this palette button can copy it; the Art
			/// property itself is set separately by the caller.
			/// </summary>
			public ScriptButton(OperationType operationType, TouchButtonArt touchBtnArt)
			{
				this.operationType = operationType;  
				this.touchBtnArt = touchBtnArt;      
			}
			/// <summary>
			/// Used for list buttons created by dragging; they get their art, location and index
			/// from the palette button that created them.
			/// </summary>
			public ScriptButton()
			{
			}
			#endregion

			#region Properties
			/// <summary>
			/// Chooses which branch of OnMouseUp runs: false adds a step on release, true allows
			/// removing the step by releasing outside the list.
			/// </summary>
			public bool IsInList
			{     
				get { return isInList; }
				set { isInList = value; }
			}
			#endregion

			#region Methods
			/// <summary>
			/// Returns the palette position for this button's type in ReadTabPanel coordinates, so
			/// OnMouseUp can turn button-relative mouse coordinates into panel coordinates; the
			/// values must match the SettingLocation used in the Create*Button methods.
			/// </summary>
			private Point GetOperationTypeBtnLocation()
			{
				switch(operationType)
				{
					case OperationType.Fluorescence:
						return new Point(ReadTabPanel.fluoBtnLeft, fluoBtnTop);
					case OperationType.Luminescence:
						return new Point(ReadTabPanel.lumiBtnLeft, lumiBtnTop);
					case OperationType.Absorbance:
						return new Point(ReadTabPanel.absBtnLeft, absBtnTop);
					case OperationType.Shaking:
						return new Point(ReadTabPanel.shakeBtnLeft, shakeBtnTop);
					case OperationType.Incubation:
						return new Point(ReadTabPanel.incubateBtnLeft, incubateBtnTop);
					case OperationType.Dispense: 
						return new Point(ReadTabPanel.dispenseBtnLeft, dispenseBtnTop);
					case OperationType.UserPrompt: 
						return new Point(ReadTabPanel.userPromptBtnLeft, userPromptBtnTop);
					default:
						throw new InvalidOperationException("Not a valid operation");
				}
			}

			protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
			{
				base.OnMouseUp(e);
				
				// e.X and e.Y are relative to this button, so the scripting panel bounds are
				// shifted by the button's own position below.
				Point opTypeBtnLocation = GetOperationTypeBtnLocation();

				// Example for the fluorescence button at (11,65): the release counts as a drop
				// when 64 < e.X < 138 (75-11 and 75+74-11) and 3 < e.Y < 243 (68-65 and
				// 68+240-65); drops are refused while a run is starting or running.
				if((isInList == false) &&
					e.X > scriptingPanelLeft - opTypeBtnLocation.X && e.X < scriptingPanelLeft + scriptingPanelWidth - opTypeBtnLocation.X &&
					e.Y > scriptingPanelTop - opTypeBtnLocation.Y && e.Y < (scriptingPanelTop + scriptingPanelHeight) - opTypeBtnLocation.Y &&
					Instrument.Status.RunState != RunState.Running && Instrument.Status.RunState != RunState.StartingRun)
				{
					//Drag script button
					ScriptButton scriptButton = new ScriptButton();

					// The new list entry takes the art remembered by this palette button.
					scriptButton.Art = touchBtnArt;
					// Must run before the new button is added to the scripting panel, otherwise
					// the new button would be counted and the slot would be 40 pixels too low.
					scriptButton.SettingLocation = GetNextLocation();

					scriptButton.IsInList = true;
					scriptButton.UseBackColor = true;

					// add the even handler
					scriptButton.Action += new EventHandler(scriptButton_Action);

					((ReadTabPanel)this.Parent).ScriptingPanel.Controls.Add(scriptButton);

					UIManager uiManager = UIManager.Instance();
					// Taken before the protocol is appended at the Add below, so the index equals
					// the slot the new protocol will occupy; the label shown is one-based.
					scriptButton.ButtonIndex = uiManager.ProtocolFiles.Script.Count;	
					
					scriptButton.PreLabel = Convert.ToString(scriptButton.ButtonIndex+1);
					scriptButton.SetLabelFont( new System.Drawing.Font("Tahoma", 10.0f, FontStyle.Regular) );
					
					// add a new protocol for this button
					Protocol newProtocol = new Protocol();
					newProtocol.Type = operationType;

                    // A new step inherits the label of the current last step and, through
                    // SetWellMap, the plate layout of the first reading or dispense step; the
                    // first step keeps the Protocol defaults.
                    if(uiManager.ProtocolFiles.Script.Count > 0)
                    {
                        newProtocol.Label = ((Protocol)uiManager.ProtocolFiles.Script[uiManager.ProtocolFiles.Script.Count - 1]).Label;
                        SetWellMap(newProtocol);
                    }
                                        
					// Appending here keeps Script and the list buttons in the same order, which
					// RemoveAt and the selection code rely on.
					uiManager.ProtocolFiles.Script.Add(newProtocol);

					// Scrolls the list so the new bottom entry is visible, then refreshes Prev and
					// Next.
					ScrollAllUp(scriptButton);
					((ReadTabPanel)this.Parent).UpdatePrevNextButton();

				}
				// for dragging the button out of the scripting panel
				else
				{
					// A list button sits at x=20 inside the 74-pixel-wide scripting panel, so e.X
					// < -20 means released left of the panel and e.X > 54 means released right of
					// it (54+20=74).
					if(IsInList == true)
					{
						if(e.X < -(scriptButtonLeft) || e.X > 54)
						{
							if (Instrument.Status.RunState != RunState.Running && 
								Instrument.Status.RunState != RunState.StartingRun)
							{
								UIManager uiManager = UIManager.Instance();
								// Removes by ButtonIndex, which is valid only because indexes are
								// kept aligned with Script by ScrollUp.
								uiManager.ProtocolFiles.Script.RemoveAt(this.ButtonIndex);

								// ScrollUp and UpdatePanel both reach the panels through
								// this.Parent, so they must run before the button is removed from
								// its parent; the list button's parent is the scripting panel,
								// hence Parent.Parent for the ReadTabPanel.
								ScrollUp(this);
								((ReadTabPanel)this.Parent.Parent).UpdatePrevNextButton();

								UpdatePanel(this);

								this.Parent.Controls.Remove(this);
							}
						}
					}
				}
			}

			/// <summary>
			/// When the last step has been removed, hides Start, Activate PMT, the readings panel
			/// and the kinetics panel, and brings the empty panel forward.
			/// </summary>
			private void UpdatePanel(ScriptButton scriptButton)
			{
				UIManager uiManager = UIManager.Instance();
				if(uiManager.ProtocolFiles.Script.Count == 0)
				{
					((ReadTabPanel)scriptButton.Parent.Parent).cmdStart.Visible = false;
					((ReadTabPanel)scriptButton.Parent.Parent).cmdPMTActivate.Visible = false;
					((ReadTabPanel)scriptButton.Parent.Parent).emptyPanel.Visible = true;
					((ReadTabPanel)scriptButton.Parent.Parent).emptyPanel.BringToFront();
					((ReadTabPanel)scriptButton.Parent.Parent).readingsPanel.Visible = false;
					((ReadTabPanel)scriptButton.Parent.Parent).readLumBody.KineticsPanel.Visible = false;
				}
			}

			/// <summary>
			/// The sender's ButtonIndex picks the current protocol, while ProtocolChanged receives
			/// the type held by this instance; for dragged entries the handler belongs to the
			/// palette button, so its type is used. All other list buttons are then cleared, giving
			/// a single highlighted entry.
			/// </summary>
			public void scriptButton_Action(object sender, EventArgs e)
			{
				UIManager uiManager = UIManager.Instance();
				uiManager.CurrentInfo.ProtocolIndex = ((ScriptButton)sender).ButtonIndex;
				Protocol protocol = uiManager.CurrentProtocol;
				
				uiManager.ProtocolChanged(operationType);
				
				foreach(TouchButton tb in ((ScriptButton)sender).Parent.Controls)
				{
					if(tb == ((ScriptButton)sender))
					{
						tb.State = true;
					}
					else
					{
						tb.State = false;
					}
				}
			}

			/// <summary>
			/// Copies the well map, reference well map, plate size and reads per well from the
			/// first fluorescence, luminescence, absorbance or dispense step in Script; shaking,
			/// incubation and user prompt steps are skipped, and if none match the dropped protocol
			/// keeps its own values. It runs before the dropped protocol is appended, so it never
			/// finds itself.
			/// </summary>
			private void SetWellMap(Protocol dropedProtocol)
			{
				//set the default plate and reader sizes to the ones of the first fluor,lumi, or absorbance, dispense
				//in the list, adding these protocols have no effect on the plate and reader sizes.

				UIManager uiManager = UIManager.Instance();
				foreach(Protocol protocol in uiManager.ProtocolFiles.Script)
				{
					if( (protocol.Type == OperationType.Fluorescence) ||
						(protocol.Type == OperationType.Luminescence) ||
						(protocol.Type == OperationType.Absorbance)   ||
						(protocol.Type == OperationType.Dispense))
					{
						dropedProtocol.WellMap = protocol.WellMap;
						dropedProtocol.ReferenceWellMap = protocol.ReferenceWellMap;
						dropedProtocol.PlateRows = protocol.PlateRows;
						dropedProtocol.PlateColumns = protocol.PlateColumns;
						dropedProtocol.MultiReadsPerWell = protocol.MultiReadsPerWell;

						break;
					}
				}
			}

			/// <summary>
			/// Places the next entry 40 pixels below the last control in the scripting panel, or at
			/// y=0 when empty; with entries at 0, 40 and 80 the next goes to 120. Because it reads
			/// live positions, a scrolled list gives the correct slot too.
			/// </summary>
			private Point GetNextLocation()
			{
				int y;

				int count = ((ReadTabPanel)this.Parent).ScriptingPanel.Controls.Count;
				if(count >= 1)
				{
                    y = ((ReadTabPanel)this.Parent).ScriptingPanel.Controls[count - 1].Location.Y + 40;
				}
				else
				{
					y = 0;
				}

				Point retPoint = new Point(scriptButtonLeft, y); // list button  

				return retPoint;
			}

			/// <summary>
			/// The panel is 240 pixels high, so six 40-pixel rows fit (y = 0 to 200). Example: a
			/// seventh entry placed at 240 triggers one pass that moves every entry up 40, leaving
			/// it at 200 and the first at -40.
			/// </summary>
			private void ScrollAllUp(ScriptButton scriptButton)
			{
				// We just insert scripting button, now we scroll all up.
				while(scriptButton.Location.Y >= scriptingPanelHeight)
				{					
					foreach(TouchButton tb in scriptButton.Parent.Controls)
					{
						tb.SettingLocation = new Point(tb.SettingLocation.X, tb.SettingLocation.Y - 40);
					}
				}

				((ReadTabPanel)scriptButton.Parent.Parent).scriptingPanel.Refresh();
				((ReadTabPanel)scriptButton.Parent.Parent).scriptingPanel.Invalidate();
			}

			/// <summary>
			/// Every entry below the removed one moves up one row, gets its index reduced by one
			/// and its one-based label rewritten; removing index 2 of five turns entries 3 and 4
			/// into 2 and 3, labelled "3" and "4".
			/// </summary>
			private void ScrollUp(ScriptButton scriptButton)
			{
				int scrollCount = 0;
				foreach(TouchButton tb in scriptButton.Parent.Controls)
				{
					Point loc = tb.Location;
					if(loc.Y > scriptButton.Location.Y)
					{
						tb.SettingLocation = (new Point(tb.SettingLocation.X, tb.SettingLocation.Y - 40));
						tb.ButtonIndex = tb.ButtonIndex - 1;
						tb.PreLabel = Convert.ToString(tb.ButtonIndex+1);
						scrollCount ++;
					}
				}

				// workarround for bug#ACR1129
				{
					// Script has already lost the protocol, but the removed button is still in
					// Controls, so Controls holds pCount+1 entries and Controls[pCount] is the
					// last one. When the list is scrolled and removing leaves a gap at the bottom,
					// everything is moved down one row to close it.
					int pCount = UIManager.Instance().ProtocolFiles.Script.Count;
					if(( (scriptButton.ButtonIndex == pCount) && ((scriptButton.Parent.Controls[0].Location.Y) < 0) )
					||
					( (scrollCount < 6) && ((scriptButton.Parent.Controls[0].Location.Y) < 0) && (scriptButton.Parent.Controls[pCount].Location.Y < 200) ))
					{
						foreach(TouchButton tb in scriptButton.Parent.Controls)
						{
							tb.SettingLocation = (new Point(tb.SettingLocation.X, tb.SettingLocation.Y + 40));
						}
					}
				} // end of workarround

				UIManager uiManager = UIManager.Instance();
				// Selects the step before the removed one; when the first step was removed,
				// selects the new first step, whose button is still Controls[1] because the
				// removed button has not yet left the collection.
				if(scriptButton.ButtonIndex > 0)
				{
					uiManager.CurrentInfo.ProtocolIndex = scriptButton.ButtonIndex - 1;
					Protocol protocol = uiManager.CurrentProtocol;
					uiManager.ProtocolChanged(protocol.Type);
					((ScriptButton)scriptButton.Parent.Controls[scriptButton.ButtonIndex - 1]).State = true;
				}
				else if(scriptButton.ButtonIndex == 0 &&  uiManager.ProtocolFiles.Script.Count > 0)
				{
					uiManager.CurrentInfo.ProtocolIndex = scriptButton.ButtonIndex;
					Protocol protocol = uiManager.CurrentProtocol;
					uiManager.ProtocolChanged(protocol.Type);
					((ScriptButton)scriptButton.Parent.Controls[scriptButton.ButtonIndex + 1]).State = true;
				}
				
				// This refresh call is necessary. Because when we remove some controls
				// in the parent's controls collection. The 'z order' of the other items
				// in the collection are not set correctly. We need to let Windows figure
				// the correct order out by calling the refresh method.
				((ReadTabPanel)scriptButton.Parent.Parent).Refresh();
			}
			#endregion

			#region Variables
			/// <summary>
			/// The x of list entries inside the scripting panel, also used for the horizontal
			/// drag-out threshold in OnMouseUp.
			/// </summary>
			private const int scriptButtonLeft = 20;
			private OperationType operationType;
			private TouchButtonArt touchBtnArt;
			private bool isInList;
			#endregion
		} // end of ScriptButton class
		#endregion

		#region Constructor
		/// <summary>
		/// Parent is set before CreateControls because the result prefix dialog is created with
		/// this.Parent as its owner.
		/// </summary>
		public ReadTabPanel(Control parent)
		{
			this.Parent = parent;
			this.MouseDown += new MouseEventHandler(ReadTabPanel_MouseDown);

			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ReadTabPanel_Paint);

			CreateControls();
		}

		/// <summary>
		/// Used only for the two-line captions drawn in ReadTabPanel_Paint.
		/// </summary>
		private Font captionFont = new Font("Tahoma", 9.0f, FontStyle.Bold);

		/// <summary>
		/// Each divider is a black line with a white line one pixel further along, drawn as a
		/// groove; two vertical dividers span the full height and a horizontal one at y=300 runs
		/// from x=180 to the right edge.
		/// </summary>
		private void ReadTabPanel_Paint(object sender, PaintEventArgs e)
		{
            e.Graphics.DrawLine(Pens.Black,   158, 0, 158, this.Bottom);
            e.Graphics.DrawLine(Pens.White,   159, 0, 159, this.Bottom);
            e.Graphics.DrawLine(Pens.Black,   scriptingPanelTop, 0, scriptingPanelTop, this.Bottom);
            e.Graphics.DrawLine(Pens.White,   scriptingPanelTop + 1, 0, scriptingPanelTop + 1, this.Bottom);
            e.Graphics.DrawLine(Pens.Black,   readHeaderLeft + 20, 300, this.Width, 300);
            e.Graphics.DrawLine(Pens.White,   readHeaderLeft + 20, 301, this.Width, 301);

			// Captions start at y=-3 so both two-line captions fit above the first palette button
			// at y=23.
			e.Graphics.DrawString("Protocol", captionFont, Brushes.Black, 2.0f, -3.0f);
			e.Graphics.DrawString("options",  captionFont, Brushes.Black, 2.0f, 7.0f);
			e.Graphics.DrawString("Protocol", captionFont, Brushes.Black, 80.0f, -3.0f);
			e.Graphics.DrawString("Composer", captionFont, Brushes.Black, 80.0f, 7.0f);
		}
		#endregion

		#region Methods
		/// <summary>
		/// All body panels share the location (160,0) and overlap; DisplayProtocol decides which
		/// one shows. The scripting panel is created after the palette and Prev/Next buttons, and
		/// its BringToFront puts it above them.
		/// </summary>
		private void CreateControls()
		{
			readHeader = new ReadHeader(this, readHeaderLeft, readHeaderTop);

			readAbsBody = new ReadAbsBody(this, tabBodyLeftX, tabBodyTopY);
			readLumBody = new ReadLumBody(this, tabBodyLeftX, tabBodyTopY);
			readFluorBody = new ReadFluorBody(this, tabBodyLeftX, tabBodyTopY);

			emptyPanel = new EmptyPanel(this, tabBodyLeftX, tabBodyTopY);

			readingsPanel = new ReadingsPanel(this, 160, readingsTop);

			shakingPanel = new ShakingPanel(this, tabBodyLeftX, tabBodyTopY);
			incubationPanel = new IncubationPanel(this, tabBodyLeftX, tabBodyTopY);
			dispensePanel = new DispensePanel(this, tabBodyLeftX, tabBodyTopY);
			userPromptPanel = new UserPromptPanel(this, tabBodyLeftX, tabBodyTopY);

			CreateStartButton();
			CreatePMTActivateButton();

			// Create the script buttons
			CreateShakeButton();
			CreateIncubateButton();
			CreateDispenseButton();
			CreateUserPromptButton();
			CreateFluoButton();
			CreateLumiButton();
			CreateAbsButton();

			CreatePrevButton();
			CreateNextButton();

			CreateScriptingPanel();
			
			// The prefix dialog calls cmdResultName_Action when confirmed, which continues the run
			// started by StartRun.
			resultsDlg = new PrefixDlg(this.Parent, new EventHandler(cmdResultName_Action));
		}

		private void CreateFluoButton()
		{
			// The art is passed to the constructor for copying onto list entries and is also set
			// as Art so the palette button itself shows it.
			cmdFluo = new ScriptButton(OperationType.Fluorescence, new TouchButtonArt("FluoBtnNormal.png", "FluoBtnDown.png"));
			// Must match the fluorescence case in GetOperationTypeBtnLocation, or drop detection
			// would use the wrong offset.
			cmdFluo.SettingLocation = new Point(fluoBtnLeft, fluoBtnTop);
			cmdFluo.Art = new TouchButtonArt("FluoBtnNormal.png", "FluoBtnDown.png");
			
			cmdFluo.Momentary = true;
			this.Controls.Add(cmdFluo);
			cmdFluo.BringToFront();
		}

		private void CreateLumiButton()
		{
			cmdLumi = new ScriptButton(OperationType.Luminescence, new TouchButtonArt("LumiBtnNormal.png", "LumiBtnDown.png"));
			cmdLumi.SettingLocation = new Point(lumiBtnLeft, lumiBtnTop);
			cmdLumi.Art = new TouchButtonArt("LumiBtnNormal.png", "LumiBtnDown.png");
			
			cmdLumi.Momentary = true;
			this.Controls.Add(cmdLumi);
			cmdLumi.BringToFront();
		}

		private void CreateAbsButton()
		{
			// Palette buttons share x=11 and sit 42 pixels apart by top: absorbance 23,
			// fluorescence 65, luminescence 107, incubation 149, shaking 191, dispense 233, user
			// prompt 275.
			cmdAbs = new ScriptButton(OperationType.Absorbance, new TouchButtonArt("AbsBtnNormal.png", "AbsBtnDown.png"));
			cmdAbs.SettingLocation = new Point(absBtnLeft, absBtnTop);
			cmdAbs.Art = new TouchButtonArt("AbsBtnNormal.png", "AbsBtnDown.png");
			
			cmdAbs.Momentary = true;
			this.Controls.Add(cmdAbs);
			cmdAbs.BringToFront();
		}

		private void CreateShakeButton()
		{
			// Like the other palette buttons, this one creates a list entry only through
			// OnMouseUp; it has no Action handler of its own.
			cmdShake = new ScriptButton(OperationType.Shaking, new TouchButtonArt("ShakerBtnNormal.png", "ShakerBtnDown.png"));
			cmdShake.SettingLocation = new Point(shakeBtnLeft, shakeBtnTop);
			cmdShake.Art = new TouchButtonArt("ShakerBtnNormal.png", "ShakerBtnDown.png");
			
			cmdShake.Momentary = true;
			this.Controls.Add(cmdShake);
			cmdShake.BringToFront();
		}

		private void CreateIncubateButton()
		{
			cmdIncubate = new ScriptButton(OperationType.Incubation, new TouchButtonArt("IncubateBtnNormal.png", "IncubateBtnDown.png"));
			cmdIncubate.SettingLocation = new Point(incubateBtnLeft, incubateBtnTop);
			cmdIncubate.Art = new TouchButtonArt("IncubateBtnNormal.png", "IncubateBtnDown.png");
			
			cmdIncubate.Momentary = true;
			this.Controls.Add(cmdIncubate);
			cmdIncubate.BringToFront();
		}

		private void CreateDispenseButton()
		{
			cmdDispense = new ScriptButton(OperationType.Dispense, new TouchButtonArt("DispenseBtnNormal.png", "DispenseBtnDown.png"));
			cmdDispense.SettingLocation = new Point(dispenseBtnLeft, dispenseBtnTop);
			cmdDispense.Art = new TouchButtonArt("DispenseBtnNormal.png", "DispenseBtnDown.png");
			
			cmdDispense.Momentary = true;
			this.Controls.Add(cmdDispense);
			cmdDispense.BringToFront();
		}

		private void CreateUserPromptButton()
		{
			cmdUserPrompt = new ScriptButton(OperationType.UserPrompt, new TouchButtonArt("UserPromptBtnNormal.png", "UserPromptBtnDown.png"));
			cmdUserPrompt.SettingLocation = new Point(userPromptBtnLeft, userPromptBtnTop);
			cmdUserPrompt.Art = new TouchButtonArt("UserPromptBtnNormal.png", "UserPromptBtnDown.png");
			
			cmdUserPrompt.Momentary = true;
			this.Controls.Add(cmdUserPrompt);
			cmdUserPrompt.BringToFront();
		}

		public void UpdateTotals()
		{
			readingsPanel.UpdateTotals();
		}

		private void CreatePrevButton()
		{
			// Prev sits at (95,20), above the scripting panel, and acts on press.
			cmdPrevButton = new PlainButton( new Point(95, 20), "PrevResultNormal.png", "PrevResultDown.png", "PrevResultDown.png", "", new EventHandler(cmdPrevButton_Action) );
			cmdPrevButton.Activation = TouchButton.ActivationState.OnPress;			
			this.Controls.Add(cmdPrevButton);
			cmdPrevButton.BringToFront();
		}

		/// <summary>
		/// Moves every list entry down one row to reveal earlier entries; the new Y comes from
		/// Location, not SettingLocation.
		/// </summary>
		private void cmdPrevButton_Action(object sender, EventArgs e)
		{
			foreach(TouchButton tb in scriptingPanel.Controls)
			{
                tb.SettingLocation = new Point(tb.SettingLocation.X, tb.Location.Y + 40);
			}

			scriptingPanel.Refresh();
			UpdatePrevNextButton();
		}

		private void CreateNextButton()
		{
			// Next sits at (95,312), just below the scripting panel, whose bottom is at
			// 68+240=308.
			cmdNextButton = new PlainButton( new Point(95, 312), "NextResultNormal.png", "NextResultDown.png", "NextResultDown.png", "", new EventHandler(cmdNextButton_Action) );
			cmdNextButton.Activation = TouchButton.ActivationState.OnPress;
			this.Controls.Add(cmdNextButton);
			cmdNextButton.BringToFront();
		}

		/// <summary>
		/// Moves every list entry up one row to reveal later entries.
		/// </summary>
		private void cmdNextButton_Action(object sender, EventArgs e)
		{
			foreach(TouchButton tb in scriptingPanel.Controls)
			{
				tb.SettingLocation = new Point(tb.SettingLocation.X, tb.Location.Y - 40);
			}

			scriptingPanel.Refresh();
			UpdatePrevNextButton();
		}

		/// <summary>
		/// Each button is made inactive once its direction has nothing more to reveal.
		/// </summary>
		public void UpdatePrevNextButton()
		{
			cmdPrevButton.InActive = UpLimit();
			cmdNextButton.InActive = DownLimit();
		}

		/// <summary>
		/// True when the first entry is at y=0 or below, meaning nothing is hidden above; an empty
		/// list gives false, so Prev stays active.
		/// </summary>
		private bool UpLimit()
		{
			if(scriptingPanel.Controls.Count > 0)
			{
				return scriptingPanel.Controls[0].Location.Y >= 0;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// True when the last entry sits above y=210, which the bottom row at y=200 satisfies; an
		/// empty list gives false, so Next stays active.
		/// </summary>
		private bool DownLimit()
		{
			if(scriptingPanel.Controls.Count > 0)
				return scriptingPanel.Controls[scriptingPanel.Controls.Count - 1].Location.Y < 210;
			else
				return false;
		}

		/// <summary>
		/// At (75,68) with size 74 by 240, the panel shows six 40-pixel rows; these values also
		/// define the drop area tested in OnMouseUp.
		/// </summary>
		private void CreateScriptingPanel()
		{
			scriptingPanel = new Panel();
			scriptingPanel.Location = new Point(scriptingPanelLeft, scriptingPanelTop);
			scriptingPanel.Size = new Size(scriptingPanelWidth, scriptingPanelHeight);
			this.Controls.Add(scriptingPanel);
			scriptingPanel.BringToFront();
		}

		/// <summary>
		/// Start and Activate PMT share the same top, and UpdateStartButton shows at most one of
		/// them.
		/// </summary>
		private void CreateStartButton()
		{
			Point loc = new Point(startBtnLeft, startBtnTop);
			cmdStart = new PlainButton(loc, "StartBtnNormal.png", 
											 "StartBtnDown.png",
											 "Start",
											 new EventHandler(cmdStart_Action));
			cmdStart.DownTextColor = Color.Black;
			cmdStart.CenterLabelVert = true;
			cmdStart.CenterLabelHoriz = true;
			cmdStart.Notify = true;

			this.Controls.Add(cmdStart);
			cmdStart.BringToFront();
		}

		private void CreatePMTActivateButton()
		{
			// Placed at x=478, partly overlapping the Start position at 500, since the two are
			// never shown together.
			Point loc = new Point(478, startBtnTop);
			cmdPMTActivate = new PlainButton(loc, "PMTBtnLongNormal.png", 
											 "PMTBtnLongDown.png",
											 "Activate PMT",
											 new EventHandler(cmdPMTActivate_Action));
			cmdPMTActivate.DownTextColor = Color.Black;
			cmdPMTActivate.CenterLabelVert = true;
			cmdPMTActivate.CenterLabelHoriz = true;
			cmdPMTActivate.Notify = true;

			this.Controls.Add(cmdPMTActivate);
			cmdPMTActivate.BringToFront();
		}

		/// <summary>
		/// Forwards the fluorescence editor's filter selection state.
		/// </summary>
		public bool SelectingFilter
		{
			get { return readFluorBody.SelectingFilter; }
		}
		/// <summary>
		/// Hides every editor panel, then shows the one matching the protocol's type. For
		/// absorbance and fluorescence it also changes the protocol: kinetics and both injectors
		/// are turned off, and fluorescence and luminescence are set to one wavelength. The
		/// readings panel is shown only for the three reading types.
		/// </summary>
		public void DisplayProtocol(Protocol protocol)
		{
			readLumBody.Visible = false;
			readAbsBody.Visible = false;
			readFluorBody.Visible = false;
			shakingPanel.Visible = false;
			incubationPanel.Visible = false;
			dispensePanel.Visible = false;
			userPromptPanel.Visible = false;
			emptyPanel.Visible = false;
			UIManager uiManager = UIManager.Instance();
			// The header reflects the protocol and whether the file pad is currently visible.
			readHeader.Update(protocol, uiManager.FilePad.Visible);

			switch(protocol.Type)
			{
				case OperationType.Absorbance:
					protocol.Kinetics = false;
					protocol.SetInject(InjectorID.Left, false); // no injectors on absorbers
					protocol.SetInject(InjectorID.Right, false);
					readingsPanel.Visible = true;
					readAbsBody.Update(protocol);
					break;

				case OperationType.Luminescence:
					protocol.SetWavelengthCount(InjectorID.Left,1);
					readingsPanel.Visible = true;
					readLumBody.Update(protocol);
					break;

				case OperationType.Fluorescence:
					protocol.Kinetics = false;
					protocol.SetInject(InjectorID.Left, false); // no injectors on fluorimeter
					protocol.SetInject(InjectorID.Right, false);
					protocol.SetWavelengthCount(InjectorID.Left,1);   // No multiple wavelength on fluorimeter
					readingsPanel.Visible = true;
					readFluorBody.Update(protocol);
					break;

				case OperationType.Shaking:
					shakingPanel.BringToFront();
					readingsPanel.Visible = false;
					shakingPanel.Update(protocol);
					break;
				
				case OperationType.Incubation:
					incubationPanel.BringToFront();
					readingsPanel.Visible = false;
					incubationPanel.Update(protocol);
					break;

				case OperationType.Dispense:
					dispensePanel.BringToFront();
					readingsPanel.Visible = false;
					dispensePanel.Update(protocol);
					break;

				case OperationType.UserPrompt:
					userPromptPanel.Visible = true;
					userPromptPanel.BringToFront();
					readingsPanel.Visible = false;
					userPromptPanel.Update(protocol);
					break;
			}

			readingsPanel.Update(protocol);

			UpdateStartButton();  // this calls are included because the ReadingsPanel always makes the start button visible
		}

		/// <summary>
		/// Rebuilds the list from Script, so the scroll position returns to the top with the first
		/// entry at y=0. Each entry's handler is its own scriptButton_Action, so the type passed to
		/// ProtocolChanged is the entry's protocol type.
		/// </summary>
		public void UpdateScriptingList()
		{
			ScriptingPanel.Controls.Clear(); // remove all items from the list 
			UIManager uiManager = UIManager.Instance();

			for (int i = 0; i < uiManager.ProtocolFiles.Script.Count; i++)
			{
				Protocol protocol = (Protocol)uiManager.ProtocolFiles.Script[i];

				TouchButtonArt opTypeBtnArt = GetTouchBtnArt(protocol);

				ScriptButton scriptButton = new ScriptButton(protocol.Type, opTypeBtnArt);  

				scriptButton.Art = opTypeBtnArt;
				// Called before the entry is added, so each entry lands 40 pixels below the
				// previous one.
				scriptButton.SettingLocation = GetNextLocation();
				scriptButton.IsInList = true;
				scriptButton.ButtonIndex = i;
				scriptButton.PreLabel = Convert.ToString(scriptButton.ButtonIndex+1);

				scriptButton.SetLabelFont( new System.Drawing.Font("Tahoma", 10.0f, FontStyle.Regular) );
				
				scriptButton.UseBackColor = true;

				this.ScriptingPanel.Controls.Add(scriptButton);

				// add the even handler
				scriptButton.Action += new EventHandler(scriptButton.scriptButton_Action);
			}

			UpdatePrevNextButton();
		}

		/// <summary>
		/// Uses the same image names as the palette buttons, so rebuilt entries look like dragged
		/// ones; an unknown type throws.
		/// </summary>
		private TouchButtonArt GetTouchBtnArt(Protocol protocol)
		{
			switch(protocol.Type)
			{
				case OperationType.Fluorescence:
					return new TouchButtonArt("FluoBtnNormal.png", "FluoBtnDown.png");

				case OperationType.Luminescence:
					return new TouchButtonArt("LumiBtnNormal.png", "LumiBtnDown.png");

				case OperationType.Absorbance:
					return new TouchButtonArt("AbsBtnNormal.png", "AbsBtnDown.png");

				case OperationType.Shaking:
					return new TouchButtonArt("ShakerBtnNormal.png", "ShakerBtnDown.png");

				case OperationType.Incubation:
					return new TouchButtonArt("IncubateBtnNormal.png", "IncubateBtnDown.png");

				case OperationType.Dispense:
					return new TouchButtonArt("DispenseBtnNormal.png", "DispenseBtnDown.png");

				case OperationType.UserPrompt:
					return new TouchButtonArt("UserPromptBtnNormal.png", "UserPromptBtnDown.png");

				default:
					throw new InvalidOperationException("Not a valid operation");
			} 
		}

		/// <summary>
		/// Same placement rule as ScriptButton.GetNextLocation, with x=20 matching
		/// scriptButtonLeft.
		/// </summary>
		private Point GetNextLocation()
		{
			int y;

			int count = this.ScriptingPanel.Controls.Count;
			if(count >= 1)
			{
				y = this.ScriptingPanel.Controls[count-1].Location.Y + 40;
			}
			else
			{
				y = 0;
			}

			Point retPoint = new Point(20, y); // list button  

			return retPoint;
		}

		/// <summary>
		/// Clearing AddProtocol makes StartRun show the prefix dialog rather than calling
		/// cmdResultName_Action directly.
		/// </summary>
		private void cmdStart_Action(object sender, EventArgs e)
		{
			Instrument.CurrentStatus.AddProtocol = false;
			StartRun();
		}

		private void cmdPMTActivate_Action(object sender, EventArgs e)
		{
			ShowStartPMTDialog();
		}

		/// <summary>
		/// Uses the shared UIManager dialog, whose result is read in cmdStartPMT_Action.
		/// </summary>
		private void ShowStartPMTDialog()
		{
			UIManager uiManager = UIManager.Instance();
			Dialog dlg = uiManager.Dialog;
			dlg.MessageIcon = MessageBoxIcon.Asterisk;
			dlg.OKLabel = "Activate";
			dlg.MessageFont = new System.Drawing.Font("Tahoma", 16.0f, FontStyle.Regular);
			dlg.MessageLabel.BackColor = System.Drawing.Color.FromArgb(224,228,226);
			dlg.MessageLabel.ForeColor = System.Drawing.Color.Black;

			 dlg.Show("Activate PMT", "The PMT requires 5 minutes of activation before reading.\n\rActivate PMT?", 
					  (int)Help.Keys.PMTact, DialogButtons.OKCancel, new EventHandler(cmdStartPMT_Action));	
		}

		/// <summary>
		/// Only OK continues. If ActivatePMT reports success, Start replaces Activate PMT;
		/// otherwise the buttons stay as they are.
		/// </summary>
		private void cmdStartPMT_Action(object sender, EventArgs e)
		{
			UIManager uiManager = UIManager.Instance();
			Dialog dlg = uiManager.Dialog;

			switch(dlg.DialogResult)
			{
				case DialogResult.OK:
					break;
				case DialogResult.Cancel:
					return;
				default:
					return;
			}
			
			if(Instrument.ActivatePMT(true))
			{				
				cmdStart.Visible = true;  
				cmdPMTActivate.Visible = false;
			}
		}

		/// <summary>
		/// Does nothing unless CheckConnected succeeds. The free-space threshold is 10 * 1048576
		/// bytes, or 10 MiB; the user is asked to delete one archive file at a time until there is
		/// enough room or they answer No, which cancels the start.
		/// </summary>
		private void StartRun()
		{
			UIManager uiManager = UIManager.Instance();
			
			// Returns true if successfully able to connect to instrument
			if(uiManager.CheckConnected())
			{
				try	
				{	
					// Start Run for PC104 systems
					if(Instrument.GetFreeSpaceAvailable("Hard Disk") < 10 * 1048576)
					{
						do
						{							
							// Prompt for delete archive results
							DialogFrm dlg = new DialogFrm();

							dlg.Show("Save Result", "There is not enough space to save results. Do you want to delete oldest file?", 
									 -1, DialogButtons.YesNo, null); 

							DialogResult dr = dlg.DialogResult;
							if (dr == DialogResult.No) return;
							DeleteArchiveFile();
							
						}
						while(Instrument.GetFreeSpaceAvailable("Hard Disk") < 10 * 1048576);
					} 
						
					// If this protocol was added to a currently executing protocol,
					// don't prompt user for results file name, but do show
					// PrefixDlg to capture PlateIDNumber									
					if(Instrument.CurrentStatus.AddProtocol) 
					{
						// Here no prefix is asked for, so cmdResultName_Action uses whatever text
						// resultsDlg already holds.
						cmdResultName_Action(this, null);
					}
					else
					{
						resultsDlg.ShowDialog();
					}
				}
				catch(System.InvalidOperationException)
				{
					// An InvalidOperationException from the space check or the dialogs is reported
					// to the user as the instrument being busy.
					uiManager.MessageDialog("Start Problem", "Instrument Busy",  MessageBoxIcon.Error);					
				}
			}
		}

		/// <summary>
		/// Reads the shared dialog's result but takes no action for either OK or Cancel.
		/// </summary>
		private void cmdTempWarning_Action(object sender, EventArgs e)
		{
			UIManager uiManager = UIManager.Instance();
			Dialog dlg = uiManager.Dialog;
			switch(dlg.DialogResult)
			{
				case DialogResult.OK:
					break;
				case DialogResult.Cancel:
					break;
			}
		}

		/// <summary>
		/// Deletes the final entry of the array as ordered by ResultsFilePad.GetDateSortedFiles,
		/// which the message reports as the oldest file. With no archive files nothing is deleted,
		/// and StartRun's loop prompts again.
		/// </summary>
		private void DeleteArchiveFile()
		{
			UIManager uiManager = UIManager.Instance();

			// Sort archived protocol files
			FileInfo[] archiveFiles = uiManager.ProtocolFiles.GetArchiveFiles();			
			archiveFiles = uiManager.ResultsFilePad.GetDateSortedFiles(archiveFiles);
			int count = archiveFiles.Length;
			if(count != 0)
			{
				archiveFiles[(count-1)].Delete();
				uiManager.MessageDialog("Delete Archive Result", "Deleted oldest archive file", MessageBoxIcon.Asterisk);				
			}				
		}		

		// for communication with PC104 systems
		private void cmdResultName_Action(object sender, EventArgs e)
		{
			// Copies the current protocol into the results, along with the prefix, then runs the
			// script only if both the instrument configuration and the plate check pass; otherwise
			// it returns quietly.
			UIManager uiManager = UIManager.Instance();
			Results uiResults  = uiManager.Results;
			
			try
			{
				uiResults.CopyDataSet(uiManager.CurrentProtocol);
				uiResults.Prefix = resultsDlg.EditText;
				Instrument.CurrentStatus.Prefix = uiResults.Prefix; 
			}
			catch(System.InvalidOperationException)
			{
				uiManager.MessageDialog("Start Problem", "Instrument Busy", MessageBoxIcon.Error);
				return;
			}
			
			if( Instrument.CheckConfiguration() && uiManager.TestCorrectPlate() )
			{
				Instrument.ExecuteScript();
				
				// It was necessary to create a new protocol for a new timestamp.
				Protocol newProtocol = uiManager.ProtocolFiles.GetProtocol(uiManager.CurrentInfo);
				// Shows the freshly loaded protocol and tells the main form the script list
				// changed.
				DisplayProtocol(newProtocol);
				uiManager.mainForm.ScriptListChanged();
			}
		}

		/// <summary>
		/// While starting or running, hides both start buttons and locks editing. Otherwise it
		/// recomputes the start buttons and enables the luminescence setup only when either
		/// injector is available. Both branches refresh the setup button and the heater controls.
		/// </summary>
		public void InstrumentRunStateChanged(InstrumentStatus newStatus )
		{
			if(newStatus.RunState==RunState.StartingRun || newStatus.RunState==RunState.Running)
			{
				cmdStart.Visible = false;
				cmdPMTActivate.Visible = false;
				readLumBody.setupEnabled = false;
				ProtocolInActive(true);
			}
			else
			{
				UpdateStartButton(); 
			
				if(Instrument.Status.Injector1Available || Instrument.Status.Injector2Available)
                    readLumBody.setupEnabled = true;
				else readLumBody.setupEnabled = false;

				ProtocolInActive(false);
			}
			readLumBody.UpdateSetupButton();
            UIManager uiManager = UIManager.Instance();
            uiManager.mainForm.UpdateHeaterRelatedControls();
		}

		/// <summary>
		/// With an empty script, shows the empty panel instead. Otherwise Activate PMT replaces
		/// Start when the instrument has a state, the luminometer is available, the current step is
		/// luminescence and the PMT is not activated. Both are hidden while running, or while
		/// starting with the PMT activating.
		/// </summary>
		public void UpdateStartButton()
		{
			UIManager uiManager = UIManager.Instance();
			if(uiManager.ProtocolFiles.Script.Count == 0)
			{
				cmdStart.Visible = false;
				cmdPMTActivate.Visible = false;
				emptyPanel.Visible = true;
				emptyPanel.BringToFront();
				readingsPanel.Visible = false;
			}
			else
			{
				bool startVisible = true;

				InstrumentStatus status = Instrument.Status;
				Protocol protocol = uiManager.CurrentProtocol;			

				// Activate PMT button for luminometer	
				if( status.RunState != RunState.NoState && 
					status.LumoAvailable && 
					protocol.Type == OperationType.Luminescence &&
					status.PMTState == PMTState.NotActivated)
				{
					startVisible = false;
				}

				// if instrument is running or starting run don't show either button
				if( status.RunState.Equals(RunState.Running) ||
					(status.RunState.Equals(RunState.StartingRun) && status.PMTState.Equals(PMTState.Activating))	)
				{
					cmdStart.Visible = false;
					cmdPMTActivate.Visible = false;
					return;
				}

				cmdStart.Visible = startVisible;
				cmdPMTActivate.Visible = !startVisible;
			}
		}

		/// <summary>
		/// Among the palette buttons, only incubation and shaking are locked here; the others
		/// refuse drops through the run-state checks in OnMouseUp.
		/// </summary>
		private void ProtocolInActive(bool state) 
		{
			readLumBody.ProtocolInActive(state);	
			cmdIncubate.InActive = state;
			cmdShake.InActive = state;
			readHeader.InActive = state;
			readFluorBody.InActive = state;
			readLumBody.InActive = state;
			readAbsBody.InActive = state;
			shakingPanel.InActive = state;
			incubationPanel.InActive = state;
			dispensePanel.InActive = state;
			userPromptPanel.InActive = state;
			UIManager uiManager = UIManager.Instance();
			uiManager.PlatePad.Inactive = state;
			readingsPanel.InActive = state;
		}

		/// <summary>
		/// Any touch on the panel calls EndSleepMode, and the miss sound plays when it returns
		/// false.
		/// </summary>
		private void ReadTabPanel_MouseDown(object sender, MouseEventArgs e)
		{
			if(UIControls.Sleep.EndSleepMode() == false) 
			{
				UIControls.Sounds sound = new UIControls.Sounds();
				sound.Miss();
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// ScriptButton reaches the list container through this property.
		/// </summary>
		public Panel ScriptingPanel
		{
			get 
			{
				return scriptingPanel;
			}
			set 
			{
				scriptingPanel = value;
			}
		}
		#endregion

		#region Variables
		private ReadHeader    readHeader;
		private ReadAbsBody   readAbsBody;
		private ReadLumBody   readLumBody;
		private ReadFluorBody readFluorBody;
		private EmptyPanel    emptyPanel;
		private ReadingsPanel readingsPanel;

		private ShakingPanel    shakingPanel;
		public  IncubationPanel incubationPanel;
		public  DispensePanel   dispensePanel;
		public  UserPromptPanel userPromptPanel;

		private ScriptButton cmdIncubate;
		private ScriptButton cmdShake;
		private ScriptButton cmdFluo;
		private ScriptButton cmdLumi;
		private ScriptButton cmdAbs;
		private ScriptButton cmdDispense;
		private ScriptButton cmdUserPrompt;

		private PlainButton cmdPrevButton;
		private PlainButton cmdNextButton;

		private PlainButton cmdStart;
		private PlainButton cmdPMTActivate;

        /// <summary>
        /// All coordinates are in ReadTabPanel pixels; the scripting panel values drive drop
        /// detection, scrolling and the Prev/Next limits, and the palette values must match
        /// GetOperationTypeBtnLocation.
        /// </summary>
        private const int startBtnLeft = 500;
        private const int scriptingPanelLeft = 75;
        private const int scriptingPanelTop = 68;
		private const int tabBodyLeftX = 160, tabBodyTopY = 0;
		private const int readingsTop = 218;
        private const int scriptingPanelWidth = 74;
        private const int scriptingPanelHeight = 240;
        private const int startBtnTop = 305;
		private const int readHeaderLeft = tabBodyLeftX;
		private const int readHeaderTop = 305;
		private const int fluoBtnLeft = 11, fluoBtnTop = 65;
		private const int lumiBtnLeft = 11, lumiBtnTop = 107;
		private const int absBtnLeft = 11, absBtnTop = 23;
		private const int incubateBtnLeft = 11, incubateBtnTop = 149;
		private const int shakeBtnLeft = 11, shakeBtnTop = 191;
        private const int dispenseBtnLeft = 11, dispenseBtnTop = 233;
        private const int userPromptBtnLeft = 11, userPromptBtnTop = 275;
		private Panel scriptingPanel;		
		/// <summary>
		/// Created once in CreateControls and shown again for each start that is not an added
		/// protocol.
		/// </summary>
		private PrefixDlg resultsDlg;		
		#endregion
	} 
}
