/*
 * Skinned controls that paint from two bitmaps, a normal and a pressed version of the same art.
 * They copy matching rectangles, so a button looks pressed by showing its part of the down image.
 * SkinPanel loads the art and paints the background, and SkinButtonPanel adds SkinButtons, sending
 * mouse events to the button hit on press until release. A touch first asks Sleep to end sleep
 * mode and is passed on only when that call returns false.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Beltetro.DirectIO;

namespace UIControls
{
	public class SkinPanel : Control
	{
		private Bitmap normalArtBmp;
		private Bitmap downArtBmp;

		public SkinPanel(Control parent, string normalArt, string downArt)
		{
			LoadArtResources(normalArt, downArt);

			Size = normalArtBmp.Size;
			parent.Controls.Add(this);

			this.MouseDown +=new MouseEventHandler(SkinPanel_MouseDown);
		}

		public void ChangePanel(string normalArt, string downArt)
		{
			if(normalArtBmp != null)
				normalArtBmp.Dispose();
			if(downArtBmp != null)
				downArtBmp.Dispose();

			LoadArtResources(normalArt, downArt);

			Size = normalArtBmp.Size;
		}

		private void LoadArtResources(string normalArt, string downArt)
		{
			try
			{
				if(normalArt != "")
					normalArtBmp = new Bitmap(Resource.ResourceImage(normalArt));

				// With no down art the pressed image is the normal one, so presses show no visual
				// change.
				if(downArt != "")
					downArtBmp = new Bitmap(Resource.ResourceImage(downArt));
				else
					downArtBmp = normalArtBmp;
			}
			catch(Exception error)
			{
				MessageBox.Show(error.Message, 
					"SkinPanel", 
					MessageBoxButtons.OK,
					MessageBoxIcon.Hand, 
					MessageBoxDefaultButton.Button1);
			}
		}

		public void TouchButton_Draw(object sender, EventArgs e)
		{
			TouchButton btn = (TouchButton)sender;
			Graphics g = ((PaintEventArgs)e).Graphics;
			// The source rectangle is the button's own bounds, so the button shows the slice of
			// art lying under it.
			Rectangle srcRect = new Rectangle(btn.Location.X,
				btn.Location.Y, btn.Width, btn.Height);

			if(btn.Pressed)
				g.DrawImage(downArtBmp,0,0, srcRect, GraphicsUnit.Pixel);
			else
				g.DrawImage(normalArtBmp,0,0, srcRect, GraphicsUnit.Pixel);
		}

		public void RectangleDraw(Graphics g, Rectangle srcRect, bool down)
		{
			if(down)
				g.DrawImage(downArtBmp, 
					srcRect.X,
					srcRect.Y,
					srcRect, 
					GraphicsUnit.Pixel);
			else
				g.DrawImage(normalArtBmp, 
					srcRect.X,
					srcRect.Y,
					srcRect, 
					GraphicsUnit.Pixel);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.DrawImage(normalArtBmp, 0, 0);
		}

		protected void SkinPanel_MouseDown(object sender, MouseEventArgs e)
		{
			// A touch that wakes the device is used up by waking. Otherwise a touch on an empty
			// area plays the miss sound.
			if(!Sleep.EndSleepMode())
			{
				Sounds miss = new Sounds();
					miss.Miss();
			}
		}
	}

	class SkinButtonPanel : SkinPanel
	{
		private SkinButton hitButton = null;
		public ArrayList SkinButtons = new ArrayList();

		private Font textFont = new Font("Tahoma",16,FontStyle.Regular);
		private SolidBrush normalBrush = new SolidBrush(Color.Black);
		private SolidBrush downBrush = new SolidBrush(Color.White);

		public SkinButtonPanel(Control parent, 
			string normalArt, string downArt) :
			base (parent, normalArt, downArt) {}

		protected override void OnMouseDown(MouseEventArgs e) 
		{
			if(!Sleep.EndSleepMode())
			{
				// Buttons are tried in list order, and the first that takes the press becomes the
				// target for move and release.
				foreach(SkinButton btn in SkinButtons)
				{
					if(btn.MouseDown(e))
					{
						hitButton = btn;
						break;
					}
				}

				// No button took the press, so the panel's miss handling runs and plays the miss
				// sound.
				if(hitButton == null)
					SkinPanel_MouseDown(null, e);
			}
		}

		protected override void OnMouseMove( MouseEventArgs e ) 
		{
			if(hitButton != null)
				hitButton.MouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) 
		{
			if(hitButton != null)
			{
				hitButton.MouseUp(e);
				hitButton = null;
			}
		}

		internal void DrawButton(SkinButton btn)
		{
			// Draws outside a paint event so that a press shows at once.
			Graphics g = this.CreateGraphics();
			RectangleDraw(g, btn.Position, btn.State);
			DrawText(g, btn);
			g.Dispose();
		}
		
		protected override void OnPaint( PaintEventArgs e ) 
		{
			foreach(SkinButton btn in SkinButtons)
			{
				// Only pressed buttons need their art redrawn, because unpressed ones already show
				// through the background.
				if(btn.State)
					RectangleDraw(e.Graphics, btn.Position, btn.State);

				DrawText(e.Graphics, btn);
			}
		}

		private void DrawText(Graphics g, SkinButton btn)
		{
			if(btn.Text == "")
				return;

			if(btn.State)
				g.DrawString(btn.Text, textFont, downBrush, 
					btn.Position.X + 15 + 1, btn.Position.Y + 10 + 1);
			else
				g.DrawString(btn.Text, textFont, normalBrush, 
					btn.Position.X + 15, btn.Position.Y + 10);
		}
	}
}
