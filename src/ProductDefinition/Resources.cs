using System.Reflection;

namespace NationalInstruments.InstrumentStudio.ProductDefinition.Resources
{
	/// <summary>
	/// Marks the assembly that holds the product's images, such as resources/images/splashscreenimage.png.
	/// </summary>
	public static class Images
	{
	}

	/// <summary>
	/// The product's display strings.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// The name shown on the splash screen: the name of the program that runs.
		/// </summary>
		public static string ApplicationDisplayName
		{
			get { return Assembly.GetEntryAssembly()?.GetName().Name; }
		}
	}
}
