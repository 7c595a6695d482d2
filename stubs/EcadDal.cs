// Stand-in for ECT.ECAD.DAL, the promis.e data layer: its error log, which writes to standard error.
using System;
using ECT.ECAD.API;

namespace ECT.ECAD.DAL
{
	/// <summary>
	/// level of a logged message
	/// </summary>
	public enum dt_level
	{
		Exception,
	}

	/// <summary>
	/// the application's error log
	/// </summary>
	public static class ErrorLog
	{
		public static void ShowError(Exception ex, dt_level level, string message)
		{
			Console.Error.WriteLine("{0}: {1} {2}", level, ex, message);
		}

		public static void ShowError(Exception ex, __SEVERESTATUS status, string message = null)
		{
			Console.Error.WriteLine("{0}: {1} {2}", status, ex, message);
		}

		public static void Out(string title, string message, bool timed = false)
		{
			Console.Error.WriteLine(timed ? "{0:T} {1}{2}" : "{1}{2}", DateTime.Now, title, message);
		}
	}
}
