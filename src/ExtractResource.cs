using System;
using System.IO;
using System.Reflection;

namespace InstallWizard.SampleWizard
{
	//Доступ к файлам, встроенным в программу
	public class ExtractResource
	{
		private Assembly assembly = typeof(ExtractResource).Assembly;

		//Полное имя ресурса, которое оканчивается на name, или null
		public string GetResourceFullName(string name)
		{
			foreach (string resName in assembly.GetManifestResourceNames())
			{
				if (resName.EndsWith(name))
				{
					return resName;
				}
			}
			return null;
		}

		//Запись ресурса в файл path
		public void ExtractAndSaveToFile(string name, string path)
		{
			using (Stream stream = assembly.GetManifestResourceStream(GetResourceFullName(name)))
			using (FileStream file = File.Create(path))
			{
				stream.CopyTo(file);
			}
		}
	}
}
