// Stand-in for the maker's framework services: command line, preferences, helpers, long paths, projects and documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Core
{
	public enum CodeReadiness
	{
		Production
	}

	public struct SMRect
	{
		public SMRect(double left, double top, double width, double height)
		{
			Left = left;
			Top = top;
			Width = width;
			Height = height;
		}

		public double Left { get; }
		public double Top { get; }
		public double Width { get; }
		public double Height { get; }
	}

	public static class ExceptionHelper
	{
		public static bool ShouldExceptionBeCaught(Exception e) =>
			!(e is OutOfMemoryException || e is StackOverflowException || e is ThreadAbortException || e is AccessViolationException);
	}

	public static class DelegateHelpers
	{
		public static void InvokeIfNotNull(Action action) => action?.Invoke();
	}

	public static class TaskExtensions
	{
		public static void IgnoreAwait(this Task task) =>
			task.ContinueWith(t => Console.WriteLine(t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
	}

	public class CommandLineArguments : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly string _commandLine;
		private readonly List<KeyValuePair<string, string>> _arguments = new List<KeyValuePair<string, string>>();

		public CommandLineArguments(string[] arguments)
		{
			_commandLine = string.Join(" ", arguments);
			foreach (string argument in arguments)
			{
				string key = argument.StartsWith("-") || argument.StartsWith("/") ? argument.Substring(1) : argument;
				int colon = key.IndexOf(':');
				_arguments.Add(new KeyValuePair<string, string>(key, colon < 0 ? null : key.Substring(colon + 1)));
			}
		}

		public int Count => _arguments.Count;

		public bool ContainsArgument(string name) => _arguments.Any(argument => IsNamed(argument, name));

		public bool TryGetArgument(string name, out string value)
		{
			value = _arguments.FirstOrDefault(argument => IsNamed(argument, name) && argument.Value != null).Value;
			return value != null;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _arguments.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() => _commandLine;

		private static bool IsNamed(KeyValuePair<string, string> argument, string name) =>
			string.Equals(argument.Key.Split(':')[0], name, StringComparison.OrdinalIgnoreCase);
	}

	public sealed class PreferencesHelper
	{
		private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			(Assembly.GetEntryAssembly() ?? typeof(PreferencesHelper).Assembly).GetName().Name, "Preferences.txt");
		private static readonly Dictionary<string, string> Values = File.Exists(FilePath)
			? File.ReadAllLines(FilePath).Select(line => line.Split('\t')).ToDictionary(parts => parts[0], parts => parts[1])
			: new Dictionary<string, string>();

		public static PreferencesHelper Instance { get; } = new PreferencesHelper();

		public static T GetPreference<T>(Type type, string name, T defaultValue) =>
			Values.TryGetValue(type.FullName + "/" + name, out string value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

		public static void SetPreference(Type type, string name, object value) =>
			Values[type.FullName + "/" + name] = Convert.ToString(value, CultureInfo.InvariantCulture);

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, Values.Select(pair => pair.Key + "\t" + pair.Value));
		}
	}
}

namespace NationalInstruments.Core.IO
{
	public static class LongPath
	{
		public static string Combine(string path1, string path2) => Path.Combine(path1, path2);

		public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);
	}

	public static class LongPathFile
	{
		public static bool Exists(string path) => File.Exists(path);

		public static Stream Open(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);
	}

	public static class LongPathDirectory
	{
		public static bool Exists(string path) => Directory.Exists(path);
	}
}

namespace NationalInstruments.SourceModel
{
	public class Project
	{
	}
}

namespace NationalInstruments.SourceModel.Envoys
{
	public interface IDocumentManager
	{
		void OpenProject(bool activate, object owner, string projectPath, object options);
	}

	public class DocumentManager : IDocumentManager
	{
		public void OpenProject(bool activate, object owner, string projectPath, object options) => Console.WriteLine("Open project: " + projectPath);
	}
}
