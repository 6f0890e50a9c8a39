namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Defines the tracker interface.
	/// </summary>
	internal interface IUsageTracker
	{
		#region Methods

		/// <summary>
		/// Tracks usage information.
		/// </summary>
		void StartTracking();

		/// <summary>
		/// Stops tracking usage information.
		/// </summary>
		void StopTracking();
		#endregion
	}
}
