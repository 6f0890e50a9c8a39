/*
 * Builds usage records for system controllers and devices and sends them through an injected
 * license-compliance logger. Each pair is formatted as one "(first;second)" entry, and
 * UsageDataFormatter batches the entries under a header. Each resulting message goes out with a
 * key and identifier fixed for that record kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentStudio.Internal
{

	/// <summary>
	/// CLR wrapper on top of native API for recording Instrument Studio hardware for usage tracking. 
	/// </summary>
	internal class HardwareComplianceLogger
	{
		private const string HardwareTrackingUID = "XWbXOKaKaPYOXUP^";
		private const string HardwareTrackingKey = "IPXI_HARDWARE_INFO";
		/// <summary>
		/// Shared by controllers and devices; for example, a device tuple (1234, "ABC") becomes
		/// "(1234;ABC)".
		/// </summary>
		private const string HardwareTrackingDataFormat = "({0};{1})";
		private const string HardwareTrackingHeader = "Connected Devices";
		private const string ControllerTrackingUID = "XWbXJY][\\^SVTYS]MY";
		private const string ControllerTrackingKey = "IPXI_CONTROLLER_INFO";
		private const string ControllerTrackingHeader = "Controllers";

		private readonly ILicenseComplianceLogger _licenseComplianceLogger;

		public HardwareComplianceLogger(ILicenseComplianceLogger licenseComplianceLogger)
		{
			_licenseComplianceLogger = licenseComplianceLogger;
		}

		public void LogControllers(IEnumerable<Tuple<string, string>> controllers)
		{
			// UsageDataFormatter always makes a final callback, so an empty controller list still
			// logs one message holding only "Controllers: ".
			UsageDataFormatter.FormatAndLogData(controllers.Select(controller =>
			string.Format(HardwareTrackingDataFormat, controller.Item1, controller.Item2)),
			ControllerTrackingHeader, dataString =>
			{
				_licenseComplianceLogger.LogLicenceComplianceData(ControllerTrackingKey, dataString, ControllerTrackingUID);
			});
		}

		public void LogDevices(IEnumerable<Tuple<ulong, string>> devices)
		{
			// Whatever sequence is passed is logged whole; HardwareUsageTracker passes its full
			// current device list on every add or remove.
			UsageDataFormatter.FormatAndLogData(devices.Select(device =>
			string.Format(HardwareTrackingDataFormat, device.Item1, device.Item2)),
			HardwareTrackingHeader, dataString =>
			{
				_licenseComplianceLogger.LogLicenceComplianceData(HardwareTrackingKey, dataString, HardwareTrackingUID);
			});
		}
	}
}
