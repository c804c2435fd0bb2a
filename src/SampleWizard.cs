/*
 * Runs a five-page Windows Forms setup wizard: it shows a license, takes an install type, makes
 * sure the platform is installed, then installs a database template. The wizard's
 * BeforeSwitchPages and AfterSwitchPages events go through virtual hooks that gate navigation.
 * Leaving the install-type page jumps to Finish when the platform is already present. Entering the
 * platform page starts a background check that either advances or starts an asynchronous download,
 * and a finished or failed download leads to running a local installer through RunProcess.
 * IsMSPlatformInstalled caches its full check in a nullable field that these paths share, and
 * endDialog decides whether closing asks for confirmation.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using InstallWizard.Controls;

namespace InstallWizard.SampleWizard
{
	/// <summary>
	/// Form that hosts the wizard control; its protected virtual hooks let a derived form replace
	/// page handling, downloading, installing and control locking.
	/// </summary>
	public class SampleWizard : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox checkIAgree;

		protected InstallWizard.Controls.WizardPage pageLicense;
		protected InstallWizard.Controls.WizardPage pageFinish;
		protected InstallWizard.Controls.WizardPage pageWelcome;
		protected InstallWizard.Controls.Wizard wizardSample;

		private System.Windows.Forms.ImageList iconAppsList;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox textLicense;
		protected InstallWizard.Controls.WizardPage pageMobileSmartsOnline;
		private System.Windows.Forms.GroupBox groupBoxMSOnline;
		private System.Windows.Forms.Label lblMSSetupOnlineStatus;
		private System.Windows.Forms.ProgressBar progressBarDownloadMS;
		private System.Windows.Forms.Button btnResetDownloadMobileSmarts;
		protected InstallWizard.Controls.WizardPage pageSelectInstallType;
		private System.Windows.Forms.GroupBox grpSelectPlatformInstallType;
		private System.Windows.Forms.RadioButton radioInstallTypeServer;
		private System.Windows.Forms.RadioButton radioInstallTypeClient;
		private System.Windows.Forms.RadioButton radioInstallTypeFull;

        //Ветка, выполняющая проверку "установленности" MS platform после завершения процесса установки
        private System.Threading.Thread _checkMSInstalledThread;

		//Если true, не продолжать установку дальше стандартных действий, например в случае
		//необходимости установить дистрибутив стороннего приложения
		protected bool skipBase = false;
		/// <summary>
		/// Set back to true on every page switch by _onAfterSwitchPages, and cleared by Skip,
		/// installMobileSMARTS and _installMSKonfa.
		/// </summary>
		protected bool skipApp = true;
	    //Если true, закрывать диалог без подтверждения
		protected bool endDialog = false;

		/// <summary>
		/// Compared with ServiceController.ServiceName in IsLocalMSServerInstalled; only an exact
		/// match counts as a local server.
		/// </summary>
		const string DEFAULT_WIN_SERVICE_NAME = "Mobile SMARTS Сервер";

        /// <summary>
        /// Cached result of the full check in IsMSPlatformInstalled. Null means not yet checked, so
        /// the update query runs at most once until a quick check (checkOnlyAvaibility true) resets
        /// it to null.
        /// </summary>
        private bool? checkMSIPlatformAndVersion;
		/// <summary>
		/// Temp path of the downloaded installer; set by StartDownloadMSPlatform and used by
		/// _onDownloadMSPlatformCompleted after a successful download.
		/// </summary>
		private string _msPlatformDestFileName;
		/// <summary>
		/// One WebClient serves every download, so btnResetDownloadMobileSmarts_Click can cancel
		/// the current one through it.
		/// </summary>
		WebClient _wc = new WebClient();

		/// <summary>
		/// Signature used to hand the background check result back to the UI thread through Invoke.
		/// </summary>
		private delegate void OnCheckInstalledEndEventHandler(bool isInstalled);

		/// <summary>
		/// Passed as the download's user state, so the progress and completion handlers can tell
		/// which download raised them.
		/// </summary>
		public enum DownloadFileType : int
		{
			MobileSmartsPlatform = 0
		}

		/// <summary>
		/// Values must match the order of pages in wizardSample.Pages, because _onBeforeSwitchPages
		/// casts page indexes to this enum and sets e.NewIndex from it.
		/// </summary>
		private enum pages : int
		{
			Welcome = 0,
			License = 1,
            SelectInstallType = 2,
			MobileSMARTS = 3,
			Finish = 4
		}

		/// <summary>
		/// Builds the controls, then loads the license RTF from an embedded resource whose full
		/// manifest name GetResourceFullName resolves from the short name.
		/// </summary>
		public SampleWizard()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			ExtractResource extractResource = new ExtractResource();
			string resName = extractResource.GetResourceFullName("EULA Retail.rtf");
			textLicense.LoadFile(this.GetType().Assembly.GetManifestResourceStream(resName), RichTextBoxStreamType.RichText);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Pages are registered as Welcome, License, SelectInstallType, platform page, Finish,
		/// which is the order the pages enum relies on; Full install is checked by default.
		/// </summary>
		protected virtual void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SampleWizard));
			this.iconAppsList = new System.Windows.Forms.ImageList(this.components);
			this.wizardSample = new InstallWizard.Controls.Wizard();
			this.pageSelectInstallType = new InstallWizard.Controls.WizardPage();
			this.grpSelectPlatformInstallType = new System.Windows.Forms.GroupBox();
			this.radioInstallTypeServer = new System.Windows.Forms.RadioButton();
			this.radioInstallTypeClient = new System.Windows.Forms.RadioButton();
			this.radioInstallTypeFull = new System.Windows.Forms.RadioButton();
			this.pageLicense = new InstallWizard.Controls.WizardPage();
			this.textLicense = new System.Windows.Forms.RichTextBox();
			this.checkIAgree = new System.Windows.Forms.CheckBox();
			this.pageWelcome = new InstallWizard.Controls.WizardPage();
			this.pageFinish = new InstallWizard.Controls.WizardPage();
			this.pageMobileSmartsOnline = new InstallWizard.Controls.WizardPage();
			this.groupBoxMSOnline = new System.Windows.Forms.GroupBox();
			this.btnResetDownloadMobileSmarts = new System.Windows.Forms.Button();
			this.progressBarDownloadMS = new System.Windows.Forms.ProgressBar();
			this.lblMSSetupOnlineStatus = new System.Windows.Forms.Label();
			this.wizardSample.SuspendLayout();
			this.pageSelectInstallType.SuspendLayout();
			this.grpSelectPlatformInstallType.SuspendLayout();
			this.pageLicense.SuspendLayout();
			this.pageMobileSmartsOnline.SuspendLayout();
			this.groupBoxMSOnline.SuspendLayout();
			this.SuspendLayout();
			// 
			// iconAppsList
			// 
			this.iconAppsList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconAppsList.ImageStream")));
			this.iconAppsList.TransparentColor = System.Drawing.Color.Transparent;
			this.iconAppsList.Images.SetKeyName(0, "pract.gif");
			this.iconAppsList.Images.SetKeyName(1, "mobilesmarts.ico");
			this.iconAppsList.Images.SetKeyName(2, "wonderfid.ico");
			// 
			// wizardSample
			// 
            this.wizardSample.Controls.Add(this.pageFinish);
            this.wizardSample.Controls.Add(this.pageMobileSmartsOnline);
            this.wizardSample.Controls.Add(this.pageSelectInstallType);
			this.wizardSample.Controls.Add(this.pageLicense);
			this.wizardSample.Controls.Add(this.pageWelcome);
			this.wizardSample.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.wizardSample.HelpVisible = true;
			this.wizardSample.Location = new System.Drawing.Point(0, 0);
			this.wizardSample.Name = "wizardSample";
			this.wizardSample.Pages.AddRange(new InstallWizard.Controls.WizardPage[] {
            this.pageWelcome,
            this.pageLicense,
            this.pageSelectInstallType,
            this.pageMobileSmartsOnline,
            this.pageFinish});
			this.wizardSample.Size = new System.Drawing.Size(466, 344);
			this.wizardSample.TabIndex = 0;
			this.wizardSample.WelcomeImage = ((System.Drawing.Image)(resources.GetObject("wizardSample.WelcomeImage")));
			this.wizardSample.BeforeSwitchPages += new InstallWizard.Controls.Wizard.BeforeSwitchPagesEventHandler(this.wizardSample_BeforeSwitchPages);
			this.wizardSample.AfterSwitchPages += new InstallWizard.Controls.Wizard.AfterSwitchPagesEventHandler(this.wizardSample_AfterSwitchPages);
			this.wizardSample.Cancel += new System.ComponentModel.CancelEventHandler(this.wizardSample_Cancel);
			this.wizardSample.Finish += new System.EventHandler(this.wizardSample_Finish);
			this.wizardSample.Help += new System.EventHandler(this.wizardSample_Help);
			// 
			// pageSelectInstallType
			// 
			this.pageSelectInstallType.Controls.Add(this.grpSelectPlatformInstallType);
			this.pageSelectInstallType.Description = "Выберите один из вариантов установки:";
			this.pageSelectInstallType.Location = new System.Drawing.Point(0, 0);
			this.pageSelectInstallType.Name = "pageSelectInstallType";
			this.pageSelectInstallType.Size = new System.Drawing.Size(466, 296);
			this.pageSelectInstallType.TabIndex = 20;
			this.pageSelectInstallType.Title = "Выбор варианта установки";
			// 
			// grpSelectPlatformInstallType
			// 
			this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeServer);
			this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeClient);
			this.grpSelectPlatformInstallType.Controls.Add(this.radioInstallTypeFull);
			this.grpSelectPlatformInstallType.Location = new System.Drawing.Point(0, 65);
			this.grpSelectPlatformInstallType.Name = "grpSelectPlatformInstallType";
			this.grpSelectPlatformInstallType.Size = new System.Drawing.Size(469, 228);
			this.grpSelectPlatformInstallType.TabIndex = 1;
			this.grpSelectPlatformInstallType.TabStop = false;
			// 
			// radioInstallTypeServer
			// 
			this.radioInstallTypeServer.AutoSize = true;
			this.radioInstallTypeServer.Location = new System.Drawing.Point(12, 54);
			this.radioInstallTypeServer.Name = "radioInstallTypeServer";
			this.radioInstallTypeServer.Size = new System.Drawing.Size(140, 17);
			this.radioInstallTypeServer.TabIndex = 1;
			this.radioInstallTypeServer.TabStop = true;
			this.radioInstallTypeServer.Text = "Установка на сервере";
			this.radioInstallTypeServer.UseVisualStyleBackColor = true;
			// 
			// radioInstallTypeClient
			// 
			this.radioInstallTypeClient.AutoSize = true;
			this.radioInstallTypeClient.Location = new System.Drawing.Point(12, 89);
			this.radioInstallTypeClient.Name = "radioInstallTypeClient";
			this.radioInstallTypeClient.Size = new System.Drawing.Size(235, 17);
			this.radioInstallTypeClient.TabIndex = 2;
			this.radioInstallTypeClient.TabStop = true;
			this.radioInstallTypeClient.Text = "Установка на клиентское рабочее место";
			this.radioInstallTypeClient.UseVisualStyleBackColor = true;
			// 
			// radioInstallTypeFull
			// 
			this.radioInstallTypeFull.AutoSize = true;
			this.radioInstallTypeFull.Checked = true;
			this.radioInstallTypeFull.Location = new System.Drawing.Point(12, 19);
			this.radioInstallTypeFull.Name = "radioInstallTypeFull";
			this.radioInstallTypeFull.Size = new System.Drawing.Size(118, 17);
			this.radioInstallTypeFull.TabIndex = 0;
			this.radioInstallTypeFull.TabStop = true;
			this.radioInstallTypeFull.Text = "Полная установка";
			this.radioInstallTypeFull.UseVisualStyleBackColor = true;
			// 
			// pageLicense
			// 
			this.pageLicense.Controls.Add(this.textLicense);
			this.pageLicense.Controls.Add(this.checkIAgree);
			this.pageLicense.Description = "Внимательно прочитайте следующее лицензионное соглашение";
			this.pageLicense.Location = new System.Drawing.Point(0, 0);
			this.pageLicense.Name = "pageLicense";
			this.pageLicense.Size = new System.Drawing.Size(466, 296);
			this.pageLicense.TabIndex = 10;
			this.pageLicense.Title = "Лицензионное соглашение";
			// 
			// textLicense
			// 
			this.textLicense.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textLicense.Location = new System.Drawing.Point(0, 64);
			this.textLicense.Name = "textLicense";
			this.textLicense.ReadOnly = true;
			this.textLicense.Size = new System.Drawing.Size(466, 200);
			this.textLicense.TabIndex = 2;
			this.textLicense.Text = "";
			// 
			// checkIAgree
			// 
			this.checkIAgree.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkIAgree.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.checkIAgree.Location = new System.Drawing.Point(12, 269);
			this.checkIAgree.Name = "checkIAgree";
			this.checkIAgree.Size = new System.Drawing.Size(353, 24);
			this.checkIAgree.TabIndex = 0;
			this.checkIAgree.Text = "Я принимаю условия лицензионного соглашения";
			this.checkIAgree.CheckedChanged += new System.EventHandler(this.checkIAgree_CheckedChanged);
			// 
			// pageWelcome
			// 
			this.pageWelcome.Description = "Для продолжения установки нажмите кнопку \"Далее\"";
			this.pageWelcome.Location = new System.Drawing.Point(0, 0);
			this.pageWelcome.Name = "pageWelcome";
			this.pageWelcome.Size = new System.Drawing.Size(466, 296);
			this.pageWelcome.Style = InstallWizard.Controls.WizardPageStyle.Welcome;
			this.pageWelcome.TabIndex = 9;
			// 
			// pageFinish
			// 
			this.pageFinish.Description = "Нажмите OK для выхода";
			this.pageFinish.Location = new System.Drawing.Point(0, 0);
			this.pageFinish.Name = "pageFinish";
			this.pageFinish.Size = new System.Drawing.Size(466, 296);
			this.pageFinish.Style = InstallWizard.Controls.WizardPageStyle.Finish;
			this.pageFinish.TabIndex = 12;
			this.pageFinish.Title = "Установка завершена";
			// 
			// pageMobileSmartsOnline
			// 
			this.pageMobileSmartsOnline.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.pageMobileSmartsOnline.Controls.Add(this.groupBoxMSOnline);
			this.pageMobileSmartsOnline.Description = "Выполняется установка платформы Mobile SMARTS для работы с терминалами сбора данны" +
				"х";
			this.pageMobileSmartsOnline.Location = new System.Drawing.Point(0, 0);
			this.pageMobileSmartsOnline.Name = "pageMobileSmartsOnline";
			this.pageMobileSmartsOnline.Size = new System.Drawing.Size(466, 296);
			this.pageMobileSmartsOnline.TabIndex = 18;
			this.pageMobileSmartsOnline.Title = "Установка платформы Mobile SMARTS";
			// 
			// groupBoxMSOnline
			// 
			this.groupBoxMSOnline.Controls.Add(this.btnResetDownloadMobileSmarts);
			this.groupBoxMSOnline.Controls.Add(this.progressBarDownloadMS);
			this.groupBoxMSOnline.Controls.Add(this.lblMSSetupOnlineStatus);
			this.groupBoxMSOnline.Location = new System.Drawing.Point(0, 65);
			this.groupBoxMSOnline.Name = "groupBoxMSOnline";
			this.groupBoxMSOnline.Size = new System.Drawing.Size(469, 228);
			this.groupBoxMSOnline.TabIndex = 0;
			this.groupBoxMSOnline.TabStop = false;
			// 
			// btnResetDownloadMobileSmarts
			// 
			this.btnResetDownloadMobileSmarts.Location = new System.Drawing.Point(324, 100);
			this.btnResetDownloadMobileSmarts.Name = "btnResetDownloadMobileSmarts";
			this.btnResetDownloadMobileSmarts.Size = new System.Drawing.Size(131, 23);
			this.btnResetDownloadMobileSmarts.TabIndex = 2;
			this.btnResetDownloadMobileSmarts.Text = "Прервать загрузку";
			this.btnResetDownloadMobileSmarts.UseVisualStyleBackColor = true;
			this.btnResetDownloadMobileSmarts.Visible = false;
			this.btnResetDownloadMobileSmarts.Click += new System.EventHandler(this.btnResetDownloadMobileSmarts_Click);
			// 
			// progressBarDownloadMS
			// 
			this.progressBarDownloadMS.Location = new System.Drawing.Point(12, 70);
			this.progressBarDownloadMS.Name = "progressBarDownloadMS";
			this.progressBarDownloadMS.Size = new System.Drawing.Size(442, 23);
			this.progressBarDownloadMS.TabIndex = 1;
			this.progressBarDownloadMS.Visible = false;
			// 
			// lblMSSetupOnlineStatus
			// 
			this.lblMSSetupOnlineStatus.Location = new System.Drawing.Point(12, 20);
			this.lblMSSetupOnlineStatus.Name = "lblMSSetupOnlineStatus";
			this.lblMSSetupOnlineStatus.Size = new System.Drawing.Size(443, 37);
			this.lblMSSetupOnlineStatus.TabIndex = 0;
			this.lblMSSetupOnlineStatus.Text = "Загрузка платформы с сайта...\r\n\r\n\r\n";
			// 
			// SampleWizard
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(466, 344);
			this.Controls.Add(this.wizardSample);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SampleWizard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SampleWizard_FormClosing);
			this.Load += new System.EventHandler(this.SampleWizard_Load);
			this.wizardSample.ResumeLayout(false);
			this.pageSelectInstallType.ResumeLayout(false);
			this.grpSelectPlatformInstallType.ResumeLayout(false);
			this.grpSelectPlatformInstallType.PerformLayout();
			this.pageLicense.ResumeLayout(false);
			this.pageMobileSmartsOnline.ResumeLayout(false);
			this.groupBoxMSOnline.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Next on the license page follows the checkbox, so the user can move on only after
		/// accepting.
		/// </summary>
		private void checkIAgree_CheckedChanged(object sender, EventArgs e)
		{
			wizardSample.NextEnabled = checkIAgree.Checked;
	}

		/// <summary>
		/// After each switch this re-applies the license gate when the license page is shown again,
		/// starts the platform check on the platform page, and locks both Next and Back on the
		/// finish page.
		/// </summary>
		protected virtual void _onAfterSwitchPages(object sender, InstallWizard.Controls.Wizard.AfterSwitchPagesEventArgs e)
	{
		skipApp = true;
		WizardPage newPage = wizardSample.Pages[e.NewIndex];
			if (newPage == pageLicense)
		{
				wizardSample.NextEnabled = checkIAgree.Checked;
		}
			else if (newPage == pageMobileSmartsOnline)
			{
				_onAfterSwitchPagesMSOnline(sender, e);
			}
			else if (newPage == pageFinish)
			{
				wizardSample.NextEnabled = false;
				wizardSample.BackEnabled = false;
			}
		}

		private string AppInstanseModeStr
		{
			get
			{
				if (radioInstallTypeClient.Checked)
				{
					return "";
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Runs the template install at Finish. A false result is turned into an exception, so both
		/// failure paths show the same error and close the form.
		/// </summary>
		private void _installSelectedKonf()
		{
			try
			{
				if (!_installMSKonfa(Common.EGAISKonfa))
				{
					throw new InvalidOperationException();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка установки базы данных Mobile SMARTS.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
			}
		}

		private string SelectedMSDatabase
		{
			get
			{
				return "EGAIS";
			}
		}

		/// <summary>
		/// Runs before arriving at Finish. It sets endDialog so a later close needs no
		/// confirmation, and it words the description by install type: the client choice says a
		/// connection will be created, any other choice says a database will be created.
		/// </summary>
		private void _setFinishParameters()
		{
			endDialog = true;
			string finishDescription = "";
			if (radioInstallTypeClient.Checked)
			{
				finishDescription = "Далее будет создано подключение к базе " + SelectedMSDatabase;
			}
			else
			{
				finishDescription = "Далее будет создана база " + SelectedMSDatabase;
			}
			finishDescription += ".\r\n\r\nДля продолжения нажмите кнопку ОК.";
			pageFinish.Description = finishDescription;
		}

		/// <summary>
		/// If the platform is already installed, and the user declines any offered update, the
		/// platform page is skipped by redirecting the switch to Finish.
		/// </summary>
		private void _beforeSwitchSelectInstallType(Wizard.BeforeSwitchPagesEventArgs e, ref WizardPage newPage)
		{
			if (IsMSPlatformInstalled(false))
			{
				e.NewIndex = (int)pages.Finish;
			}
		}

		/// <summary>
		/// Leaving the platform page while the platform is missing: the switch goes ahead only if
		/// the user picks a local installer, it runs, and the platform then checks as installed.
		/// </summary>
		private void _beforeSwitchMobileSmarts(Wizard.BeforeSwitchPagesEventArgs e, ref WizardPage newPage)
		{
            if (!IsMSPlatformInstalled(false))
            {
                // Cancelled first, so every early return and the exception path keep the wizard on
                // this page.
                e.Cancel = true;
                string platformInstallPath = "";
                try
                {
                    if (!_selectLocalMSPlatformInstaller(ref platformInstallPath))
                    { 
                        //Отмена запуска установщика платформы
                        return;
                    }
                    _installMSPlatformFromLocalPath(platformInstallPath);
                    if (!IsMSPlatformInstalled(false))
                    {
                        //Отмена запуска создания test_base
                        return;
                    }

                    e.Cancel = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка установки платформы. " + ex.Message, "Ошибка установки платформы", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
		}

		/// <summary>
		/// The full check can show a message box and wait up to 20 seconds for the update query, so
		/// it runs on a background thread; the result comes back through Invoke.
		/// </summary>
		protected virtual void _onAfterSwitchPagesMSOnline(object sender, Wizard.AfterSwitchPagesEventArgs e)
		{
			if(wizardSample.backfeed) return;
			
			// Join(0) returns false while the previous check thread is still alive, so a second
			// check never starts on top of it.
			if(_checkMSInstalledThread != null && (_checkMSInstalledThread.Join(0) == false))
            {
				return;
            }

			// Both buttons stay disabled until the check advances the wizard or a download path
			// enables Next.
			wizardSample.NextEnabled = false;
			wizardSample.BackEnabled = false;
			lblMSSetupOnlineStatus.Text = "Поиск новой установленной платформы Mobile SMARTS...";
			_checkMSInstalledThread = new System.Threading.Thread(new System.Threading.ThreadStart(delegate()
			{
				bool flag = false;
				try
				{
					flag = IsMSPlatformInstalled(false);
				}
				catch
				{
				}
				// Invoke blocks this thread until _onEndCheckingMSInstalled has finished on the UI
				// thread.
				this.Invoke(new SampleWizard.OnCheckInstalledEndEventHandler(_onEndCheckingMSInstalled), new object[] { flag });
			}));
			_checkMSInstalledThread.IsBackground = true;
			_checkMSInstalledThread.Start();
		}

		/// <summary>
		/// Installed means moving straight to the next page; otherwise fetching the platform
		/// starts.
		/// </summary>
		private void _onEndCheckingMSInstalled(bool isInstalled)
		{
			if (isInstalled)
			{
				wizardSample.Next();
			}
			else
			{
				_startDownloadingPlatform();
			}
		}

		protected virtual void _startDownloadingPlatform()
		{
            StartDownloadMSPlatform();
		}

		private void wizardSample_AfterSwitchPages(object sender, Wizard.AfterSwitchPagesEventArgs e)
		{
			_onAfterSwitchPages(sender, e);
		}

		/// <summary>
		/// Dispatches on the page being left, then handles arrival at Finish from any page.
		/// </summary>
		protected virtual void _onBeforeSwitchPages(object sender, Wizard.BeforeSwitchPagesEventArgs e)
		{
			WizardPage newPage = wizardSample.Pages[e.NewIndex];

			switch ((pages)e.OldIndex)
			{
				case (pages.SelectInstallType):
					_beforeSwitchSelectInstallType(e, ref newPage);
					break;

				case (pages.MobileSMARTS):
					_beforeSwitchMobileSmarts(e, ref newPage);
					break;
			}

			// Read after the dispatch, so a redirect to Finish from the install-type page also
			// prepares the finish text and locks Back.
			if (e.NewIndex == (int)pages.Finish)
			{
				_setFinishParameters();
				//Запрет возвращаться к странице проверки установленных компонент
				wizardSample.BackEnabled = false;
			}
		}

		private void wizardSample_BeforeSwitchPages(object sender, Wizard.BeforeSwitchPagesEventArgs e)
		{
			_onBeforeSwitchPages(sender, e);
		}

		private void wizardSample_Cancel(object sender, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Runs the template installer, then extracts and opens the PDF guide from resources.
		/// </summary>
		private void wizardSample_Finish(object sender, EventArgs e)
		{
			_installSelectedKonf();
			_openResourcesPDF("Инструкция по интеграции базы MSv8_2015 11 24_v01.pdf");
		}

		/// <summary>
		/// Opens the product page in the shell; any failure is ignored.
		/// </summary>
		private void wizardSample_Help(object sender, EventArgs e)
		{
			try
			{
				RunProcess.OpenPage("http://www.vendor.example/software/mobile-smarts/ms-egais/", "");
			}
			catch { }
		}

		/// <summary>
		/// Clears skipApp and advances one page.
		/// </summary>
		protected void Skip()
		{
			skipApp = false;
			wizardSample.Next();
		}

		/// <summary>
		/// Empty hook, called with true when an external installer starts and with false on
		/// failures and in ProcessEnd; a derived form can override it to block input.
		/// </summary>
		protected virtual void lockControls(bool flag)
	{
	}
		//---- Register components --------------------------------------
		protected bool RegComDlls()
	{
			// Returns false without registering when the vendor key exists but has no product
			// subkey; if the vendor key itself is missing, registration goes ahead.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Alnotor Soft");
			if (key != null && key.OpenSubKey("Mobile SMARTS") == null)
		{
				//Регистрация com компонент не нужна, дистрибутив Mobile SMARTS еще ставить не начинался
				return false;
		}

		// One Process and one ProcessStartInfo are reused for every file registered in the loop
		// below.
		System.Diagnostics.Process proc2 = new System.Diagnostics.Process();
		System.Diagnostics.ProcessStartInfo pasi = new System.Diagnostics.ProcessStartInfo();

		try
		{
			string realPath = null;
			string netFrameCmd = null;
			string reg64Cmd = null;
			// Treated as 64-bit when the process is 64-bit, or when it is a 32-bit process on
			// 64-bit Windows (PROCESSOR_ARCHITEW6432 is set only under WOW64). Files then go under
			// Program Files (x86), and Framework64 in the runtime path is swapped for Framework to
			// reach the 32-bit regasm.
			if (8 == System.IntPtr.Size || (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
			{ //64-bit
				realPath = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
				               @"Alnotor Soft\Mobile SMARTS\Connectivity\");
				reg64Cmd = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"),
				               @"Alnotor Soft\Mobile SMARTS\Connectivity\reg.x64.exe");
				netFrameCmd = System.IO.Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(),
				               "regasm.exe").Replace("Framework64", "Framework");
			}
			else
			{ //32-bit
				realPath = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("ProgramFiles"),
				               @"Alnotor Soft\Mobile SMARTS\Connectivity\");
				netFrameCmd = System.IO.Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(),
				               "regasm.exe");
			}
			ExtractResource extractResource = new ExtractResource();
			//create dir for register componnents
			System.IO.Directory.CreateDirectory(realPath);
			//extract
			foreach(Common.LicenseFile lf in Common.commonDll)
			{
				// Every file in Common.commonDll is extracted before any registration starts.
				string tempPath = System.IO.Path.Combine(realPath, lf._name);
				extractResource.ExtractAndSaveToFile(lf._name, tempPath);
			}
			//register
			foreach(Common.LicenseFile lf in Common.commonDll)
			{
				// Only entries flagged _register are registered, each with its path in quotes.
				if(lf._register)
				{
					try
					{
						string tempPath = System.IO.Path.Combine(realPath, lf._name);
						// This test uses only pointer size, so a 32-bit process on 64-bit Windows
						// takes the regasm /codebase branch, using the Framework path found above.
						if (8 == System.IntPtr.Size)
						{ //64-bit
							pasi.FileName = reg64Cmd;
							pasi.Arguments = " -install \"" + tempPath + "\"";
							pasi.RedirectStandardOutput = true;
							pasi.RedirectStandardError = true;
							pasi.UseShellExecute = false;
							pasi.CreateNoWindow = true;
							pasi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
							proc2.StartInfo = pasi;
							try
							{
								proc2.Start();
							}
							catch (Exception ex)
							{
								System.Windows.Forms.MessageBox.Show("Не удалось установить компоненты лицензирования!", ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
						else
						{ //32-bit
							pasi.FileName = netFrameCmd;
							pasi.Arguments = " /codebase \"" + tempPath + "\"";
							proc2.StartInfo = pasi;
						}
						try
						{
							proc2.Start();
						}
						catch (Exception ex)
						{
							System.Windows.Forms.MessageBox.Show("Не удалось установить компоненты лицензирования!", ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
					catch (Exception ex)
					{
						System.Windows.Forms.MessageBox.Show("Не удалось установить компоненты лицензирования!", ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}
		catch
		{
			// Failures outside the per-file handlers, such as creating the directory or extracting
			// a file, unlock the controls and return false.
			lockControls(false);
			System.Windows.Forms.MessageBox.Show("Не удалось установить компоненты лицензирования!", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}
		return true;
	}

		//--------- Install apps ---------------------------------------------
		private bool installMobileSMARTS()
		{
			skipApp = false;
			try
			{
				// GetTempPath ends with a separator, so plain concatenation gives a full path
				// inside the temp folder.
				string file = System.IO.Path.GetTempPath() + Common.appMobileSmartsFile;
				ExtractResource extractResource = new ExtractResource();
				extractResource.ExtractAndSaveToFile(Common.appMobileSmartsFile, file);//извлекаем дистрибутив

				RunProcess proc = new RunProcess(this);
				proc.StartProc(file, "");
				// Controls stay locked while the installer runs; ProcessEnd unlocks them.
				lockControls(true);
			}
			catch
			{
				lockControls(false);
				return false;
			}
			return true;
		}

		/// <summary>
		/// True only when a Windows service whose ServiceName equals DEFAULT_WIN_SERVICE_NAME
		/// exists; display names are not checked.
		/// </summary>
		private bool IsLocalMSServerInstalled()
		{
			foreach (System.ServiceProcess.ServiceController controller in System.ServiceProcess.ServiceController.GetServices())
			{
                if (controller.ServiceName == DEFAULT_WIN_SERVICE_NAME)
                {
					return true;
                }
            }
			return false;
        }

		/// <summary>
		/// Extracts the named resource to the temp folder and opens it with the shell; on failure
		/// it only unlocks the controls.
		/// </summary>
		protected virtual void _openResourcesPDF(string resName)
		{
			try
			{
				string path = System.IO.Path.GetTempPath() + resName;
				ExtractResource extractResource = new ExtractResource();
				extractResource.ExtractAndSaveToFile(resName, path);

				RunProcess.OpenPage(path, "");
			}
			catch
			{
				lockControls(false);
			}
		}

		//Установка выбранной базы
		protected virtual bool _installMSKonfa(string msDBTemplateName)
		{
			skipApp = false;
			try
			{
				string file = System.IO.Path.GetTempPath() + msDBTemplateName;
				ExtractResource extractResource = new ExtractResource();
				extractResource.ExtractAndSaveToFile(msDBTemplateName, file);

				RunProcess proc = new RunProcess(this);
				// Arguments are an unnamed SilentInstallTemplate switch plus newappmode:
				// RemoteServer for the client choice, Server when the local service exists, Device
				// otherwise. For example, Full install on a machine without the service gives
				// Device.
				List<KeyValuePair<string, string>> args = new List<KeyValuePair<string,string>>();
				args.Add(new KeyValuePair<string, string>("", "SilentInstallTemplate"));
				if (radioInstallTypeClient.Checked)
				{
					args.Add(new KeyValuePair<string, string>("newappmode", "RemoteServer"));
				}
				else
				{
					if (IsLocalMSServerInstalled())
					{
						args.Add(new KeyValuePair<string, string>("newappmode", "Server"));
					}
					else
					{
						args.Add(new KeyValuePair<string, string>("newappmode", "Device"));
					}
				}
				proc.StartProc (file, args, false);
			}
			catch
			{
				lockControls(false);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Deletes every file and subdirectory in the user's temp folder, skipping any that fail.
        /// </summary>
        private void deleteTempFiles()
        {
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(System.IO.Path.GetTempPath());
            foreach (System.IO.FileInfo file in dirInfo.GetFiles())
            {
                try 
                {
                    file.Delete();  
                }
                catch
                { 
                    
                }
            }

            foreach (System.IO.DirectoryInfo dir in dirInfo.GetDirectories())
            {
                try 
                {               
                    dir.Delete(true);
                }
                catch
                { }
            }
        }

		//Процесс завершен
		public virtual void ProcessEnd(Object Sender, EventArgs e)
		{
			// Called when a started installer ends; Invoke moves the work onto the UI thread. Only
			// on the platform page does it run the quick check and advance when the platform is
			// found; otherwise the user stays on the page.
			lockControls(false);
			this.Invoke(new System.Threading.ThreadStart(delegate() {
				if (this.wizardSample.SelectedPage == this.pageMobileSmartsOnline)
				{
					bool isInstalled = false;
					try
					{
						// Quick mode also clears the cached result, so the next full check queries
						// again.
						isInstalled = IsMSPlatformInstalled(true);
					}
					catch
					{
					}
					if (!isInstalled)
					{
						return;
					}
					this.wizardSample.Next();
				}
			}));
		}

        /// <summary>
        /// Sets the window caption and the welcome page title at load time.
        /// </summary>
        private void SampleWizard_Load(object sender, EventArgs e)
        {
            this.Text = "Установка \"Mobile SMARTS: ЕГАИС\"";
            this.pageWelcome.Title = "Mobile SMARTS: ЕГАИС";
        }

		//Не позволять пользователю закрывать дилог при его незавершении
		private void SampleWizard_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Unless endDialog is set, closing asks for confirmation and any answer but Yes
			// cancels it. After confirming, or when endDialog is set, the product page is opened.
			if (!endDialog)
			{
				if (MessageBox.Show("Вы действительно хотите выйти из установки?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				{
					e.Cancel = true;
					return;
				}
			}
			RunProcess.OpenPage("http://www.vendor.example/software/mobile-smarts/ms-egais/", "");
		}

		/// <summary>
		/// Quick mode only asks whether the product id is registered, and clears the cache. Full
		/// mode returns a cached answer if there is one; otherwise it needs the product present
		/// with a readable nonzero version, then asks whether a newer version exists.
		/// </summary>
		protected bool IsMSPlatformInstalled(bool checkOnlyAvaibility = false)
		{
			if (checkOnlyAvaibility)
			{
				checkMSIPlatformAndVersion = null;
				return (new FindInstallApps().FindApp(Common.MOBILE_SMARTS_MSI_PRODUCT_ID) != null);
			}
			else
			{
				if (checkMSIPlatformAndVersion != null)
				{
					return (bool)checkMSIPlatformAndVersion;
				}
				if (new FindInstallApps().FindApp(Common.MOBILE_SMARTS_MSI_PRODUCT_ID) == null)
				{
					checkMSIPlatformAndVersion = false;
					return false;
				}
				Version currentVer = null;
				try
				{
					currentVer = Common.GetMsiPlatformVersion();
				}
				catch
				{
					checkMSIPlatformAndVersion = false;
					return false;
				}
				if ((currentVer == null) || (currentVer == new Version(0, 0, 0, 0)))
				{
					checkMSIPlatformAndVersion = false;
					return false;
				}
				string newVer = null;
				Cursor.Current = Cursors.WaitCursor;
				// The query runs on a background thread joined for at most 20 seconds, so a slow
				// server cannot hold the caller. If time runs out, newVer is still null, which
				// reads as no update and caches true.
				System.Threading.Thread checkThread = new System.Threading.Thread(() => newVer = Alnotor.Infrastructure.CheckUpdate.IsUpdateAvailable(
					"Platform", currentVer))
				{
					IsBackground = true
				};
				checkThread.Start();
				checkThread.Join(System.TimeSpan.FromSeconds(20));
				Cursor.Current = Cursors.Arrow;
				if (newVer == null)
				{
					checkMSIPlatformAndVersion = true;
					return true;
				}
				string appStr = string.Format("Доступна более свежая версия платформы Mobile SMARTS!\r\nНовая версия: {0}\r\nТекущая версия: {1}\r\nСкачать и установить новую версию?", newVer, currentVer);
				// Yes means false, so callers install the newer platform; No keeps the current one
				// and caches true.
				if (MessageBox.Show(appStr, "Обновление Mobile SMARTS", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
				{
					checkMSIPlatformAndVersion = false;
					return false;
				}
				checkMSIPlatformAndVersion = true;
					return true;
			}
		}

		#region Download file methods

		//Загрузка дистрибутива платформы Mobhile smarts
		protected virtual string StartDownloadMSPlatform()
		{
			// The download target is always MobileSMARTS.msi in the temp folder.
			_msPlatformDestFileName = Path.Combine(Path.GetTempPath(), "MobileSMARTS.msi");

			// When a local installer exists at Common.appMobileSmartsFile, the label offers
			// cancelling; after a cancel, the completion handler installs that file.
			if (System.IO.File.Exists(Common.appMobileSmartsFile))
			{
				lblMSSetupOnlineStatus.Text = String.Format("Загрузка платформы с сайта... Если хотите использовать локальную копию дистрибутива платформы, прервите процесс, нажав на кнопку \"{0}\".", this.btnResetDownloadMobileSmarts.Text);
			}
			else
			{
				lblMSSetupOnlineStatus.Text = "Загрузка платформы с сайта...";
			}

			_downloadFile("https://www.vendor.example/downloads/MobileSMARTS.msi", _msPlatformDestFileName, DownloadFileType.MobileSmartsPlatform);
			return _msPlatformDestFileName;
		}

		/// <summary>
		/// Shows the progress controls, hooks the completion and progress handlers, and starts an
		/// async download tagged with MobileSmartsPlatform as its user state.
		/// </summary>
		protected virtual void _downloadFile(string url, string destFile, DownloadFileType fileType)
		{
			progressBarDownloadMS.Minimum = 0;
			progressBarDownloadMS.Maximum = 100;
			progressBarDownloadMS.Visible = true;
			btnResetDownloadMobileSmarts.Visible = true;

			_wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
			_wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
			_wc.DownloadFileAsync(new Uri(url), destFile, DownloadFileType.MobileSmartsPlatform);
		}

		/// <summary>
		/// ProgressPercentage runs 0 to 100, matching the Minimum and Maximum set in _downloadFile.
		/// </summary>
		void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if ((DownloadFileType)e.UserState == DownloadFileType.MobileSmartsPlatform)
			{
				this.Invoke(new System.Threading.ThreadStart(delegate {
					progressBarDownloadMS.Value = e.ProgressPercentage;
				}));
			}
		}

		/// <summary>
		/// A missing file ends the wizard, with endDialog set first so Close does not ask for
		/// confirmation. Otherwise it runs the MSI with SKIPINSTALLTYPE=true and MYINSTALLTYPE
		/// taken from the radio choice: Client, Custom for server, Complete for full.
		/// </summary>
		protected virtual void _installMSPlatformFromLocalPath(string platformMsiPath)
		{
			if (!System.IO.File.Exists(platformMsiPath))
			{
				MessageBox.Show("Платформа MobileSMARTS не обнаружена.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				endDialog = true;
				this.Close();
				return;
			}

			try
			{
				lblMSSetupOnlineStatus.Text = "Установка дистрибутива платформы MobileSMARTS...";
				RunProcess proc = new RunProcess(this);
				List<KeyValuePair<string, string>> cmdParams = new List<KeyValuePair<string, string>>();
				cmdParams.Add(new KeyValuePair<string,string>("SKIPINSTALLTYPE", "true"));
				if (radioInstallTypeClient.Checked)
				{
					cmdParams.Add(new KeyValuePair<string,string>("MYINSTALLTYPE", "InstallTypeClient"));
				}
				else if (radioInstallTypeServer.Checked)
				{
					cmdParams.Add(new KeyValuePair<string, string>("MYINSTALLTYPE", "InstallTypeCustom"));
				}
				else if (radioInstallTypeFull.Checked)
				{
					cmdParams.Add(new KeyValuePair<string, string>("MYINSTALLTYPE", "InstallTypeComplete"));
				}
				proc.StartProc(platformMsiPath, cmdParams, true);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Ошибка при запуске установщика платформы MobileSMARTS", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
				endDialog = true;
				this.Close();
			}
		}

		/// <summary>
		/// Asks for a file named exactly MobileSMARTS.msi, starting in the installer's own folder.
		/// Returns false on cancel, and true only if the chosen file exists, with its path written
		/// to the ref argument.
		/// </summary>
		private bool _selectLocalMSPlatformInstaller(ref string msPlatformMsiPath)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.AddExtension = true;
			ofd.DefaultExt = ".msi";
			ofd.Filter = "Mobile SMARTS (MobileSMARTS.msi)|MobileSMARTS.msi";
			ofd.Title = "Выбор установочного файла платформы Mobile SMARTS";
			ofd.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
			ofd.Multiselect = false;

			if (ofd.ShowDialog() != DialogResult.OK)
			{
				return false;
			}
			msPlatformMsiPath = ofd.FileName;
			return File.Exists(msPlatformMsiPath);
		}

		#endregion

		#region Событие "Загрузка завершена" FileDownloader'а

		/// <summary>
		/// On the UI thread it hides the download controls. On success it installs the downloaded
		/// file; on cancel or error it tries Common.appMobileSmartsFile, then asks the user. Any
		/// exception ends the wizard without confirmation.
		/// </summary>
		protected virtual void _onDownloadMSPlatformCompleted(object sender, AsyncCompletedEventArgs e)
		{
			this.Invoke(new System.Threading.ThreadStart(delegate
			{
                try
				{
					progressBarDownloadMS.Visible = false;
					btnResetDownloadMobileSmarts.Visible = false;

					if (e.Cancelled || (e.Error != null))
					{
						lblMSSetupOnlineStatus.Text = "Поиск локального дистрибутива платформы...";

						//Сначала проверяем, может быть есть архив установщика рядом с инсталлятором
						if (System.IO.File.Exists(Common.appMobileSmartsFile))
						{
							_installMSPlatformFromLocalPath(Common.appMobileSmartsFile);
						}
						else
						{
							// Next is enabled so the user can install by hand and continue; moving
							// on goes through _beforeSwitchMobileSmarts, which checks again.
							lblMSSetupOnlineStatus.Text = "Установите дистрибутив платформы, а затем нажмите кнопку \"Далее\"";
							wizardSample.NextEnabled = true;
							string platformInstallPath = "";
							if (!_selectLocalMSPlatformInstaller(ref platformInstallPath))
							{
								//Отмена запуска установщика платформы
								RunProcess.OpenPage("http://www.vendor.example/software/mobile-smarts/ms-egais/", "");
								// If the user declines to choose a file, the product page opens
								// and the wizard stays on this page.
								return;
							}
							_installMSPlatformFromLocalPath(platformInstallPath);
						}
					}
					else
					{
						_installMSPlatformFromLocalPath(_msPlatformDestFileName);
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(
						"Ошибка при установке платформы: " + ex.Message + "\r\nУстановка будет завершена.",
						"Ошибка",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					endDialog = true;
					this.Close();
				}
			}));
		}

		/// <summary>
		/// Routes by the user-state tag set in _downloadFile.
		/// </summary>
		void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			DownloadFileType fileType = (DownloadFileType)e.UserState;
            switch (fileType)
			{
				case DownloadFileType.MobileSmartsPlatform:
					_onDownloadMSPlatformCompleted(sender, e);
					break;
			}
		}

		#endregion

		/// <summary>
		/// CancelAsync makes the completion handler run with Cancelled set, which starts the
		/// local-installer path.
		/// </summary>
		private void btnResetDownloadMobileSmarts_Click(object sender, EventArgs e)
		{
			_wc.CancelAsync();
		}
	}
}
