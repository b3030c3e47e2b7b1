using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XBrowserPreview
{
	/// <summary>
	/// Each test previews as a host does and reads what the stand-in browser (stubs/xdg-open) logged
	/// after its own call. The tests share Xtemp and the worker's cleanup, so they stay in one class.
	/// </summary>
	public class BrowserPreviewerTests
	{
		const string Data = "<case><client>Ada Lovelace</client><income>5400</income></case>";
		static readonly string TempDir = Path.GetTempPath() + "Xtemp";
		static readonly string Log = Path.GetTempPath() + "xdg-open.log";

		[Fact]
		public void CaseOpensMainScreenThenGuidelineSummaryWithTheData()
		{
			var pages = Preview(1, 3, 2);
			Assert.Equal(new[] { "MainScreen.html", "GuidelineSummary.html" }, Names(pages));
			Assert.Contains("<h1>Main Screen</h1>", pages[0]);
			Assert.Contains("<h1>Guideline Summary</h1>", pages[1]);
			Assert.All(pages, page => Assert.Contains("<td>Ada Lovelace</td>", page));
		}

		[Fact]
		public void QbidOpensQbidData()
		{
			Assert.Equal(new[] { "QBIDData.html" }, Names(Preview(2, 1, 1)));
		}

		[Fact]
		public void ArrearsTotalsOpensTotalsAlone()
		{
			Assert.Equal(new[] { "Totals.html" }, Names(Preview(4, 2, 1)));
		}

		[Fact]
		public void PropertyOpensPropertyItemsWhateverTheDocType()
		{
			Assert.Equal(new[] { "PropertyItems.html" }, Names(Preview(8, 0, 1)));
		}

		[Fact]
		public void BonusesOpenVariableBonusThenAnnualIncomeVariation()
		{
			Assert.Equal(new[] { "VariableBonus.html", "AnnualIncomeVariation.html" }, Names(Preview(16, 6, 2)));
		}

		[Fact]
		public void TimeshareOpensTimeshare()
		{
			Assert.Equal(new[] { "Timeshare.html" }, Names(Preview(32, 0, 1)));
		}

		[Fact]
		public void SeveralCategoriesOpenInOneCall()
		{
			Assert.Equal(new[] { "MainScreen.html", "Summary.html" }, Names(Preview(5, 1, 2)));
		}

		[Fact]
		public void PagesAreCleanedBeforeAndAfterARun()
		{
			Directory.CreateDirectory(TempDir);
			File.WriteAllText(Path.Combine(TempDir, "MainScreen.html"), "left from before");
			// Were the old page still there, the new one would be named MainScreen_mmss.html.
			// Preview itself waits until no .html is left after the run.
			Assert.Equal(new[] { "MainScreen.html" }, Names(Preview(1, 1, 1)));
		}

		[Fact]
		public void DataThatIsNotXmlIsReportedForEachReportAndOpensNothing()
		{
			long start = LogLength();
			string marker = Path.Combine(TempDir, "marker.html");
			try
			{
				BrowserPreviewer.Preview("not xml", 1, 3, 0);
				CloseBox("DoPreview");
				// GuidelineSummary is still tried after MainScreen failed.
				CloseBox("DoPreview");
				File.WriteAllText(marker, "");
				WaitFor(() => !File.Exists(marker));
				Assert.Empty(Opened(start));
			}
			finally
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
					box.Invoke(new MethodInvoker(box.Close));
			}
		}

		[Fact]
		public void AReportWhoseTransformFailsLeavesItsPageClosedForTheCleanup()
		{
			string page = Path.Combine(TempDir, "MainScreen.html");
			// The data parses, but the page's writer refuses the control character it holds.
			BrowserPreviewer.Preview("<case><client>Ada&#1;</client></case>", 1, 1, 0);
			CloseBox("DoPreview");
			// A writer still open on the page would hold it and keep the cleanup from deleting it.
			using (new FileStream(page, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
			WaitFor(() => !File.Exists(page));
		}

		/// <summary>
		/// Previews and waits until the run is over, its pages opened and Xtemp cleaned after it.
		/// Returns what the browser was handed, a page an entry: its file name, a line break, the page.
		/// </summary>
		static string[] Preview(uint category, uint docType, int pages)
		{
			long start = LogLength();
			BrowserPreviewer.Preview(Data, category, docType, 0);
			string[] opened = null;
			WaitFor(() => (opened = Opened(start)).Length >= pages && !Directory.EnumerateFiles(TempDir, "*.html").Any());
			return opened;
		}

		static string[] Opened(long start)
		{
			using (var stream = new FileStream(Log, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
			{
				stream.Position = start;
				string text = new StreamReader(stream).ReadToEnd();
				return text.Split(new[] { "opened " + TempDir + "/" }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		static long LogLength()
		{
			return File.Exists(Log) ? new FileInfo(Log).Length : 0;
		}

		static string[] Names(string[] pages)
		{
			return pages.Select(page => page.Substring(0, page.IndexOf('\n'))).ToArray();
		}

		static void CloseBox(string caption)
		{
			Form box = null;
			WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == caption && form.IsHandleCreated)) != null);
			box.Invoke(new MethodInvoker(box.Close));
			WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(box));
		}

		static void WaitFor(Func<bool> done)
		{
			var deadline = DateTime.Now.AddSeconds(40);
			while (!done())
			{
				Assert.True(DateTime.Now < deadline, "timed out");
				Thread.Sleep(100);
			}
		}
	}
}
