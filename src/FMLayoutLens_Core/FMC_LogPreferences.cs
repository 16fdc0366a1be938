/*
 * Keeps one lazily created logger that, when kLOG_TO_FILE is on, appends log lines to a text file
 * on the user's desktop. Prepare sets the file path and writes a header, and Close writes a
 * footer. Static WriteLine writes through Instance, so Instance.Prepare must run first or the path
 * stays null. While kLOG_TO_FILE is false, WriteLine returns without writing.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace FMLayoutLens_Core
{
	public sealed class FMC_LogPreferences
	{
	    static bool kLOG_TO_FILE = false;
	    static bool kLOG_TO_CONSOLE = true;
	    static bool kRESET_LOG_BETWEEN_RUNS = true; 
	    private static readonly Lazy<FMC_LogPreferences> lazy =
	        new Lazy<FMC_LogPreferences>(() => new FMC_LogPreferences());

	    public static FMC_LogPreferences Instance { get { return lazy.Value; } }


	    public string path;
	    public FMC_LogPreferences()
	    {
			
	    }

	    public void Prepare () {
			
			if ( kLOG_TO_FILE) {

			    string debugPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

			    path = Path.Combine(debugPath, "FMLayoutLens_Preference_Logging.txt");

				// Resetting leaves only the header line, so each run starts a fresh file;
				// otherwise new lines are added after the previous run's text.
				if (kRESET_LOG_BETWEEN_RUNS)
				{
				    File.WriteAllText(path, String.Empty);
				    File.WriteAllText(path, "Logging started\n");
				}
			}
		    FMC_LogPreferences.WriteLine("PREPARING DESKTOP LOGGING");
		    FMC_LogPreferences.WriteLine("-------------------------------------------");
	    }

	    public void Close () {
	    	FMC_LogPreferences.WriteLine("-------------------------------------------");
			FMC_LogPreferences.WriteLine("CLOSING LOG CONNECTION");
		}

	    public static async Task WriteLine(string text){
			if ( kLOG_TO_FILE) {
				await FMC_LogPreferences.Instance.WriteLineInst(text);
			}	
	    }

	    private async Task WriteLineInst(string text){
	        await this.FileWriteAsync(this.path, text);
	    }

		public async Task FileWriteAsync(string filePath, string message, bool append = true)
		{
		    // FileShare.None locks the file while a line is written, so an overlapping write to
		    // the same path throws an IOException; with append false the file is recreated.
		    using (var stream = new FileStream(filePath,
		        append ? FileMode.Append : FileMode.Create,
		        FileAccess.Write, FileShare.None, 4096, true))
		    using (var sw = new StreamWriter(stream))
		    {
		        await sw.WriteLineAsync(message);
		    }
		}
	}
}
