// Stand-in for the maker's instrument framework and discovery: holds the devices, controllers and hardware a caller gives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Constants;
using NationalInstruments.SystemApi;

namespace NationalInstruments.InstrumentFramework
{
	public interface IDeviceDescriptor
	{
		string SerialNumber { get; }
		ulong ProductIdentifier { get; }
		DeviceType DeviceType { get; }
		string DeviceName { get; }
	}

	public interface IUnifiedDeviceDiscoveryObserver
	{
		void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices);
		void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices);
		void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames);
		void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices);
	}

	public class UnifiedDeviceManager
	{
		private readonly List<IDeviceDescriptor> _devices = new List<IDeviceDescriptor>();
		private readonly List<IUnifiedDeviceDiscoveryObserver> _observers = new List<IUnifiedDeviceDiscoveryObserver>();

		public IEnumerable<IDeviceDescriptor> Devices => _devices;

		public IEnumerable<IDeviceDescriptor> AddObserver(IUnifiedDeviceDiscoveryObserver observer)
		{
			_observers.Add(observer);
			return _devices.ToList();
		}

		public void RemoveObserver(IUnifiedDeviceDiscoveryObserver observer) => _observers.Remove(observer);

		public void AddDevices(params IDeviceDescriptor[] devices)
		{
			_devices.AddRange(devices);
			_observers.ForEach(observer => observer.OnAddDevices(devices));
		}

		public void RemoveDevices(params IDeviceDescriptor[] devices)
		{
			_devices.RemoveAll(devices.Contains);
			_observers.ForEach(observer => observer.OnRemoveDevices(devices));
		}
	}

	public class AutomationPipe
	{
	}

	public static class InstrumentCreation
	{
		public static readonly IEnumerable<string> NoSelectedDevices = new string[0];
	}

	public class GlobalPreferencesPinMapService
	{
		public static GlobalPreferencesPinMapService Instance { get; } = new GlobalPreferencesPinMapService();

		public string FilePath
		{
			get => PreferencesHelper.GetPreference<string>(GetType(), "Pin Map File", null);
			set => PreferencesHelper.SetPreference(GetType(), "Pin Map File", value);
		}

		public bool FileIsValid => File.Exists(FilePath);
	}

	public class CeipLogger
	{
		public static CeipLogger UnifiedTaskUsageLoggerInstance { get; } = new CeipLogger();

		public void LogPinAwareUsed() => Console.WriteLine("Usage event: pin aware used");
	}
}

namespace NationalInstruments.InstrumentFramework.Constants
{
	public sealed class DeviceType
	{
		public static readonly DeviceType s_Dmm = new DeviceType();
	}
}

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	public sealed class UnifiedTaskLayoutCreationMode
	{
		public static readonly UnifiedTaskLayoutCreationMode s_AutoLayout = new UnifiedTaskLayoutCreationMode("auto layout");
		public static readonly UnifiedTaskLayoutCreationMode s_CreateBlankLayout = new UnifiedTaskLayoutCreationMode("blank layout");
		private readonly string _name;

		private UnifiedTaskLayoutCreationMode(string name) => _name = name;

		public override string ToString() => _name;
	}
}

namespace NationalInstruments.SystemApi
{
	public enum AttributeTag
	{
		DriverUniqueID0
	}

	public interface IReadOnlyPropertyBag
	{
		object GetProperty(AttributeTag tag);
	}
}

namespace NationalInstruments.SystemManagement
{
	public interface ISystemModelContent
	{
		string GetUserAlias();
		IEnumerable<string> GetSupportedSoftFrontPanels();
		string GetSerialNumber();
		string GetModelName();
	}

	public interface IDiscoveryCatalog
	{
		IEnumerable<ISystemModelContent> Hardware { get; }
		IEnumerable<ISystemModelContent> GetSystemControllers();
	}

	public interface IDiscoveryManager
	{
		Task EnsureFirstDiscoveryAsync(string machineName);
		T ResolveContentToResourceData<T>(ISystemModelContent content) where T : class;
	}

	public class DiscoveryCatalog : IDiscoveryCatalog, IDiscoveryManager
	{
		public List<ISystemModelContent> Hardware { get; } = new List<ISystemModelContent>();
		public List<ISystemModelContent> Controllers { get; } = new List<ISystemModelContent>();
		public Dictionary<ISystemModelContent, IReadOnlyPropertyBag> ResourceData { get; } = new Dictionary<ISystemModelContent, IReadOnlyPropertyBag>();

		IEnumerable<ISystemModelContent> IDiscoveryCatalog.Hardware => Hardware;

		public IEnumerable<ISystemModelContent> GetSystemControllers() => Controllers;

		public Task EnsureFirstDiscoveryAsync(string machineName) => Task.CompletedTask;

		public T ResolveContentToResourceData<T>(ISystemModelContent content) where T : class =>
			ResourceData.TryGetValue(content, out IReadOnlyPropertyBag data) ? data as T : null;
	}
}
