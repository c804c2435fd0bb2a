/*
 * Defines the three page styles and a panel that paints its own title and description. A Standard
 * page gets a 64-pixel white header with a bold title, the description below it and an etched
 * line. Welcome and Finish pages are filled white entirely, with the parent wizard's WelcomeImage
 * on the left at its own width and the page's height, and larger text to its right. Each property
 * setter invalidates, so any change repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace InstallWizard.Controls
{
	public enum WizardPageStyle
	{
		Standard,
		Welcome,
		Finish
	}

	//Страница мастера. Заголовок и описание страница рисует сама:
	//обычная - в шапке, приветствия и завершения - рядом с картинкой мастера
	public class WizardPage : System.Windows.Forms.Panel
	{
		private string title = "";
		private string description = "";
		private WizardPageStyle style = WizardPageStyle.Standard;

		public WizardPage()
		{
			// ResizeRedraw is needed because every text rectangle depends on Width and Height;
			// double buffering avoids flicker.
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public string Title
		{
			get { return title; }
			set { title = value; this.Invalidate(); }
		}

		public string Description
		{
			get { return description; }
			set { description = value; this.Invalidate(); }
		}

		public WizardPageStyle Style
		{
			get { return style; }
			set { style = value; this.Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			if (style == WizardPageStyle.Standard)
			{
				g.FillRectangle(SystemBrushes.Window, 0, 0, this.Width, 64);
				using (Font bold = new Font(this.Font, FontStyle.Bold))
				{
					g.DrawString(title, bold, SystemBrushes.WindowText, 16, 12);
				}
				g.DrawString(description, this.Font, SystemBrushes.WindowText, new RectangleF(32, 32, this.Width - 48, 30));
				ControlPaint.DrawBorder3D(g, 0, 62, this.Width, 2, Border3DStyle.Etched, Border3DSide.Top);
				// Standard pages stop here; the code below applies only to Welcome and Finish.
				return;
			}
			g.FillRectangle(SystemBrushes.Window, this.ClientRectangle);
			Wizard wizard = this.Parent as Wizard;
			int left = 16;
			// Only a Wizard parent supplies the image; under any other parent the text starts at x
			// = 16.
			if (wizard != null && wizard.WelcomeImage != null)
			{
				g.DrawImage(wizard.WelcomeImage, 0, 0, wizard.WelcomeImage.Width, this.Height);
				// For example, an image 164 pixels wide puts the text at x = 180, with a width of
				// Width - 196.
				left += wizard.WelcomeImage.Width;
			}
			using (Font big = new Font(this.Font.FontFamily, 12F, FontStyle.Bold))
			{
				g.DrawString(title, big, SystemBrushes.WindowText, new RectangleF(left, 16, this.Width - left - 16, 48));
			}
			g.DrawString(description, this.Font, SystemBrushes.WindowText, new RectangleF(left, 72, this.Width - left - 16, this.Height - 88));
		}
	}
}
