/*
 * Run navigator for the results screen. Previous and next buttons step ResultPanel through its
 * runs, and two labels show the current run and the run total, with "of" painted between them.
 * After each step, UpdatePanel refreshes the buttons and labels and makes the parent
 * ResultsTabPanel update its controls and redraw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using UIControls;

namespace Modulus
{
	/// <summary>
	/// Summary description for RunPanel.
	/// </summary>
	class RunPanel : Control
	{
		private ResultPanel resultPanel;
		private PlainButton cmdPrevRun;
		private PlainButton cmdNextRun;
		private Label runLabel;
		private Label countLabel;
		private int ofLeft = 32;

		Font numFont = new Font("Tahoma", 16, FontStyle.Regular);
		Font labelFont = new Font("Tahoma", 12, FontStyle.Regular);

		const int btnSize = 43;
		const int btnGap = 10;
		const int numTop = 10;
		const int numWidth = 32;
		const int numHeight = 30;
		const int countLeft = 54;

		public RunPanel(Control parent, ResultPanel resultPanel)
		{
			// ofLeft becomes 36, placing "of" between the run label at x 0–32 and the count label
			// at x 54.
			ofLeft += 4;
			this.resultPanel = resultPanel;
			Size = new Size(188, btnSize);
			CreateRunButtons();
			runLabel = CreateNumLabel(0, ContentAlignment.TopRight);
			countLabel = CreateNumLabel(countLeft, ContentAlignment.TopLeft);
			parent.Controls.Add(this);

			Paint += new PaintEventHandler(RunPanel_Paint);
		}

		private void RunPanel_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawString("of", labelFont, Brushes.Black, ofLeft, 14);
		}

		private Label CreateNumLabel(int left, ContentAlignment align)
		{
			Label label = new Label();
			label.Location = new Point(left, numTop);
			label.Size = new Size(numWidth, numHeight);
			label.Font = numFont;
			label.TextAlign = align;
			label.ForeColor = Color.Black;
            label.BackColor = Color.FromArgb(192, 192, 192);
			Controls.Add(label);
			return label;
		}

		private void CreateRunButtons()
		{
			// With a width of 188, next sits at x 145 (188 − 43) and previous 53 pixels further
			// left, at x 92.
			Point location = new Point(Width - btnSize, 0);
			cmdNextRun = CreateButton(
				"NextRunNormal.png", "NextRunDown.png", "NextRunInactive.png", location, new EventHandler(cmdNextRun_Action));
			location.X -= 53;
			cmdPrevRun = CreateButton(
				"PrevRunNormal.png", "PrevRunDown.png", "PrevRunInactive.png", location, new EventHandler(cmdPrevRun_Action));
		}

		private PlainButton CreateButton(string normalArt, string downArt, string inactiveArt,
			Point location, EventHandler action)
		{
			PlainButton button = new PlainButton(location, normalArt, downArt, inactiveArt, "", action);
			Controls.Add(button);
			button.BringToFront();
			return button;
		}

		private void cmdPrevRun_Action(object sender, EventArgs e)
		{
			resultPanel.PrevRun();
			UpdatePanel();
		}

		private void cmdNextRun_Action(object sender, EventArgs e)
		{
			resultPanel.NextRun();
			UpdatePanel();
		}

        public void UpdatePanel()
        {
            // Each button goes inactive when ResultPanel reports that its end of the run range has
            // been reached.
            cmdPrevRun.InActive = resultPanel.PrevRunLimit();
            cmdNextRun.InActive = resultPanel.NextRunLimit();
            // RunIndex is zero-based, so index 0 shows "1".
            runLabel.Text = (resultPanel.RunIndex + 1).ToString();
            // With more than one protocol, the count is the total across all of them; otherwise it
            // is this protocol's RunCount.
            if (resultPanel.NumberOfProtocols > 1)
            {
                countLabel.Text = resultPanel.TotalRunCount().ToString();
            }
            else
            {
                countLabel.Text = resultPanel.RunCount.ToString();
            }
            // Multiplex kinetics forces full-plate view; FullPlate is set before UpdateFullBtn and
            // CalcGrid so both see it.
            if (resultPanel.getMultiplexKinetics())
            {
                resultPanel.FullPlate = true;
            }
            ((ResultsTabPanel)Parent).UpdateFullBtn();
            resultPanel.CalcGrid();
            ((ResultsTabPanel)Parent).UpdateAbsMethod();
            ((ResultsTabPanel)Parent).UpdateRatioBtn();
            ((ResultsTabPanel)Parent).Refresh();
        }

	}
}
