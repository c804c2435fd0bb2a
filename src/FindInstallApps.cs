using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace InstallWizard.SampleWizard
{
	//Поиск продуктов, установленных через Windows Installer
	public class FindInstallApps
	{
		const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

		//Значения раздела продукта в Uninstall, или null, если продукт не установлен
		public Dictionary<string, object> FindApp(string productCode)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UNINSTALL_KEY + productCode))
			{
				if (key == null)
				{
					return null;
				}
				Dictionary<string, object> values = new Dictionary<string, object>();
				foreach (string name in key.GetValueNames())
				{
					values[name] = key.GetValue(name);
				}
				return values;
			}
		}
	}
}
