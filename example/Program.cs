using System;
using System.IO;

namespace XBrowserPreview
{
	/// <summary>
	/// Does the host's part: "Example FILE CATEGORY DOCTYPE" previews the XML file's reports.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			BrowserPreviewer.Preview(File.ReadAllText(args[0]), uint.Parse(args[1]), uint.Parse(args[2]), 0);
		}
	}
}
