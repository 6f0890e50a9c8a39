using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Constants;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentStudio.Internal;
using NationalInstruments.InstrumentStudio.ProductDefinition;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemApi;
using NationalInstruments.SystemManagement;
using CommandLineArguments = NationalInstruments.Core.CommandLineArguments;

namespace NationalInstruments.InstrumentStudio
{
	/// <summary>
	/// Contains base implementation for a system command shell.
	/// </summary>
	public sealed class StandaloneApplicationFeatureSet : StandaloneApplicationFeatureSetBase
	{
		#region Private Fields
		/// <summary>
		/// Preference key; defaults to true, so a missing preference counts as a first launch.
		/// </summary>
		private const string IsFirstLaunchEverKey = "Is First Launch Ever";
		// Command line argument syntax for launching InstrumentStudio with a instrument
		private const string InstrumentCommandLine = "instrument"; // Example: InstrumentStudio.exe -instrument:sdw2010sa

		/// <summary>
		/// Accepted values for the instrument argument, matched ignoring case; any other name falls
		/// through to the later checks.
		/// </summary>
		private static readonly string[] _possibleSfpTypes = new[]
		{
			"NationalInstruments.InstrumentFramework.Dmm",
			"NationalInstruments.InstrumentFramework.Fgen",
			"NationalInstruments.InstrumentFramework.RFSigGen",
			"NationalInstruments.InstrumentFramework.Scope",
			"NationalInstruments.InstrumentFramework.Vps",
		};
		private string _deviceGuid;
		private string _deviceId;
		/// <summary>
		/// Static, so it spans every feature set in this process; the first HandleCommandLine call
		/// clears it.
		/// </summary>
		private static bool _firstExeInstance = true;
		private IList<IUsageTracker> _usageTrackers;
		private bool _singleDocumentEditor;
		#endregion Private Fields

		#region Public Constructors
		/// <summary>
		/// Constructs a new StandaloneApplicationFeatureSet.
		/// </summary>
		/// <param name="startupInfo">Host startup information.</param>
		public StandaloneApplicationFeatureSet(StartupInfo startupInfo) : base(startupInfo)
		{
		}
		#endregion Public Constructors

		#region Public Properties

		/// <inheritdoc />
		public override bool SingleDocumentEditor { get { return _singleDocumentEditor; } }

		/// <inheritdoc />
		public override String ApplicationNameIdentifier { get { return "InstrumentStudio"; } }
		#endregion Public Properties

		#region Public Methods

		/// <inheritdoc/>
		public override void InitializeApplication(PlatformApplication app)
		{
			base.InitializeApplication(app);
			// Fetched only for its side effect of creating the shared AutomationPipe at startup.
			Host.GetSharedExportedValue<AutomationPipe>();
		}

		/// <inheritdoc />
		public override bool InitializeFromCommandLine(Project project, CommandLineArguments arguments, Action onCompleted)
		{
			// When this class handles the arguments the base handling is skipped, but onCompleted
			// still runs.
			if (HandleCommandLine(arguments))
			{
				DelegateHelpers.InvokeIfNotNull(onCompleted);
				return true;
			}
			else
			{
				return base.InitializeFromCommandLine(project, arguments, onCompleted);
			}
		}

		/// <inheritdoc/>
		public override System.Windows.ResourceDictionary GetApplicationResources()
		{
			var applicationResources = Theme.GetThemeResources(null);
			// Merge the control template resources when running in standalone mode.
			foreach (var source in new[]
			{
				"pack://application:,,,/NationalInstruments.InstrumentStudio.ProductDefinition.Plugin;component/LauncherControls.xaml"
			})
			{
				applicationResources.MergedDictionaries.Add(
					new System.Windows.ResourceDictionary() { Source = new Uri(source, UriKind.RelativeOrAbsolute) });
			}
			return applicationResources;
		}
		#endregion Public Methods

		#region Overrides

		/// <summary>
		///  Creates a platform-generic control that represents the application's launcher.
		/// </summary>
		/// <returns>The platform-generic control instance.</returns>
		public override PlatformVisual CreateLauncherControl()
		{
			return (PlatformVisual)LauncherControl.Create(Host);
		}

		/// <summary>
		/// Creates the instrument studio logger and the usage trackers.
		/// </summary>
		protected override void InitializeAndStartUsageTrackers()
		{
			var legacyHardwareLogger = new HardwareComplianceLogger(new NativeLicenseComplianceLogger());
			_usageTrackers = new List<IUsageTracker>
			{
				new HardwareUsageTracker(Host, legacyHardwareLogger), new SoftwareUsageTracker(Host)
			};

			// Start tracking and logging data.
			foreach (var tracker in _usageTrackers)
				tracker.StartTracking();
		}
		#endregion Overrides

