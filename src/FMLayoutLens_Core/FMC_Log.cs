/*
 * Writes each log line to the console unless kLOG_TO_CONSOLE is false.
 */
using System;

namespace FMLayoutLens_Core
{
	public static class FMC_Log
	{
		static bool kLOG_TO_CONSOLE = true;

		public static void WriteLine(string text)
		{
			if (kLOG_TO_CONSOLE) {
				Console.WriteLine(text);
			}
		}
	}
}
