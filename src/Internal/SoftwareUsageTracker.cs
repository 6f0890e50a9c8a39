using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.PackageManagement;
using NationalInstruments.UsageDataLogging;

namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Contains logic to track and log Instrument Software.
	/// </summary>
	internal sealed class SoftwareUsageTracker : BaseUsageTracker
	{
		#region Constants

		private const string SoftwareTrackingUniqueIdentifier = "XWbXZYU[aPYOXUP^";
		private const string SoftwareTrackingKey = "IPXI_SOFTWARE_INFO";
		// Corresponds to the ProductCategory element in the manifest.xml
		private const string FilterForStoreProducts = "StoreProduct";
		// Corresponds to the HiddenInUI element in the manifest.xml
		private const string FilterForUserVisibleProducts = "UserVisible";
		private const string SoftwareTrackingDataFormat = "({0};{1})";

		#endregion Constants

		#region Private Fields

		private readonly IUsageDataLogging _dataLogger;

		#endregion Private Fields

		/// <summary>
		/// Constructs a new instance of the Software Usage Tracker.
		/// </summary>
		/// <param name="host">Composition host</param>
		public SoftwareUsageTracker(ICompositionHost host) : base(host)
		{
			_dataLogger = UsageDataLoggingInitializer.Initialize(host);
		}

		#region Override Methods
		/// <summary>
		/// Initiates processing of the data while using the DataLogger.
		/// </summary>
		public override void StartTracking()
		{
			var packageManager = Host.GetSharedExportedValue<PackageManagerWrapper>();
			RetrievePackages(packageManager).IgnoreAwait();

			// track and log aware usage
			TrackPinAwareUsageOnApplicationLaunch();
		}

		/// <summary>
		/// Stops tracking; nothing needs to be done.
		/// </summary>
		public override void StopTracking()
		{
		}
		#endregion Override Methods

		#region Private Methods

		/// <summary>
		/// Extracts required software packages from all installed packages.
		/// </summary>
		/// <param name="allInstalledPackages">IEnumerable of type package.</param>
		/// <param name="packageType">User visible or store product</param>
		/// <returns>IEnumerable of type string which contains all the required packages.</returns>
		private static IEnumerable<string> ExtractRequiredPackages(
			IEnumerable<Package> allInstalledPackages,
			string packageType)
		{
			var list = new List<string>();
			foreach (var package in allInstalledPackages)
			{
				if (package.Attributes.TryGetValue(packageType, out var attribute))
				{
					foreach (var value in attribute)
					{
						// A package is counted once as soon as any value of the attribute is
						// exactly "yes"; the match is case-sensitive.
						if (value != @"yes")
							continue;

						var name = package.DisplayName;
						var version = package.DisplayVersion;
						list.Add(string.Format(SoftwareTrackingDataFormat, name, version));
						break;
					}
				}
			}
			return list;
		}

		/// <summary>
		/// This method is used to retrieve the installed software. This method also
		/// asynchronously formats the data and 
		/// logs it.
		/// </summary>
		private async Task RetrievePackages(PackageManagerWrapper packageManager)
		{
			var allInstalledPackages =
				await packageManager.RetrieveAllInstalledPackagesAsync(CancellationToken.None);
			// Store products and user-visible products are logged separately, so one package can
			// appear in both.
			ExtractAndLogData(allInstalledPackages, FilterForStoreProducts);
			ExtractAndLogData(allInstalledPackages, FilterForUserVisibleProducts);
		}

		/// <summary>
		/// Extract and log usage data.
		/// </summary>
		/// <param name="allInstalledPackages">Installed packages as IEnumerable.</param>
		/// <param name="packageType">Package Type</param>
		private void ExtractAndLogData(
			IEnumerable<Package> allInstalledPackages,
			string packageType)
		{
			var requiredSoftwarePackages = ExtractRequiredPackages(
				allInstalledPackages, packageType);
			LogPackagesUsingCeip(requiredSoftwarePackages, packageType);
		}

		/// <summary>
		/// This method takes in the installed software packages and uses the logger
		/// to log the data through CEIP.
		/// </summary>
		/// <param name="requiredSoftwarePackages">IEnumerable of string which
		/// contains the software To be logged as CEIP.</param>
		private void LogPackagesUsingCeip(IEnumerable<string> requiredSoftwarePackages, string packageType)
		{
			// The package type is used as the message header, for example "StoreProduct:
			// (Name;1.0)".
			LogData(requiredSoftwarePackages, packageType, SoftwareTrackingKey,
				SoftwareTrackingUniqueIdentifier, _dataLogger);
		}

		/// <summary>
		/// Determines from the global pin map preferences whether pin aware usage is being used
		/// and logs the usage.
		/// </summary>
		private void TrackPinAwareUsageOnApplicationLaunch()
		{
			//if global prefs map is valid, track aware usage on app launch
			if (GlobalPreferencesPinMapService.Instance.FileIsValid)
			{
				CeipLogger.UnifiedTaskUsageLoggerInstance.LogPinAwareUsed();
			}
		}

		#endregion
	}
}