		#region Public Methods
		/// <summary>
		/// This method is called when the application exits, but only if it's exiting in a controlled
		/// way.
		/// </summary>
		public void SuccessfulShutdown()
		{
			if (MostRecentProjectPath == null)
				return;
			// Written with ForceWriteToPreferences so each value is saved at once.
			ForceWriteToPreferences(GetType(), "Most Recent Project", MostRecentProjectPath);
			// After a clean shutdown with a recent project, later launches reopen that project
			// instead of creating an auto-layout document.
			ForceWriteToPreferences(GetType(), IsFirstLaunchEverKey, false);
		}
		#endregion Public Methods

		#region Private Methods
		/// <summary>
		/// Checks run in a fixed order and the first match wins: single document editor, pin map,
		/// instrument, legacy device, then the empty-command-line default. Every early return
		/// leaves _firstExeInstance set.
		/// </summary>
		private bool HandleCommandLine(CommandLineArguments arguments)
		{
			var evaluatedCommandLine = false;

			
			// Command line argument checks: Example: InstrumentStudio.exe -singledocumenteditor
			if (arguments.ContainsArgument(Internal.CommandLineArguments.SingleDocumentEditor))
			{
				_singleDocumentEditor = true;
				// Returns without opening any document, so other arguments on the same command
				// line are ignored.
				return true;
			}

			//Open a new document with the pin map from the given file path.
			if (arguments.TryGetArgument("pinMap", out string pinMapFilePath))
			{
				EnablePinAwareMode(pinMapFilePath);
				CreateAutoLayoutDocument();
				return true;
			}

			// Create a new UIW Task document with the specified Instrument.
			if (arguments.TryGetArgument(InstrumentCommandLine, out string rawInstrumentName) &&
				TryGetCompatibleInstrumentName(rawInstrumentName, out string instrumentName))
			{
				// Not awaited; the method returns true before the document exists.
				ShellUtilities.CreateAndEditUnifiedTaskDocumentAsync(Host, instrumentName, InstrumentCreation.NoSelectedDevices, UnifiedTaskLayoutCreationMode.s_AutoLayout).IgnoreAwait();
				return true;
			}
			// The command line input open device finds the device on the system and opens an Instrument of the appropriate type in the device.
			// this supports the old command line processes.
			if (TryGetLegacyCommandLineArguments(arguments, out _deviceGuid, out _deviceId))
			{
				// Fire and forget; discovery can finish long after startup.
				EnsureDiscoveryAndOpenDeviceAsync().IgnoreAwait();
				return true;
			}

			// If this comes in as the Nth instance, don't handle the command line that we usually handle when launched, even if flag is set.
			if (_firstExeInstance && IsCommandLineEmpty(arguments))
			{
				// On the first launch ever, the flag is cleared before the document is created, so
				// a failure later does not repeat the first-launch path.
				if (PreferencesHelper.GetPreference(GetType(), IsFirstLaunchEverKey, true))
				{
					ForceWriteToPreferences(GetType(), IsFirstLaunchEverKey, false);
					CreateAutoLayoutDocument();
					evaluatedCommandLine = true;
				}
				else
				{
					evaluatedCommandLine = LoadMostRecentProject();
				}
			}
			// Cleared only on this path; a later instance with an empty command line then returns
			// false and leaves the work to the base class.
			_firstExeInstance = false;
			return evaluatedCommandLine;
		}

		/// <summary>
		/// The first argument with a matching prefix decides. "dev:" sets only the GUID and the
		/// others only the ID, so at most one of the outputs is not null.
		/// </summary>
		private static bool TryGetLegacyCommandLineArguments(CommandLineArguments arguments, out string deviceGuid,
			out string deviceId)
		{
			deviceGuid = null;
			deviceId = null;
			foreach (var argument in arguments)
			{
				if (TryGetValueForKey(argument.Key, "dev:", out deviceGuid)) { return true; }

#pragma warning disable 618
				if (TryGetValueForKey(argument.Key, "devID:",out deviceId)) { return true; }
				if (TryGetValueForKey(argument.Key, "device:",out deviceId)) { return true; }
#pragma warning restore 618
			}

			return false;
		}

