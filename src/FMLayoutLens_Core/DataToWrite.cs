using System.Collections.Generic;

namespace FMLayoutLens_Core
{
	/// <summary>
	/// The rows of the local registration file: version, type, startDate, endDate, key and license.
	/// </summary>
	public class DataToWrite
	{
		public List<Dictionary<string, string>> theArray = new List<Dictionary<string, string>>();
	}
}
