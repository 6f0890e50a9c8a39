// Stand-in for the maker's application shell, composition host and licensing: runs the startup info and feature set it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Licensing;
using NationalInstruments.Shell.Launcher;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemManagement;

namespace NationalInstruments.Composition
{
	public interface ICompositionHost
	{
		T GetSharedExportedValue<T>();
	}

	public class CompositionHost : ICompositionHost
	{
		private readonly Dictionary<Type, object> _values = new Dictionary<Type, object>();

		public void Register<T>(T value) => _values[typeof(T)] = value;

		public T GetSharedExportedValue<T>()
		{
			lock (_values)
			{
				if (!_values.TryGetValue(typeof(T), out object value))
					_values[typeof(T)] = value = Activator.CreateInstance<T>();
				return (T)value;
			}
		}
	}

	public class ComponentLocation
	{
		public ComponentLocation(string path, bool includeSubfolders, bool optional) => Path = path;

		public string Path { get; }

		public static ComponentLocation BuildLocation(Assembly assembly, string folder, bool includeSubfolders, bool optional) =>
			new ComponentLocation(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Location), folder), includeSubfolders, optional);
	}
}

namespace NationalInstruments.Licensing
{
	public interface ILicensingProvider
	{
	}

	public class PermissiveLicensingProvider : ILicensingProvider
	{
	}
}

namespace NationalInstruments.Shell
{
	public static class ShellApplication
	{
		public static void RunStandalone(StartupInfo startupInfo)
		{
			var host = new CompositionHost();
			var catalog = new DiscoveryCatalog();
			host.Register<IDiscoveryCatalog>(catalog);
			host.Register<IDiscoveryManager>(catalog);
			host.Register<IDocumentManager>(new DocumentManager());
			startupInfo.Host = host;
			startupInfo.CreateLicensingProvider();
			foreach (var location in startupInfo.ComponentPaths)
				Console.WriteLine("Component folder: " + location.Path);

			Window dynamicSplashScreen = null;
			var splashScreenShown = new ManualResetEventSlim();
			var splashScreenThread = new Thread(() =>
			{
				dynamicSplashScreen = startupInfo.CreateDynamicSplashScreenOnBackgroundThread();
				dynamicSplashScreen?.Show();
				splashScreenShown.Set();
				if (dynamicSplashScreen != null)
					Dispatcher.Run();
			}) { IsBackground = true };
			splashScreenThread.SetApartmentState(ApartmentState.STA);
			splashScreenThread.Start();
			splashScreenShown.Wait();

			IApplicationFeatureSet featureSet = startupInfo.CreateFeatureSet();
			var application = new Application();
			featureSet.InitializeApplication(new PlatformApplication(application));
			application.Resources = featureSet.GetApplicationResources();
			featureSet.InitializeFromCommandLine(new Project(), new CommandLineArguments(Environment.GetCommandLineArgs().Skip(1).ToArray()), null);
			if (dynamicSplashScreen != null)
			{
				dynamicSplashScreen.Dispatcher.Invoke(dynamicSplashScreen.Close);
				dynamicSplashScreen.Dispatcher.InvokeShutdown();
			}
			startupInfo.SplashScreen?.Close();
			Console.WriteLine($"{featureSet.ApplicationNameIdentifier}: single document editor {featureSet.SingleDocumentEditor}");
			application.Run(new Window { Title = featureSet.ApplicationNameIdentifier, Content = featureSet.CreateLauncherControl().Element });
		}
	}

	public sealed class ApplicationInfo
	{
		public ApplicationInfo(string identifier) => Identifier = identifier;

		public string Identifier { get; }
	}

	public abstract class StartupInfo
	{
		protected StartupInfo(CodeReadiness codeReadiness, string applicationIdentifier, ApplicationSplashScreen splashScreen = null)
		{
			ApplicationInfo = new ApplicationInfo(applicationIdentifier);
			SplashScreen = splashScreen;
		}

		public ApplicationInfo ApplicationInfo { get; }
		internal ApplicationSplashScreen SplashScreen { get; }
		internal ICompositionHost Host { get; set; }

		public virtual IEnumerable<ComponentLocation> ComponentPaths
		{
			get { yield return new ComponentLocation(AppDomain.CurrentDomain.BaseDirectory, true, true); }
		}

		public abstract IApplicationFeatureSet CreateFeatureSet();

