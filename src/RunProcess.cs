using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace InstallWizard.SampleWizard
{
	//Запуск установщиков и открытие страниц
	public class RunProcess
	{
		private SampleWizard wizard;

		public RunProcess(SampleWizard wizard)
		{
			this.wizard = wizard;
		}

		public void StartProc(string file, string args)
		{
			Start(file, args, true);
		}

		//Аргументы с ключом передаются как КЛЮЧ=ЗНАЧЕНИЕ, без ключа - одним значением.
		//notifyEnd: по завершении процесса вызвать SampleWizard.ProcessEnd
		public void StartProc(string file, List<KeyValuePair<string, string>> args, bool notifyEnd)
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, string> arg in args)
			{
				parts.Add(String.IsNullOrEmpty(arg.Key) ? arg.Value : arg.Key + "=" + arg.Value);
			}
			Start(file, String.Join(" ", parts.ToArray()), notifyEnd);
		}

		private void Start(string file, string args, bool notifyEnd)
		{
			if (file.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
			{
				//Пакет устанавливается через Windows Installer
				args = "/i \"" + file + "\" " + args;
				file = "msiexec.exe";
			}
			Process proc = new Process();
			proc.StartInfo = new ProcessStartInfo(file, args);
			proc.StartInfo.UseShellExecute = false;
			if (notifyEnd)
			{
				proc.EnableRaisingEvents = true;
				proc.Exited += new EventHandler(wizard.ProcessEnd);
			}
			proc.Start();
		}

		//Открытие страницы или документа программой, назначенной в системе
		public static void OpenPage(string path, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo(path, args);
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				//Под Mono Process.Start с UseShellExecute не доходит до xdg-open
				info = new ProcessStartInfo("xdg-open", "\"" + path + "\"");
				info.UseShellExecute = false;
			}
			Process.Start(info);
		}
	}
}
