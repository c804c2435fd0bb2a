/*
 * Hosts a list of WizardPage panels, shows only the selected one and draws Help, Back, Next and
 * Cancel buttons along the bottom. Every move between pages goes through SwitchPages:
 * BeforeSwitchPages handlers may change the target index or cancel, ShowPage then updates page
 * visibility and the default button states, and AfterSwitchPages reports the final index. The
 * public backfeed flag is true only while a backward move is in progress. On a Finish-style page
 * the cancel button reads OK and raises Finish instead of Cancel, and both paths end by closing
 * the parent form unless a Cancel handler vetoes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace InstallWizard.Controls
{
	//Мастер: показывает выбранную страницу из Pages, под ней - кнопки "Справка", "Назад", "Далее", "Отмена".
	//На странице завершения кнопка "Отмена" называется "OK" и завершает мастер
	public class Wizard : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonCancel;

		private List<WizardPage> pages = new List<WizardPage>();
		private WizardPage selectedPage;
		private Image welcomeImage;
		/// <summary>
		/// Mirrors buttonHelp.Visible, which starts hidden in InitializeComponent.
		/// </summary>
		private bool helpVisible = false;

		//true, пока выполняется переход назад
		public bool backfeed = false;

		public delegate void BeforeSwitchPagesEventHandler(object sender, BeforeSwitchPagesEventArgs e);
		public delegate void AfterSwitchPagesEventHandler(object sender, AfterSwitchPagesEventArgs e);

		public event BeforeSwitchPagesEventHandler BeforeSwitchPages;
		public event AfterSwitchPagesEventHandler AfterSwitchPages;
		public event CancelEventHandler Cancel;
		public event EventHandler Finish;
		public event EventHandler Help;

		public class BeforeSwitchPagesEventArgs : CancelEventArgs
		{
			public BeforeSwitchPagesEventArgs(int oldIndex, int newIndex)
			{
				OldIndex = oldIndex;
				NewIndex = newIndex;
			}

			public int OldIndex { get; private set; }
			/// <summary>
			/// Settable so a BeforeSwitchPages handler can redirect the move, for example to skip a
			/// page; the value must be a valid index into Pages, because ShowPage indexes the list
			/// directly.
			/// </summary>
			public int NewIndex { get; set; }
		}

		public class AfterSwitchPagesEventArgs : EventArgs
		{
			public AfterSwitchPagesEventArgs(int oldIndex, int newIndex)
			{
				OldIndex = oldIndex;
				NewIndex = newIndex;
			}

			public int OldIndex { get; private set; }
			public int NewIndex { get; private set; }
		}

		public Wizard()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// buttonHelp
			// 
			this.buttonHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonHelp.Location = new System.Drawing.Point(8, 309);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(75, 23);
			this.buttonHelp.TabIndex = 3;
			this.buttonHelp.Text = "Справка";
			this.buttonHelp.Visible = false;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonBack
			// 
			this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBack.Location = new System.Drawing.Point(217, 309);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(75, 23);
			this.buttonBack.TabIndex = 0;
			this.buttonBack.Text = "< Назад";
			this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// buttonNext
			// 
			this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNext.Location = new System.Drawing.Point(292, 309);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(75, 23);
			this.buttonNext.TabIndex = 1;
			this.buttonNext.Text = "Далее >";
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.Location = new System.Drawing.Point(379, 309);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Отмена";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// Wizard
			// 
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.buttonBack);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonCancel);
			this.Name = "Wizard";
			this.Size = new System.Drawing.Size(466, 344);
			this.ResumeLayout(false);
		}

		public List<WizardPage> Pages
		{
			get { return pages; }
		}

		public WizardPage SelectedPage
		{
			get { return selectedPage; }
		}

		public Image WelcomeImage
		{
			get { return welcomeImage; }
			// Invalidate(true) also repaints child controls, because Welcome and Finish pages draw
			// this image themselves.
			set { welcomeImage = value; this.Invalidate(true); }
		}

		public bool HelpVisible
		{
			get { return helpVisible; }
			set { helpVisible = value; buttonHelp.Visible = value; }
		}

		public bool NextEnabled
		{
			get { return buttonNext.Enabled; }
			set { buttonNext.Enabled = value; }
		}

		public bool BackEnabled
		{
			get { return buttonBack.Enabled; }
			set { buttonBack.Enabled = value; }
		}

		/// <summary>
		/// Advances one page; on the last page it does nothing, e.g. with 3 pages and index 2 the
		/// check 2 &lt; 2 fails. Public so page logic can advance without a button click.
		/// </summary>
		public void Next()
		{
			int index = pages.IndexOf(selectedPage);
			if (index < pages.Count - 1)
			{
				SwitchPages(index, index + 1, false);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Shows the first page only if nothing is selected yet; with an empty Pages list
			// nothing is shown.
			if (selectedPage == null && pages.Count > 0)
			{
				ShowPage(0);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ControlPaint.DrawBorder3D(e.Graphics, 0, this.Height - 48, this.Width, 2, Border3DStyle.Etched, Border3DSide.Top);
		}

		//Переход: BeforeSwitchPages может сменить NewIndex или отменить переход, затем AfterSwitchPages
		private void SwitchPages(int oldIndex, int newIndex, bool back)
		{
			// Set before BeforeSwitchPages runs so every handler can tell the direction; the
			// finally block clears it even if a handler throws.
			backfeed = back;
			try
			{
				BeforeSwitchPagesEventArgs before = new BeforeSwitchPagesEventArgs(oldIndex, newIndex);
				if (BeforeSwitchPages != null)
				{
					BeforeSwitchPages(this, before);
				}
				if (before.Cancel)
				{
					return;
				}
				// Uses the index as a handler may have changed it, and AfterSwitchPages receives
				// the original old index with that final index.
				ShowPage(before.NewIndex);
				if (AfterSwitchPages != null)
				{
					AfterSwitchPages(this, new AfterSwitchPagesEventArgs(oldIndex, before.NewIndex));
				}
			}
			finally
			{
				backfeed = false;
			}
		}

		private void ShowPage(int index)
		{
			selectedPage = pages[index];
			foreach (WizardPage page in pages)
			{
				page.Visible = (page == selectedPage);
			}
			// These defaults are applied before AfterSwitchPages, so its handlers can still
			// override them through BackEnabled and NextEnabled.
			buttonBack.Enabled = (index > 0);
			buttonNext.Enabled = (index < pages.Count - 1);
			// The button caption marks the mode, and buttonCancel_Click checks the same Style to
			// decide between Finish and Cancel.
			buttonCancel.Text = (selectedPage.Style == WizardPageStyle.Finish) ? "OK" : "Отмена";
		}

		private void buttonBack_Click(object sender, EventArgs e)
		{
			int index = pages.IndexOf(selectedPage);
			// Goes one page back with the back flag set; there is no lower bound check, since
			// ShowPage disables Back on the first page.
			SwitchPages(index, index - 1, true);
		}

		private void buttonNext_Click(object sender, EventArgs e)
		{
			Next();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			if (selectedPage.Style == WizardPageStyle.Finish)
			{
				if (Finish != null)
				{
					Finish(this, EventArgs.Empty);
				}
			}
			else
			{
				// A Cancel handler sets args.Cancel to keep the wizard open, for example after the
				// user declines to quit.
				CancelEventArgs args = new CancelEventArgs();
				if (Cancel != null)
				{
					Cancel(this, args);
				}
				if (args.Cancel)
				{
					return;
				}
			}
			//Обработчик Finish мог уже закрыть форму
			if (this.ParentForm != null)
			{
				this.ParentForm.Close();
			}
		}

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			// Does nothing when no Help handler is attached.
			if (Help != null)
			{
				Help(this, EventArgs.Empty);
			}
		}
	}
}
