//Заглушка Windows Installer (msiexec.exe). Вызов: msiexec.exe /i пакет СВОЙСТВО=ЗНАЧЕНИЕ ...
//Пакет заглушки - текстовый файл строк СВОЙСТВО=ЗНАЧЕНИЕ (как таблица Property настоящего пакета)
//с ProductCode, ProductName и ProductVersion. Продукт регистрируется в разделе Uninstall
//с DisplayName, DisplayVersion и переданными свойствами. Нечитаемый пакет: код 1603, ничего не регистрируется.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

static class Program
{
	const int ERROR_INSTALL_FAILURE = 1603;

	static int Main(string[] args)
	{
		if (args.Length < 2 || args[0].ToLower() != "/i")
		{
			return ERROR_INSTALL_FAILURE;
		}
		Dictionary<string, string> package = new Dictionary<string, string>();
		try
		{
			foreach (string line in File.ReadAllLines(args[1]))
			{
				string[] parts = line.Split(new char[] { '=' }, 2);
				if (parts.Length == 2)
				{
					package[parts[0].Trim()] = parts[1].Trim();
				}
			}
		}
		catch (IOException)
		{
			return ERROR_INSTALL_FAILURE;
		}
		if (!package.ContainsKey("ProductCode") || !package.ContainsKey("ProductName") || !package.ContainsKey("ProductVersion"))
		{
			return ERROR_INSTALL_FAILURE;
		}
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + package["ProductCode"]))
		{
			key.SetValue("DisplayName", package["ProductName"]);
			key.SetValue("DisplayVersion", package["ProductVersion"]);
			for (int i = 2; i < args.Length; i++)
			{
				string[] property = args[i].Split(new char[] { '=' }, 2);
				if (property.Length == 2)
				{
					key.SetValue(property[0], property[1]);
				}
			}
		}
		Console.WriteLine("Установлен " + package["ProductName"] + " " + package["ProductVersion"]);
		return 0;
	}
}
