/*
 * Tests that hardware and software usage tracking write the expected usage messages to standard
 * output. Each test builds a stub CompositionHost, registers or seeds the services a tracker asks
 * for, and runs the tracker inside Output.Capture. It then compares the captured lines with the
 * expected ones. TrackHardware and KeysAndData shape the setup and the output. Output redirects
 * file descriptor 1 rather than Console.Out, so lines written outside .NET are captured as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Constants;
using NationalInstruments.InstrumentStudio.Internal;
using NationalInstruments.PackageManagement;
using NationalInstruments.SystemManagement;
using Xunit;

namespace NationalInstruments.InstrumentStudio.Tests
{
	public class UsageTrackingTests
	{
		[Fact]
		public void HardwareTrackingLogsControllersAndDevicesAtStartAndAfterEachChange()
		{
			// The expected lines show one hardware message at start and one full device list after
			// each change. For example, adding S2 gives (4001;S1)(4002;S2), and removing S1 leaves
			// (4002;S2); the controller line appears only once.
			Device first = new Device(4001, "S1"), second = new Device(4002, "S2");
			var lines = TrackHardware(new[] { new Controller("PXIe-8880", "C1") }, new[] { first }, manager =>
			{
				manager.AddDevices(second);
				manager.RemoveDevices(first);
			});

			Assert.Equal(new[]
			{
				"IPXI_CONTROLLER_INFO Controllers: (PXIe-8880;C1)",
				"IPXI_HARDWARE_INFO Connected Devices: (4001;S1)",
				"IPXI_HARDWARE_INFO Connected Devices: (4001;S1)(4002;S2)",
				"IPXI_HARDWARE_INFO Connected Devices: (4002;S2)",
			}, KeysAndData(lines, "TAPLogData"));
		}

		[Fact]
		public void MissingSerialNumbersAreUnknownForControllersAndNoSerialForDevices()
		{
			// An empty controller serial and the "NATI S/N" placeholder are both expected to
			// become Unknown. A null device serial and the same placeholder are both expected to
			// become NoSerial.
			var lines = TrackHardware(new[] { new Controller("A", ""), new Controller("B", "NATI S/N") },
				new[] { new Device(1, null), new Device(2, "NATI S/N") }, manager => { });

			Assert.Equal(new[]
			{
				"IPXI_CONTROLLER_INFO Controllers: (A;Unknown)(B;Unknown)",
				"IPXI_HARDWARE_INFO Connected Devices: (1;NoSerial)(2;NoSerial)",
			}, KeysAndData(lines, "TAPLogData"));
		}

		[Fact]
		public void SoftwareTrackingLogsInstalledProductsAndPinAwareUsage()
		{
			var host = new CompositionHost();
			// The stub host creates and caches one PackageManagerWrapper per type, so packages
			// added here are seen by later requests to this host.
			host.GetSharedExportedValue<PackageManagerWrapper>().Packages.Add(Package("Scope", "21.0", new[] { "yes" }, new[] { "yes" }));
			// GetTempFileName creates the file, so the pin map path exists and FileIsValid is true
			// while the tracker runs.
			string pinMap = Path.GetTempFileName();
			GlobalPreferencesPinMapService.Instance.FilePath = pinMap;
			string[] lines, linesAfterFailure;
			try
			{
				lines = Output.Capture(() => new SoftwareUsageTracker(host).StartTracking());
				var failingHost = new CompositionHost();
				failingHost.Register<PackageManagerWrapper>(new FailingPackageManager());
				// A faulted package query must still let the pin-aware event through, as the
				// second Contains assertion checks.
				linesAfterFailure = Output.Capture(() => new SoftwareUsageTracker(failingHost).StartTracking());
			}
			finally
			{
				// Resetting the preference matters because the filtering test expects no pin-aware
				// event and shares this process-wide setting.
				GlobalPreferencesPinMapService.Instance.FilePath = null;
				File.Delete(pinMap);
			}

			Assert.Equal(new[]
			{
				"IPXI_SOFTWARE_INFO StoreProduct: (Scope;21.0)",
				"IPXI_SOFTWARE_INFO UserVisible: (Scope;21.0)",
			}, KeysAndData(lines, "LogMessage"));
			Assert.Contains("Usage event: pin aware used", lines);
			Assert.Contains("Usage event: pin aware used", linesAfterFailure);
		}

		[Fact]
		public void StoreAndUserVisibleProductsAreFilteredApartByTheExactValueYes()
		{
			// Matching is exact and case-sensitive. A counts as a store product because one of its
			// values is "yes", and B's "Yes" does not match. C is listed once even though "yes"
			// appears twice, and D, with no attributes, is left out.
			var host = new CompositionHost();
			host.GetSharedExportedValue<PackageManagerWrapper>().Packages.AddRange(new[]
			{
				Package("A", "1", new[] { "no", "yes" }),
				Package("B", "2", new[] { "Yes" }, new[] { "no" }),
				Package("C", "3", null, new[] { "yes", "yes" }),
				Package("D", "4"),
			});

			var lines = Output.Capture(() => new SoftwareUsageTracker(host).StartTracking());

			Assert.Equal(new[]
			{
				"IPXI_SOFTWARE_INFO StoreProduct: (A;1)",
				"IPXI_SOFTWARE_INFO UserVisible: (C;3)",
			}, KeysAndData(lines, "LogMessage"));
			Assert.DoesNotContain("Usage event: pin aware used", lines);
		}

		[Fact]
		public void FormatterKeepsEachMessageUnderTheLimitWithTheHeaderOnEach()
		{
			var messages = new List<string>();
			// The header "H: " plus 996 characters makes 999. Appending "b" would reach 1000, so
			// "b" starts a second message, which also gets the header. Empty input still yields
			// one header-only message.
			UsageDataFormatter.FormatAndLogData(new[] { new string('a', 996), "b", "c" }, "H", messages.Add);
			Assert.Equal(new[] { "H: " + new string('a', 996), "H: bc" }, messages);

			messages.Clear();
			UsageDataFormatter.FormatAndLogData(new string[0], "H", messages.Add);
			Assert.Equal(new[] { "H: " }, messages);
		}

		private static string[] TrackHardware(Controller[] controllers, Device[] devices, Action<UnifiedDeviceManager> changes)
		{
			// Devices are added before capture starts, so the first hardware message already lists
			// them. The host caches the manager per type, so later requests to it return this same
			// instance.
			var host = new CompositionHost();
			var catalog = new DiscoveryCatalog();
			catalog.Controllers.AddRange(controllers);
			host.Register<IDiscoveryCatalog>(catalog);
			var manager = host.GetSharedExportedValue<UnifiedDeviceManager>();
			manager.AddDevices(devices);
			return Output.Capture(() =>
			{
				new HardwareUsageTracker(host, new HardwareComplianceLogger(new NativeLicenseComplianceLogger())).StartTracking();
				changes(manager);
			});
		}

		/// <summary>
		/// Splits each line into at most four parts: call, key, unique identifier and data. It
		/// keeps only the key and data, so "LogMessage K id X: (a;b)" becomes "K X: (a;b)". Lines
		/// from other calls are dropped.
		/// </summary>
		private static IEnumerable<string> KeysAndData(IEnumerable<string> lines, string call) =>
			lines.Select(line => line.Split(new[] { ' ' }, 4)).Where(parts => parts[0] == call).Select(parts => parts[1] + " " + parts[3]);

		private static Package Package(string name, string version, string[] storeProduct = null, string[] userVisible = null)
		{
			// A null array leaves the attribute key absent, which is a different case from an
			// empty list.
			var package = new Package { DisplayName = name, DisplayVersion = version };
			if (storeProduct != null)
				package.Attributes["StoreProduct"] = storeProduct;
			if (userVisible != null)
				package.Attributes["UserVisible"] = userVisible;
			return package;
		}

		private class FailingPackageManager : PackageManagerWrapper
		{
			/// <summary>
			/// Returns a faulted task instead of throwing, so the failure surfaces only when the
			/// result is awaited.
			/// </summary>
			public override Task<IEnumerable<Package>> RetrieveAllInstalledPackagesAsync(CancellationToken cancellationToken) =>
				Task.FromException<IEnumerable<Package>>(new IOException("Package store unavailable"));
		}

		private class Controller : ISystemModelContent
		{
			private readonly string _model, _serial;
			public Controller(string model, string serial) { _model = model; _serial = serial; }
			public string GetModelName() => _model;
			public string GetSerialNumber() => _serial;
			public string GetUserAlias() => null;
			public IEnumerable<string> GetSupportedSoftFrontPanels() => null;
		}

		private class Device : IDeviceDescriptor
		{
			public Device(ulong productIdentifier, string serialNumber) { ProductIdentifier = productIdentifier; SerialNumber = serialNumber; }
			public string SerialNumber { get; }
			public ulong ProductIdentifier { get; }
			public DeviceType DeviceType => DeviceType.s_Dmm;
			public string DeviceName => "Dev" + ProductIdentifier;
		}
	}

	/// <summary>
	/// Captures what the process writes to standard output, the native library's output included.
	/// </summary>
	internal static class Output
	{
		[DllImport("libc")] private static extern int dup(int fd);
		[DllImport("libc")] private static extern int dup2(int fd, int target);
		[DllImport("libc")] private static extern int open(string path, int flags, int mode);
		[DllImport("libc")] private static extern int close(int fd);

		public static string[] Capture(Action action)
		{
			string path = Path.GetTempFileName();
			// Flushing first keeps earlier buffered console text out of the captured file.
			Console.Out.Flush();
			// dup keeps a copy of the real stdout so it can be restored. The temp file is opened
			// for writing only; it already exists and is empty, so no create mode is needed.
			int saved = dup(1), file = open(path, 1, 0);
			dup2(file, 1);
			try
			{
				action();
				// Flushing before the restore makes the action's buffered console text land in the
				// file.
				Console.Out.Flush();
			}
			finally
			{
				// Runs even if the action throws, so stdout always points back at its saved
				// descriptor before both copies are closed.
				dup2(saved, 1);
				close(file);
				close(saved);
			}
			string[] lines = File.ReadAllLines(path);
			File.Delete(path);
			return lines;
		}
	}
}
