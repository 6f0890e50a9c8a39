/*
 * Supplies startup settings for the standalone application. It shows the splash screen when
 * constructed. It adds an Addons folder to the component search paths, plus an extra plugins
 * folder if ProtectedPreferences.xml names one. It creates the feature set and a permissive
 * licensing provider, and passes a clean-shutdown notice on to that feature set. The feature set
 * is kept in a field only so the shutdown notice can reach it.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.InstrumentStudio.ProductDefinition.Resources;
using NationalInstruments.Licensing;
using NationalInstruments.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace NationalInstruments.InstrumentStudio
{
	/// <summary>
	/// Contains startup information for a SystemCommandShell that doesn't run as a PackagedApplication.
	/// </summary>
	public sealed class StandaloneApplicationStartupInfo : StartupInfo
	{
		#region Fields
		internal const string ApplicationIdentifier = "InstrumentStudio";
		private StandaloneApplicationFeatureSet _applicationFeatureSet;
        #endregion Fields

        /// <summary>
        /// Constructs a new StandaloneApplicationStartupInfo.
        /// </summary>
        /// <param name="splashScreen">The splashscreen to show on the app startup.</param>
        public StandaloneApplicationStartupInfo(ApplicationSplashScreen splashScreen)
			: base(CodeReadiness.Production, ApplicationIdentifier, splashScreen: splashScreen)
		{
			// Shown as soon as this object exists, which in Main is before RunStandalone starts
			// the shell.
			splashScreen.Show();
		}

		#region Public Properties

		/// <inheritdoc />
		public override IEnumerable<ComponentLocation> ComponentPaths
		{
			get {
				var additionalLocations = new List<ComponentLocation>();
				// Add the additional plugins folder.
				additionalLocations.Add(ComponentLocation.BuildLocation(GetType().Assembly, "Addons", true, true));
				string pluginsFolder = GetAdditionalPluginsLocation();
				// A null, empty or nonexistent path is skipped, leaving only Addons added.
				if (!string.IsNullOrEmpty(pluginsFolder) && LongPathDirectory.Exists(pluginsFolder))
				{
					additionalLocations.Add(new ComponentLocation(pluginsFolder, true, true));
				}
				// Extra locations come after the base class's paths rather than replacing them.
				return base.ComponentPaths.Concat(additionalLocations);
			}
		}
		#endregion Public Properties

		#region Methods
		/// <inheritdoc />
		public override IApplicationFeatureSet CreateFeatureSet()
		{
			_applicationFeatureSet = new StandaloneApplicationFeatureSet(this);
			return _applicationFeatureSet;
		}

		/// <inheritdoc />
		public override ILicensingProvider CreateLicensingProvider()
		{
			return new PermissiveLicensingProvider();
		}

		/// <summary>
		/// Passes down to the feature set when the application is exiting cleanly.
		/// </summary>
		public void SuccessfulShutdown()
		{
			// Does nothing if CreateFeatureSet has not run yet.
			_applicationFeatureSet?.SuccessfulShutdown();
		}
		#endregion Methods

		#region Protected Methods

		/// <inheritdoc />
		protected override Window CreateDynamicSplashScreenOnBackgroundThread()
		{
			var splashScreen = new UpdatingSplashScreen
			{
				Foreground = new SolidColorBrush(Colors.White),
				ApplicationInfo = ApplicationInfo,
				ProductName = InstrumentStudio.ProductDefinition.Resources.Strings.ApplicationDisplayName,
				TextBounds = new SMRect(20, 397, 600, 32),
				FontFamily = new FontFamily("Global Monospace"),
				FontSize = 11d
			};
			return splashScreen;
		}

		#endregion Protected Methods

		#region Private Methods

		private string GetAdditionalPluginsLocation()
		{
			try
			{
				// Failure to find this file is not an error; the method then returns null.
				string pluginsLocationFile = LongPath.Combine(LongPath.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "ProtectedPreferences.xml");
				if (LongPathFile.Exists(pluginsLocationFile))
				{
					using(var stream = LongPathFile.Open(pluginsLocationFile, FileMode.Open, FileAccess.Read))
					{
						XmlDocument document = new XmlDocument();
						document.Load(stream);
						XmlNodeList nodes = document.GetElementsByTagName("AdditionalPluginsLocation");
						if (nodes.Count > 0)
						{
							// Only the first matching element counts, and its first child's value
							// is its text; an element with no children yields null.
							return nodes[0].FirstChild?.Value;
						}
					}
				}
			}
			catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
			{}
			// Reached when the file is absent, has no matching element, or throws a caught read or
			// parse error, so a bad file only drops the extra folder.
			return null;
		}
        #endregion Private Methods
    }
}
