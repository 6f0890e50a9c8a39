namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Command line arguments processed by Instrument Studio.
	/// </summary>
	internal static class CommandLineArguments
	{
		/// <summary>
		/// Prefix string for all command line arguments 
		/// Example: InstrumentStudio.exe -instrument:scope
		/// </summary>
		public const string CommandPrefix = "-";

		/// <summary>
		/// Command line input to open device with the specified GUID in Instrument Studio.
		/// Example: InstrumentStudio.exe /device:08208015-a6c8-47f5-bd3f-6b3b52b35b57
		/// </summary>
		public const string OpenDevice = "/device:";

		/// <summary>
		/// Command line input to open Instrument Studio in single-instrument mode. In this mode
		/// users will not be able to add devices through the Instrumnet UI and will be restricted to
		/// the instrument specified in the command line argument. 
		/// Note that this Argument must always be used with an Instrument name e.g "vps" or "scope".
		/// Example: InstrumentStudio.exe /instrument:scope /singledocumenteditor 
		/// </summary>
		public const string SingleDocumentEditor = "singledocumenteditor";
	}
}
