using NationalInstruments.InstrumentStudio.ProductDefinition.Resources;
using NationalInstruments.Shell;
using System;
using System.Reflection;
using System.Windows;


namespace NationalInstruments.InstrumentStudio
{
	/// <summary>
	/// A static class containing the program entry point.
	/// </summary>
	public static class App
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// The splash screen is built before RunStandalone so it shows while the shell loads;
			// the image path is resolved inside the assembly that holds Images.
			StandaloneApplicationStartupInfo startupInfo = new StandaloneApplicationStartupInfo(new ApplicationSplashScreen(new SplashScreen(Assembly.GetAssembly(typeof(Images)), @"resources/images/splashscreenimage.png")));
			ShellApplication.RunStandalone(startupInfo);
			// Runs only if RunStandalone returns normally, so a crash skips saving the most recent
			// project.
			startupInfo.SuccessfulShutdown();
		}
	}
}
