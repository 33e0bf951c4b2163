/*
 * Declares the scan lifecycle: run the work, finish with a report outcome, then pause, resume or
 * stop.
 */
using System;

namespace NXExchangeScannerFramework
{
	public interface IScanProcessBase
	{
		void DoWork();
		void Finished(string reportDBLocation, string versionNumber, Exception ex, out bool reportGenerationError);
		void Pause();
		void Resume();
		void Stop();
	}
}
