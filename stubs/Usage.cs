// Stand-in for the maker's usage data logging and package manager: prints each usage message, returns the packages it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Composition;

namespace NationalInstruments.UsageDataLogging
{
	public enum LogMessageFrequency
	{
		KeepTryingUntilSuccessful
	}

	public enum LogMessageSize
	{
		SmallerUsageLogTreatment
	}

	public class UsageLogMetadata
	{
		public static UsageLogMetadata CreateMetadata(LogMessageFrequency frequency, LogMessageSize size) => new UsageLogMetadata();
	}

	public interface IUsageDataLogging
	{
		void LogMessage(string key, string data, string uniqueIdentifier, UsageLogMetadata metadata);
	}

	public static class UsageDataLoggingInitializer
	{
		public static IUsageDataLogging Initialize(ICompositionHost host) => new PrintingUsageDataLogging();

		private class PrintingUsageDataLogging : IUsageDataLogging
		{
			public void LogMessage(string key, string data, string uniqueIdentifier, UsageLogMetadata metadata) =>
				Console.WriteLine($"LogMessage {key} {uniqueIdentifier} {data}");
		}
	}
}

namespace NationalInstruments.PackageManagement
{
	public class Package
	{
		public string DisplayName { get; set; }
		public string DisplayVersion { get; set; }
		public Dictionary<string, IEnumerable<string>> Attributes { get; } = new Dictionary<string, IEnumerable<string>>();
	}

	public class PackageManagerWrapper
	{
		public List<Package> Packages { get; } = new List<Package>();

		public virtual Task<IEnumerable<Package>> RetrieveAllInstalledPackagesAsync(CancellationToken cancellationToken) =>
			Task.FromResult<IEnumerable<Package>>(Packages.ToList());
	}
}
