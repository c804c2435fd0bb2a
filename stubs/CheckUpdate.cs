//Заглушка службы обновлений производителя (Alnotor.Infrastructure.CheckUpdate).
//Новейшие версии продуктов берутся из файла updates.txt в рабочей папке: строки "Продукт=Версия".
using System;
using System.IO;

namespace Alnotor.Infrastructure
{
	public static class CheckUpdate
	{
		//Новейшая известная версия продукта, если она новее currentVersion, иначе null
		public static string IsUpdateAvailable(string product, Version currentVersion)
		{
			if (!File.Exists("updates.txt"))
			{
				return null;
			}
			foreach (string line in File.ReadAllLines("updates.txt"))
			{
				string[] parts = line.Split(new char[] { '=' }, 2);
				if (parts.Length == 2 && parts[0].Trim() == product && new Version(parts[1].Trim()) > currentVersion)
				{
					return parts[1].Trim();
				}
			}
			return null;
		}
	}
}
