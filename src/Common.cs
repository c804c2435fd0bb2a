using System;
using System.Collections.Generic;

namespace InstallWizard.SampleWizard
{
	//Общие константы и сведения установщика
	public static class Common
	{
		//Код продукта (ProductCode) платформы в Windows Installer
		public const string MOBILE_SMARTS_MSI_PRODUCT_ID = "{238AEE00-1B0F-4EEE-B4C0-10129F97B695}";

		//Имя файла дистрибутива платформы: его сохраняет загрузка и его ищет диалог выбора файла
		public const string appMobileSmartsFile = "MobileSMARTS.msi";

		//Имя встроенного в программу установщика шаблона базы ЕГАИС
		public const string EGAISKonfa = "EGAISKonfa.exe";

		//Компонент, извлекаемый из ресурсов при регистрации COM-компонент
		public class LicenseFile
		{
			public string _name;
			public bool _register;
		}

		public static LicenseFile[] commonDll = new LicenseFile[0];

		//Версия установленной платформы, как ее записал Windows Installer
		public static Version GetMsiPlatformVersion()
		{
			Dictionary<string, object> app = new FindInstallApps().FindApp(MOBILE_SMARTS_MSI_PRODUCT_ID);
			if (app == null || !app.ContainsKey("DisplayVersion"))
			{
				return null;
			}
			return new Version(app["DisplayVersion"].ToString());
		}
	}
}
