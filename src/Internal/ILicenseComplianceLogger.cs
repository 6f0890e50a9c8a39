namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Interface to record instrument studio information.
	/// </summary>
	internal interface ILicenseComplianceLogger
	{
		/// <summary>
		/// This method is used to write the current instance, hardware and
		/// software data in using LogLicenceComplianceData and/or Determine Application Usage APIs.
		/// </summary>
		void LogLicenceComplianceData(string key, string value, string keyUid);
	}
}
