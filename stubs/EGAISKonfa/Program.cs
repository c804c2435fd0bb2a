//Заглушка установщика шаблона базы ЕГАИС. Вызов: EGAISKonfa.exe SilentInstallTemplate newappmode=Server|Device|RemoteServer
//Записывает, какую базу и в каком режиме ее просили создать, строкой в EGAISKonfa.log в рабочей папке.
using System;
using System.IO;

static class Program
{
	static int Main(string[] args)
	{
		string mode = null;
		foreach (string arg in args)
		{
			if (arg.StartsWith("newappmode="))
			{
				mode = arg.Substring("newappmode=".Length);
			}
		}
		if (Array.IndexOf(args, "SilentInstallTemplate") < 0 || mode == null)
		{
			return 1;
		}
		File.AppendAllText("EGAISKonfa.log", "EGAIS newappmode=" + mode + Environment.NewLine);
		return 0;
	}
}
