using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentStudio.Internal
{
	/// <summary>
	/// Helper class to format usage data with proper headers and length constraints.
	/// </summary>
	internal static class UsageDataFormatter
	{
		#region Constants

		// We can not upload data more than 1000 characters due to validation
		// from application insights.
		private const int MaximumCharacterLimit = 1000;
		private const string HeaderFormat = "{0}: ";
		#endregion Constants

		#region Methods
		/// <summary>
		/// This method is used to concatenate the data strings into one usage log message and
		/// appends the header in the beginning of the log message.
		/// </summary>
		public static void FormatAndLogData(IEnumerable<string> dataEnum, string header, Action<string> logAction)
		{
			var stringList = new List<string>();
			var headerString = string.Format(HeaderFormat, header);
			stringList.Add(headerString);
			int headerStringLength = headerString.Length;
			int totalStringLength = headerStringLength;

			foreach (var item in dataEnum)
			{
				// A message is flushed before the item that would bring it to 1000 characters or
				// more, so each message stays under the limit unless one item is itself that long.
				if (totalStringLength + item.Length >= MaximumCharacterLimit)
				{
					// If the first item is already too long, a message holding only the header is
					// sent first.
					logAction.Invoke(string.Join(String.Empty, stringList));
					stringList.Clear();

					stringList.Add(string.Format(HeaderFormat, header));
					totalStringLength = headerStringLength;
				}

				stringList.Add(item);
				totalStringLength += item.Length;
			}
			// Always sends the last message, so empty input still logs the header alone.
			logAction.Invoke(string.Join(String.Empty, stringList));
		}
		#endregion
	}
}
