/*
 * Passes a compliance key, value and identifier to the native TAPLogData export, swallowing
 * exceptions ExceptionHelper marks as catchable so the caller continues.
 */
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.InstrumentStudio.Internal
{
	internal class NativeLicenseComplianceLogger : ILicenseComplianceLogger
	{
		public void LogLicenceComplianceData(string key, string value, string keyUid)
		{
			try
			{
				TAPLogData(key, value, keyUid);
			}
			catch (Exception e) when (Core.ExceptionHelper.ShouldExceptionBeCaught(e))
			{
			}
		}

		/// <summary>
		/// Strings are marshalled as ANSI without best-fit character substitution.
		/// </summary>
		[DllImport("nislcplib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
		static extern void TAPLogData(string key, string value, string keyUid);
	}
}
