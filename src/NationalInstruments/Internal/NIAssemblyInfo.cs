namespace NationalInstruments.Internal
{
	internal class NIAssemblyInfo
	{
		public const string Version = "21.0.0.0";
		/// <summary>
		/// Human-readable build string kept alongside the numeric FileVersion.
		/// </summary>
		public const string ReadableFileVersion = "21.4.0f1079";
		public const string FileVersion = "21.4.0.50231";
		public const int FileBuildYear = 2021; // Four digit year
	}
}
