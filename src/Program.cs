/*
 * Starts the application by running a SampleWizard form until it closes.
 */
using System;
using System.Windows.Forms;

namespace InstallWizard.SampleWizard
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new SampleWizard());
		}
	}
}