		public virtual ILicensingProvider CreateLicensingProvider() => null;

		protected internal virtual Window CreateDynamicSplashScreenOnBackgroundThread() => null;
	}

	public interface IApplicationFeatureSet
	{
		bool SingleDocumentEditor { get; }
		string ApplicationNameIdentifier { get; }
		void InitializeApplication(PlatformApplication app);
		bool InitializeFromCommandLine(Project project, CommandLineArguments arguments, Action onCompleted);
		ResourceDictionary GetApplicationResources();
		PlatformVisual CreateLauncherControl();
	}

	public abstract class StandaloneApplicationFeatureSetBase : IApplicationFeatureSet
	{
		private readonly StartupInfo _startupInfo;

		protected StandaloneApplicationFeatureSetBase(StartupInfo startupInfo)
		{
			_startupInfo = startupInfo;
			Host = startupInfo.Host;
		}

		public ICompositionHost Host { get; }
		public virtual bool SingleDocumentEditor => false;
		public virtual string ApplicationNameIdentifier => _startupInfo.ApplicationInfo.Identifier;
		public string MostRecentProjectPath => PreferencesHelper.GetPreference<string>(GetType(), "Most Recent Project", null);

		public virtual void InitializeApplication(PlatformApplication app) => InitializeAndStartUsageTrackers();

		public virtual bool InitializeFromCommandLine(Project project, CommandLineArguments arguments, Action onCompleted)
		{
			DelegateHelpers.InvokeIfNotNull(onCompleted);
			return false;
		}

		public virtual ResourceDictionary GetApplicationResources() => Theme.GetThemeResources(null);

		public virtual PlatformVisual CreateLauncherControl() => (PlatformVisual)LauncherControl.Create(Host);

		protected void EnablePinAwareMode(string pinMapFilePath)
		{
			GlobalPreferencesPinMapService.Instance.FilePath = pinMapFilePath;
			PreferencesHelper.Instance.Save();
		}

		protected virtual void InitializeAndStartUsageTrackers()
		{
		}

		protected virtual void ForceWriteToPreferences(Type type, string optionName, object value) => PreferencesHelper.SetPreference(type, optionName, value);
	}

	public class ApplicationSplashScreen
	{
		private readonly SplashScreen _splashScreen;

		public ApplicationSplashScreen(SplashScreen splashScreen) => _splashScreen = splashScreen;

		public void Show() => _splashScreen.Show(false);

		public void Close() => _splashScreen.Close(TimeSpan.Zero);
	}

	public class UpdatingSplashScreen : Window
	{
		private readonly TextBlock _text = new TextBlock();

		public UpdatingSplashScreen()
		{
			WindowStyle = WindowStyle.None;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			SizeToContent = SizeToContent.WidthAndHeight;
			Background = Brushes.Black;
			Content = new Canvas { Width = 640, Height = 480, Children = { _text } };
		}

		public ApplicationInfo ApplicationInfo { get; set; }

		public string ProductName
		{
			get => _text.Text;
			set => _text.Text = value;
		}

		public SMRect TextBounds
		{
			set
			{
				Canvas.SetLeft(_text, value.Left);
				Canvas.SetTop(_text, value.Top);
				_text.Width = value.Width;
				_text.Height = value.Height;
			}
		}
	}

	public class PlatformApplication
	{
		public PlatformApplication(Application application) => Application = application;

		public Application Application { get; }
	}

	public class PlatformVisual
	{
		public PlatformVisual(UIElement element) => Element = element;

		public UIElement Element { get; }
	}

	public static class Theme
	{
		public static ResourceDictionary GetThemeResources(string themeName) => new ResourceDictionary();
	}

	public static class ShellUtilities
	{
		public static Task CreateAndEditUnifiedTaskDocumentAsync(ICompositionHost host, string documentType, IEnumerable<string> deviceNames, UnifiedTaskLayoutCreationMode layoutMode)
		{
			Console.WriteLine($"New document: {documentType} [{string.Join(", ", deviceNames)}] {layoutMode}");
			return Task.CompletedTask;
		}
	}
}

namespace NationalInstruments.Shell.Launcher
{
	public static class LauncherControl
	{
		public static object Create(ICompositionHost host) => new PlatformVisual(new TextBlock { Text = "Launcher", Margin = new Thickness(20) });
	}
}
