using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.SystemManagement;

namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Contains logic to track and log instrument hardware.
	/// </summary>
	internal sealed class HardwareUsageTracker : IUsageTracker, IUnifiedDeviceDiscoveryObserver
	{
		
		private readonly HardwareComplianceLogger _logger;
		private const string InvalidSerialCase = "NoSerial";
		private const string UnknownControllerSerial = "Unknown";
		private const string NationalInstrumentsMfgSerialNumber = "NATI S/N";

		/// <summary>
		/// Gets the Host containing the DeviceManager.
		/// </summary>
		public ICompositionHost Host { get; }

		///<summary>
		/// List of hardware devices currently inserted in chassis
		/// (Device Updates).
		///</summary>
		private readonly IList<Tuple<ulong, string>> _devicesInSystem = 
			new List<Tuple<ulong, string>>();

		public HardwareUsageTracker(ICompositionHost host, HardwareComplianceLogger logger)
		{
			Host = host;
			_logger = logger;
		}

		public void StartTracking()
		{
			var manager = Host.GetSharedExportedValue<UnifiedDeviceManager>();
			// Adding controllers
			LogControllerInfo();
			//During addtion for a Unified Task Envoy, TM will stop sending us events, hence OnAddDevices
			//will never be evoked. We will have to capture the existing devices and log them from here.
			OnAddDevices(manager.AddObserver(this).ToList());
		}

		public void StopTracking() => Host.GetSharedExportedValue<UnifiedDeviceManager>().RemoveObserver(this);

		/// <inheritdoc />
		public void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices)
		{
			foreach (IDeviceDescriptor addedDevice in addedDevices)
			{
				string validatedSerialNumber = ValidateDeviceSerialNumber(addedDevice.SerialNumber);
				// Duplicates are kept; removal takes out one matching tuple per removed device.
				_devicesInSystem.Add(Tuple.Create(addedDevice.ProductIdentifier, validatedSerialNumber));
			}
			// The whole current list is logged again after every change.
			_logger.LogDevices(_devicesInSystem);
		}


		/// <inheritdoc />
		public void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices)
		{
			foreach (IDeviceDescriptor removedDevice in removedDevices)
			{
				string validatedSerialNumber = ValidateDeviceSerialNumber(removedDevice.SerialNumber);
				_devicesInSystem.Remove(Tuple.Create(removedDevice.ProductIdentifier, validatedSerialNumber));
			}
			_logger.LogDevices(_devicesInSystem);
		}


		/// <inheritdoc />
		public void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames,
			IReadOnlyList<string> newNames)
		{
			//Do nothing, rename has no bearing on our tracking.
		}

		/// <inheritdoc />
		public void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices)
		{
			//Do nothing, update has no affect on devices with serial numbers.
		} 

		private static string ValidateDeviceSerialNumber(string serialNumber)
		{
			// There are some devices(DAQs) from which we are not allowed to
			// fetch the serial numbers and hence return back a default string
			// with value 'NoSerial'.(on the hosted slots)
			// Also serial number can be null for controllers that have no serial number(NATI S/N)
			if (string.IsNullOrEmpty(serialNumber) || serialNumber == NationalInstrumentsMfgSerialNumber) 
				serialNumber = InvalidSerialCase;
			return serialNumber;
		}

		private static string ValidateControllerSerialNumber(string serialNumber)
		{
			if (string.IsNullOrEmpty(serialNumber) || serialNumber == NationalInstrumentsMfgSerialNumber)
				serialNumber = UnknownControllerSerial;
			return serialNumber;
		}

		private void LogControllerInfo()
		{
			var catalog = Host.GetSharedExportedValue<IDiscoveryCatalog>();

			var collatedControllers = new List<Tuple<string, string>>();
			foreach (var controller in catalog.GetSystemControllers())
			{
				string serialNumber = ValidateControllerSerialNumber(controller.GetSerialNumber());
				collatedControllers.Add(Tuple.Create(controller.GetModelName(), serialNumber));
			}
			_logger.LogControllers(collatedControllers);
		}
	}
}
