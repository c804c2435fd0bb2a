/*
 * Drives the installer form with xUnit by clicking wizard buttons by caption and reading its
 * private fields through reflection. The static constructor puts the test folder first on PATH so
 * the msiexec stub is found, and sets the BROWSER variable to a script that appends its first
 * argument to a log, so the tests can check which pages were opened. Each test starts and ends
 * with Clean, which removes the platform key and the files. Answer arms a timer that dismisses the
 * next modal dialog, and Until pumps messages while waiting for results from child processes.
 * Parallel runs are disabled because the tests share the registry, files and environment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using InstallWizard.Controls;
using InstallWizard.SampleWizard;
using Microsoft.Win32;
using Xunit;
using WizardForm = InstallWizard.SampleWizard.SampleWizard;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallWizard.Tests
{
	//Мастер проходится кнопками, как его проходит пользователь; нужен дисплей (xvfb-run)
	public class SampleWizardTests : IDisposable
	{
		/// <summary>
		/// Page the tests expect to be opened after help, cancel, finishing and a declined package
		/// prompt.
		/// </summary>
		const string VENDOR_PAGE = "http://www.vendor.example/software/mobile-smarts/ms-egais/";
		/// <summary>
		/// The platform's Uninstall key, written by RegisterPlatform and by the msiexec stub and
		/// deleted by Clean.
		/// </summary>
		const string PLATFORM_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Common.MOBILE_SMARTS_MSI_PRODUCT_ID;
		const string PDF = "Инструкция по интеграции базы MSv8_2015 11 24_v01.pdf";
		/// <summary>
		/// Kept in the temp folder so it outlives the working-folder cleanup within a test.
		/// </summary>
		static readonly string browserLog = Path.Combine(Path.GetTempPath(), "browser.log");

		WizardForm form;
		Wizard wizard;

		static SampleWizardTests()
		{
			//msiexec.exe (заглушка) лежит рядом с тестами; "браузер" записывает, что ему передали
			Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			string browser = Path.Combine(Path.GetTempPath(), "browser.sh");
			// The script appends its first argument as a line to browserLog, which BrowserGot
			// searches.
			File.WriteAllText(browser, "echo \"$1\" >> " + browserLog + "\n");
			Environment.SetEnvironmentVariable("BROWSER", "sh " + browser);
		}

		public SampleWizardTests()
		{
			// Cleaning on construction as well as on Dispose keeps leftovers of an aborted run
			// from changing this test's outcome.
			Clean();
		}

		public void Dispose()
		{
			// Only a form that a test left open is disposed here; forms closed by the wizard are
			// already disposed.
			if (form != null && !form.IsDisposed)
			{
				typeof(WizardForm).GetField("endDialog", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
				form.Dispose();
			}
			Clean();
		}

		static void Clean()
		{
			// Passing false and calling File.Delete do not throw when the key or file is already
			// absent.
			Registry.LocalMachine.DeleteSubKeyTree(PLATFORM_KEY, false);
			foreach (string file in new string[] { "updates.txt", Common.appMobileSmartsFile, "EGAISKonfa.log", browserLog })
			{
				File.Delete(file);
			}
		}

		void Start()
		{
			form = new WizardForm();
			form.Show();
			wizard = Get<Wizard>("wizardSample");
		}

		T Get<T>(string name)
		{
			// The field name must match exactly; GetField returns null for an unknown name, and
			// the call then throws.
			return (T)typeof(WizardForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		void Click(string text)
		{
			foreach (Control control in wizard.Controls)
			{
				// Matching by caption means "OK" and "Отмена" find the same cancel button,
				// depending on the page style.
				if (control is Button && control.Text == text)
				{
					((Button)control).PerformClick();
					return;
				}
			}
			// Fails the test when no button has that caption, for example clicking "OK" on a page
			// that is not a Finish page.
			throw new ArgumentException(text);
		}

		void StartOnInstallType()
		{
			Start();
			Click("Далее >");
			// The license page keeps Next disabled until this box is checked.
			Get<CheckBox>("checkIAgree").Checked = true;
			Click("Далее >");
			Assert.Same(Get<WizardPage>("pageSelectInstallType"), wizard.SelectedPage);
		}

		static void RegisterPlatform(string version)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PLATFORM_KEY))
			{
				key.SetValue("DisplayVersion", version);
			}
		}

		static void Until(Func<bool> done)
		{
			// Waits at most 30 seconds and then fails through the assert instead of hanging.
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < end)
			{
				// Pumps messages so timers and UI updates can run while the test thread waits.
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Assert.True(done());
		}

		static bool BrowserGot(string what)
		{
			return File.Exists(browserLog) && File.ReadAllText(browserLog).Contains(what);
		}

		//Отвечает на следующий модальный диалог: вопрос или выбор файла
		static Timer Answer(DialogResult result)
		{
			// A Forms timer only ticks while messages are pumped; Click blocks inside the dialog's
			// modal loop, and that loop fires the tick.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.Modal)
					{
						timer.Stop();
						// Stopping first ensures only one dialog is answered; setting DialogResult
						// closes the modal form.
						open.DialogResult = result;
						return;
					}
				}
			};
			timer.Start();
			// Returned so a test can check Enabled: false means a dialog appeared and was
			// answered.
			return timer;
		}

		[Fact]
		public void StartShowsWelcomePage()
		{
			Start();
			Assert.Equal("Установка \"Mobile SMARTS: ЕГАИС\"", form.Text);
			Assert.Same(Get<WizardPage>("pageWelcome"), wizard.SelectedPage);
			Assert.Equal("Mobile SMARTS: ЕГАИС", wizard.SelectedPage.Title);
			Assert.NotNull(wizard.WelcomeImage);
			Assert.False(wizard.BackEnabled);
		}

		[Fact]
		public void LicenceLetsNextOnlyWhileAccepted()
		{
			Start();
			Click("Далее >");
			Assert.Same(Get<WizardPage>("pageLicense"), wizard.SelectedPage);
			Assert.Contains("Лицензионное соглашение", Get<RichTextBox>("textLicense").Text);
			Assert.False(wizard.NextEnabled);
			CheckBox agree = Get<CheckBox>("checkIAgree");
			agree.Checked = true;
			Assert.True(wizard.NextEnabled);
			agree.Checked = false;
			Assert.False(wizard.NextEnabled);
		}

		[Fact]
		public void BackAndNextSetBackfeedOnlyWhenGoingBack()
		{
			List<bool> backfeed = new List<bool>();
			Start();
			wizard.AfterSwitchPages += delegate { backfeed.Add(wizard.backfeed); };
			Click("Далее >");
			Get<CheckBox>("checkIAgree").Checked = true;
			Click("Далее >");
			Assert.True(Get<RadioButton>("radioInstallTypeFull").Checked);
			Click("< Назад");
			Assert.Same(Get<WizardPage>("pageLicense"), wizard.SelectedPage);
			// Three switches: welcome to license and license to install type go forward (false),
			// then one goes back (true).
			Assert.Equal(new bool[] { false, false, true }, backfeed.ToArray());
			// SwitchPages clears the flag once the switch ends.
			Assert.False(wizard.backfeed);
		}

		[Fact]
		public void CurrentPlatformGoesStraightToFinish()
		{
			RegisterPlatform("3.0.0.0");
			Assert.NotNull(new FindInstallApps().FindApp(Common.MOBILE_SMARTS_MSI_PRODUCT_ID));
			Assert.Equal(new Version(3, 0, 0, 0), Common.GetMsiPlatformVersion());
			StartOnInstallType();
			Click("Далее >");
			Assert.Same(Get<WizardPage>("pageFinish"), wizard.SelectedPage);
			Assert.StartsWith("Далее будет создана база EGAIS", wizard.SelectedPage.Description);
			Assert.False(wizard.NextEnabled);
			Assert.False(wizard.BackEnabled);
		}

		[Fact]
		public void NewerPlatformDeclinedGoesToFinish()
		{
			RegisterPlatform("3.0.0.0");
			File.WriteAllText("updates.txt", "Platform=3.1.0.0\n");
			StartOnInstallType();
			Answer(DialogResult.No);
			Click("Далее >");
			Assert.Same(Get<WizardPage>("pageFinish"), wizard.SelectedPage);
		}

		[Fact]
		public void NewerPlatformAcceptedInstallsLocalPackageAfterFailedDownload()
		{
			RegisterPlatform("3.0.0.0");
			File.WriteAllText("updates.txt", "Platform=3.1.0.0\n");
			// A package in the msiexec stub's text format in the working folder; the registry
			// checks below read the properties the wizard passed to it.
			File.WriteAllText(Common.appMobileSmartsFile, "ProductCode=" + Common.MOBILE_SMARTS_MSI_PRODUCT_ID + "\nProductName=Платформа\nProductVersion=3.1.0.0\n");
			StartOnInstallType();
			Get<RadioButton>("radioInstallTypeServer").Checked = true;
			Answer(DialogResult.Yes);
			Click("Далее >");
			Assert.Same(Get<WizardPage>("pageMobileSmartsOnline"), wizard.SelectedPage);
			// The installer runs as a separate process, so the test waits for the wizard to reach
			// the finish page.
			Until(() => wizard.SelectedPage == Get<WizardPage>("pageFinish"));
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PLATFORM_KEY))
			{
				Assert.Equal("3.1.0.0", key.GetValue("DisplayVersion"));
				Assert.Equal("true", key.GetValue("SKIPINSTALLTYPE"));
				Assert.Equal("InstallTypeCustom", key.GetValue("MYINSTALLTYPE"));
			}
		}

		[Fact]
		public void AbsentPlatformWithoutPackageAsksForItAndStaysWhenCancelled()
		{
			Assert.Null(new FindInstallApps().FindApp(Common.MOBILE_SMARTS_MSI_PRODUCT_ID));
			Assert.Null(Common.GetMsiPlatformVersion());
			StartOnInstallType();
			// Each Next here raises a modal dialog; after the first cancel the browser must
			// receive the vendor page, and after the second the wizard stays on
			// pageMobileSmartsOnline.
			Answer(DialogResult.Cancel);
			Click("Далее >");
			Until(() => BrowserGot(VENDOR_PAGE));
			Assert.True(wizard.NextEnabled);
			Answer(DialogResult.Cancel);
			Click("Далее >");
			Assert.Same(Get<WizardPage>("pageMobileSmartsOnline"), wizard.SelectedPage);
		}

		[Fact]
		public void FinishForClientCreatesConnectionOpensPdfAndVendorPage()
		{
			RegisterPlatform("3.0.0.0");
			StartOnInstallType();
			Get<RadioButton>("radioInstallTypeClient").Checked = true;
			Click("Далее >");
			// The client choice produces a connection description instead of the database
			// description in CurrentPlatformGoesStraightToFinish.
			Assert.StartsWith("Далее будет создано подключение к базе EGAIS", wizard.SelectedPage.Description);
			Click("OK");
			Assert.True(form.IsDisposed);
			Until(() => File.Exists("EGAISKonfa.log") && BrowserGot(PDF) && BrowserGot(VENDOR_PAGE));
			// The client choice reaches the template installer stub as RemoteServer mode.
			Assert.Equal("EGAIS newappmode=RemoteServer", File.ReadAllText("EGAISKonfa.log").Trim());
			// The instruction document is written to the temp folder before the browser opens it.
			Assert.True(File.Exists(Path.GetTempPath() + PDF));
		}

		[Fact]
		public void FinishShowsErrorWhenTemplateInstallerFails()
		{
			//на месте файла установщика шаблона - папка: его нельзя извлечь
			string file = Path.GetTempPath() + Common.EGAISKonfa;
			File.Delete(file);
			// A directory with the installer's name blocks writing the file there.
			Directory.CreateDirectory(file);
			try
			{
				RegisterPlatform("3.0.0.0");
				StartOnInstallType();
				Get<RadioButton>("radioInstallTypeClient").Checked = true;
				Click("Далее >");
				Timer error = Answer(DialogResult.OK);
				Click("OK");
				// A stopped timer means an error dialog appeared and was answered before the form
				// closed.
				Assert.False(error.Enabled);
				Assert.True(form.IsDisposed);
				Assert.False(File.Exists("EGAISKonfa.log"));
			}
			finally
			{
				// Runs even when an assert fails, so the blocking directory does not affect later
				// tests.
				Directory.Delete(file);
			}
		}

		[Fact]
		public void CancelClosesOnlyAfterYes()
		{
			Start();
			Click("Далее >");
			Answer(DialogResult.No);
			Click("Отмена");
			// Answering No keeps the form open on the same page; the Yes below closes it and opens
			// the vendor page.
			Assert.False(form.IsDisposed);
			Assert.Same(Get<WizardPage>("pageLicense"), wizard.SelectedPage);
			Answer(DialogResult.Yes);
			Click("Отмена");
			Assert.True(form.IsDisposed);
			Until(() => BrowserGot(VENDOR_PAGE));
		}

		[Fact]
		public void HelpOpensVendorPage()
		{
			Start();
			Click("Справка");
			Until(() => BrowserGot(VENDOR_PAGE));
		}
	}
}