		private static bool TryGetValueForKey(string fullArgument, string key, out string value)
		{
			value = null;
			if (fullArgument.StartsWith(key, StringComparison.OrdinalIgnoreCase))
			{
				// Everything after the prefix, ignoring case; "DEV:abc" yields "abc", and "dev:"
				// alone yields an empty string.
				value = fullArgument.Substring(key.Length);
				return true;
			}
			return false;
		}

		private static bool IsCommandLineEmpty(CommandLineArguments arguments)
		{
			// Empty only when there are no parsed arguments and the raw text is null or empty as
			// well.
			return arguments.Count == 0 && string.IsNullOrEmpty(arguments.ToString());
		}

		/// <summary>
		/// Utility method to remove our requirement for users to set prefs before being written, where we want then to be written forcefully.
		/// </summary>
		/// <param name="type">Type that should be written to.</param>
		/// <param name="optionName">What should be the name of the new key?</param>
		/// <param name="value">What its value would be.</param>
		protected override void ForceWriteToPreferences(Type type, string optionName, object value)
		{
			PreferencesHelper.SetPreference(type, optionName, value);
			PreferencesHelper.Instance.Save();
		}

		private static bool TryGetCompatibleInstrumentName(string rawInstrumentName, out string instrumentName)
		{
			instrumentName = _possibleSfpTypes.FirstOrDefault(unlocalizedInstrumentName => string.Equals(rawInstrumentName, unlocalizedInstrumentName, StringComparison.OrdinalIgnoreCase));
			return instrumentName != null;
		}

		private bool LoadMostRecentProject()
		{
			// A missing path or a deleted file returns false so startup falls back to the base
			// handling.
			if (string.IsNullOrEmpty(MostRecentProjectPath) || !LongPathFile.Exists(MostRecentProjectPath))
				return false;

			// Launch with the most recently used project
			Host.GetSharedExportedValue<IDocumentManager>().OpenProject(true, null, MostRecentProjectPath, null);
			return true;
		}

		private async Task EnsureDiscoveryAndOpenDeviceAsync()	
		{
			var discoveryManager = Host.GetSharedExportedValue<IDiscoveryManager>();
			// Waits for the first discovery on the local machine so the catalog holds the hardware
			// before it is searched.
			await discoveryManager.EnsureFirstDiscoveryAsync("localhost");

			var catalog = Host.GetSharedExportedValue<IDiscoveryCatalog>();
			var device = catalog.Hardware.FirstOrDefault(hardware => DeviceMatchesId(hardware, discoveryManager));
			if (device == null) { return; }

			var deviceAlias = device.GetUserAlias();

			var instruments = device.GetSupportedSoftFrontPanels();
			if (instruments == null) { return; }
			var firstInstrument = instruments.FirstOrDefault(instrument => instrument != "NationalInstruments.InstrumentFramework.RFSigAn");
			if (firstInstrument == null) { return; }

			await
				ShellUtilities.CreateAndEditUnifiedTaskDocumentAsync(Host, firstInstrument, new[] {deviceAlias},
					UnifiedTaskLayoutCreationMode.s_CreateBlankLayout);
		}
		private bool DeviceMatchesId(ISystemModelContent device, IDiscoveryManager discoveryManager)
		{
			// A device ID compares against the user alias; otherwise the GUID compares against the
			// driver unique ID.
			if (_deviceId != null)
			{
				return String.Equals(device.GetUserAlias(), _deviceId, StringComparison.OrdinalIgnoreCase);
			}
			IReadOnlyPropertyBag resourceData = discoveryManager.ResolveContentToResourceData<IReadOnlyPropertyBag>(device);
			// A device with no resource data gives null, which matches only a null GUID.
			return String.Equals(resourceData?.GetProperty(AttributeTag.DriverUniqueID0).ToString(), _deviceGuid, StringComparison.OrdinalIgnoreCase);
		}

		private void CreateAutoLayoutDocument()
		{
			// Only dmm supported for the auto-layout scenario at this time.
			var dmmDevices = Host.GetSharedExportedValue<UnifiedDeviceManager>().Devices.Where((device) =>
				device.DeviceType == DeviceType.s_Dmm);

			ShellUtilities.CreateAndEditUnifiedTaskDocumentAsync(Host,
					"NationalInstruments.InstrumentFramework.Document.SourceModel.UnifiedTask",
					dmmDevices.Select((descriptor) => descriptor.DeviceName),
					UnifiedTaskLayoutCreationMode.s_AutoLayout)
				.IgnoreAwait();
		}
		#endregion
	}
}
