/*
 * Draws a run's progress beside a background image. Each paint lists the wizard pages' titles,
 * sub-titles and sub-values, then draws a fading trail down the left edge that ends in a bullet.
 * During the list pass, the active page and the steps already reached are drawn in white and the
 * rest in black, and the trailEnd field records where the last highlighted line sits. DrawTrail
 * then reads trailEnd, so it must run after DrawList in the same paint.
 */
namespace Modulus
{
    using System.Drawing;
    using System.Collections;
    using System.Windows.Forms;
    using UIControls;

    /// <summary>
    /// The RunProgress control displayed the current progress of a run protocol to the
    /// user.
    /// </summary>
    public class RunProgress : Control
    {
        private const int listLeft = 25;
        private const int subListLeft = 41;
        private const int listTop = 15;
        private const int trailOffset = 4;
        private const int trailTop = 19;
        private const int trailLeft = 6;
        private const int trailWidth = 16;
        private const int trailStep = 5;
        private const int mediumGap = 22;
        private const int smallGap = 12;

        private Bitmap progressArt;
        private Bitmap trailBullet;
        private Color trailStart;
        /// <summary>
        /// This starts at 400 and is moved only by a highlighted page or value during DrawList, so
        /// a paint with no active page keeps the last value.
        /// </summary>
        private int trailEnd = 400;

        private ArrayList wizPages;

	   /// <summary>
	   /// This constructor instantiates the RunProgress control.
	   /// </summary>
	   /// <param name="wizPages">The wizard pages that the ProgressControl draws, in order.</param>
	   /// <param name="backArt">The background image of the control.</param>
	   public RunProgress(ArrayList wizPages, string backArt)
        {          
            this.wizPages = wizPages;
            
            progressArt = new Bitmap(Resource.ResourceImage(backArt));
            // The trail's starting colour is taken from the background art at x = listTop, y = 50,
            // and the trail fades from there toward white.
            trailStart = progressArt.GetPixel(listTop, 50);

            this.Location = new Point(0, 0);
            this.Size = progressArt.Size;

            trailBullet = new Bitmap(Resource.ResourceImage("WizProgressBullet.png"));
            this.MouseDown +=new MouseEventHandler(RunProgress_MouseDown);
		}

        protected override void OnPaint(PaintEventArgs e)
        {
           e.Graphics.DrawImage(progressArt, 0, 0);
            DrawList(e.Graphics);
            DrawTrail(e.Graphics);
        }

        private void DrawList(Graphics g)
        {
            int currentTop = listTop;

            Brush brush;
            // This stays true until the active page is reached. From that page on, GetSubTitles is
            // called with false.
            bool displayFuture = true;

            foreach(WizardPage page in wizPages)
            {
                if (page.Active)
                {
                    brush = Guide.White;
                    displayFuture = false;      // blank anything deeper in the tree
                    // The trail ends 4 pixels below the active page's title. A highlighted
                    // sub-value further down moves it again.
                    trailEnd = currentTop + trailOffset;
                }
                else
                {
                    brush = Guide.Black;
                }

                g.DrawString(page.Title, Guide.MediumFont, brush, listLeft, currentTop);
                // Each page uses 22 pixels for its title, 12 per sub-title or value line, and a
                // trailing 12-pixel gap. A page with no sub-titles at y = 15 puts the next title
                // at 15 + 22 + 12 = 49.
                currentTop += mediumGap;

                string[] subTitles = page.GetSubTitles(displayFuture);
                if (subTitles != null) DrawSubTitles(g, page, subTitles, ref currentTop);

                currentTop += smallGap;               
            }
        }

        private void DrawSubTitles(Graphics g, WizardPage page, string[] subTitles, ref int currentTop)
        {
            Brush brush;
            for (int index = 0; index < subTitles.Length; index++)
            {
                string[] values = page.GetSubValues(index); // may be null

                // Without values, the first SubPageIndex + 1 sub-titles are lit. With values, each
                // sub-title counts as values.Length sub-pages. For example, with 3 values and
                // SubPageIndex 4, the limit is 4 / 3 = 1, so sub-titles 0 and 1 are white.
                if (page.Active && (index <= (values == null ? page.SubPageIndex : page.SubPageIndex/values.Length)))
                {
                    brush = Guide.White;
                }
                else
                {
                    brush = Guide.Black;
                }

                g.DrawString(subTitles[index], Guide.SmallFont, brush, listLeft, currentTop);
                currentTop += smallGap;

                if (values != null)
                {
                    // With 3 values and SubPageIndex 4, this gives 4 for sub-title 0 (all three
                    // values lit), 1 for sub-title 1 (values 0 and 1 lit), and -2 for sub-title 2
                    // (none lit).
                    int activeValueIndex = page.SubPageIndex - (index * values.Length); // which place in the value array, if at all
                    DrawSubValues(g, page, values, ref currentTop, activeValueIndex); 
                }

            }
        }

        private void DrawSubValues(Graphics g, WizardPage page, string[] subValues, ref int currentTop, int activeValueIndex)
        {
            Brush brush;

            for (int index = 0; index < subValues.Length; index++) 
            {
                if (page.Active && (index <= activeValueIndex))
                {
                    brush = Guide.White;
                    // Each lit value moves the trail end to 2 pixels below its line's top, so the
                    // trail stops at the last lit value.
                    trailEnd = currentTop + trailOffset - 2;
                }
                else
                {
                    brush = Guide.Black;
                }

                g.DrawString(subValues[index], Guide.SmallFont, brush, subListLeft, currentTop);
                currentTop += smallGap;
            }
        }

        private void DrawTrail(Graphics g)
        {
            Rectangle trail = new Rectangle(trailLeft, trailTop, trailWidth, 2);

            // Integer division gives one 2-pixel segment every 5 pixels from the top at 19. A
            // trailEnd of 99 gives (99 - 19) / 5 = 16 segments, and a trailEnd under 24 gives
            // none, though the bullet is still drawn.
            int steps = (trailEnd - trailTop)/trailStep;

            for (int index = 0; index < steps; index ++)
            {
                // Each segment moves from the sampled start colour toward white as index / steps
                // rises. At the halfway segment, R = start.R + (255 - start.R) * 0.5, and the last
                // segment falls just short of white.
                float colorStrength = (float)index/(float)steps;

                int R = (int)(trailStart.R + ((255 - trailStart.R) * colorStrength));
                int G = (int)(trailStart.G + ((255 - trailStart.G) * colorStrength));
                int B = (int)(trailStart.B + ((255 - trailStart.B) * colorStrength));

                using (Brush brush = new SolidBrush(Color.FromArgb(R, G, B)))
                    g.FillRectangle(brush, trail);
                trail.Offset(0, trailStep);
            }

            g.DrawImage(trailBullet, trailLeft, trailEnd);
        }

        protected void RunProgress_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A press on the control plays the miss sound when Sleep.EndSleepMode() returns false.
            if (!Sleep.EndSleepMode())
            {
                Sounds miss = new Sounds();
                miss.Miss();
            }
        }

    }
}
