using NationalInstruments.Composition;
using NationalInstruments.UsageDataLogging;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Contains logic to track and log usage data via usage data logging
	/// subsystem.
	/// </summary>
	internal abstract class BaseUsageTracker:IUsageTracker
	{
		#region Public Properties

		/// <summary>
		/// Gets the Host containing the DeviceManager.
		/// </summary>
		public ICompositionHost Host { get; }
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="host">Composition host which contains the DeviceManager.</param>
		public BaseUsageTracker(ICompositionHost host)
		{
			Host = host;
		}
		#endregion

		#region Methods

		/// <inheritdoc />
		public abstract void StartTracking();

		/// <inheritdoc />
		public abstract void StopTracking();

		/// <summary>
		/// Method to format the data to be logged using the usage data logging API.
		/// </summary>
		/// <param name="dataEnum">IEnumerable of type string which contains the actual data to be logged.</param>
		/// <param name="header">Header to be prepended to all log messages.</param>
		/// <param name="key">Identification key for this data.</param>
		/// <param name="uniqueIdentifier">Unique id for this data.</param>
		/// <param name="dataLogger">Implementation of IUsageDataLogging interface.</param>
		public void LogData(IEnumerable<string> dataEnum, string header, string key, string uniqueIdentifier, IUsageDataLogging dataLogger)
		{
			// The formatter may split the data into several messages, and each one is logged with
			// the same key and identifier.
			UsageDataFormatter.FormatAndLogData(dataEnum, header, dataString =>LogDataWithMetaData(dataString, key, uniqueIdentifier, dataLogger));
		}

		private void LogDataWithMetaData(string dataString, string key, string uniqueIdentifier, IUsageDataLogging usageDataLogger)
		{
			// Each message keeps retrying until it is sent and uses the smaller size treatment.
			UsageLogMetadata metaData = UsageLogMetadata.CreateMetadata(LogMessageFrequency.KeepTryingUntilSuccessful, LogMessageSize.SmallerUsageLogTreatment);
			usageDataLogger.LogMessage(key, dataString, uniqueIdentifier, metaData);
		}

		#endregion
	}
}
