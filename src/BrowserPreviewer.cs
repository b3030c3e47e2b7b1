/*
 * Renders XML data into HTML pages through XSLT stylesheets embedded in the assembly, then opens
 * each page with its default program. Preview starts a separate thread that runs PreviewDocument.
 * PreviewDocument clears old pages, tests the category and docType bit masks, and calls DoPreview
 * once for each selected document, using a name from one of the per-category dictionaries. That
 * name picks both the embedded stylesheet and the output file in the Xtemp folder under the system
 * temp path. After a fixed wait, leftover pages are deleted again, and errors in each stage are
 * shown in a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace XBrowserPreview
{
	public class BrowserPreviewer
	{
		/// <summary>
		/// Returns at once; category and docType are bit masks built from Category and DocType
		/// values, so category 1 with docType 3 previews MainScreen and GuidelineSummary.
		/// </summary>
		public static void Preview(string data, uint category, uint docType, uint flags)
		{
			// The work runs on its own thread, so the caller is not held while pages render or
			// during the 20-second wait before cleanup.
			var trd = new System.Threading.Thread(() =>
			{
				PreviewDocument(data, category, docType);
			});
			trd.Start();
		}

		private static void PreviewDocument(string data, uint category, uint docType)
		{
			try
			{
				// cleanup old docs
				CleanupOldDocs();

				// xcase 
				if ((category & (uint)(Category.XCase)) == (uint)(Category.XCase))
				{
					// Each test needs the flag's bit to be set, and the tests run in this order,
					// so pages open in this order when several bits are set.
					if ((docType & (uint)(DocType.MainScreen)) == (uint)(DocType.MainScreen))
						DoPreview(data, XCaseNames[DocType.MainScreen]);
					if ((docType & (uint)(DocType.GuidelineSummary)) == (uint)(DocType.GuidelineSummary))
						DoPreview(data, XCaseNames[DocType.GuidelineSummary]);
					if ((docType & (uint)(DocType.Settings)) == (uint)(DocType.Settings))
						DoPreview(data, XCaseNames[DocType.Settings]);
					if ((docType & (uint)(DocType.DataDetail)) == (uint)(DocType.DataDetail))
						DoPreview(data, XCaseNames[DocType.DataDetail]);
                    if ((docType & (uint)(DocType.FormalReport)) == (uint)(DocType.FormalReport))
                        DoPreview(data, XCaseNames[DocType.FormalReport]);
                    if ((docType & (uint)(DocType.PrintedOrders)) == (uint)(DocType.PrintedOrders))
                        DoPreview(data, XCaseNames[DocType.PrintedOrders]);
                    if ((docType & (uint)(DocType.ClientFinancialSummary)) == (uint)(DocType.ClientFinancialSummary))
                        DoPreview(data, XCaseNames[DocType.ClientFinancialSummary]);
                    if ((docType & (uint)(DocType.FindingsAndRebuttals)) == (uint)(DocType.FindingsAndRebuttals))
                        DoPreview(data, XCaseNames[DocType.FindingsAndRebuttals]);
                    if ((docType & (uint)(DocType.IncomeAndExpenses)) == (uint)(DocType.IncomeAndExpenses))
                        DoPreview(data, XCaseNames[DocType.IncomeAndExpenses]);
                }

                // qbid
                if ((category & (uint)(Category.XQBID)) == (uint)(Category.XQBID))
                {
                    // there is currently just one document for QBID
                    if ((docType & (uint)(DocType.QBIDData)) == (uint)(DocType.QBIDData))
                        DoPreview(data, XQBIDNames[DocType.MainScreen]);
                }

                // arrears
                if ((category & (uint)(Category.XArrears)) == (uint)(Category.XArrears))
                {
                    // ej130A
                    if ((docType & (uint)(DocType.Summary)) == (uint)(DocType.Summary))
                        DoPreview(data, XArrearsNames[DocType.MainScreen]);
                    // DocType members that share a value are aliases, so XArrearsNames is keyed by
                    // first-family names: Totals (2) equals GuidelineSummary and looks up the page
                    // named Totals.
                    if ((docType & (uint)(DocType.Totals)) == (uint)(DocType.Totals))
                        DoPreview(data, XArrearsNames[DocType.GuidelineSummary]);
                    if ((docType & (uint)(DocType.Items)) == (uint)(DocType.Items))
                        DoPreview(data, XArrearsNames[DocType.Settings]);
                    if ((docType & (uint)(DocType.EJ130Info)) == (uint)(DocType.EJ130Info))
                        DoPreview(data, XArrearsNames[DocType.DataDetail]);
                    if ((docType & (uint)(DocType.XarrearsSettings)) == (uint)(DocType.XarrearsSettings))
                        DoPreview(data, XArrearsNames[DocType.FormalReport]);
                }

                // property
                if ((category & (uint)(Category.XProperty)) == (uint)(Category.XProperty))
				{
					// there is currently 1 document for Property
					DoPreview(data, XPropertyNames[DocType.MainScreen]);
				}

				// bonuses
				if ((category & (uint)(Category.XBonuses)) == (uint)(Category.XBonuses))
				{
					// follow pdf printout order
					if ((docType & (uint)(DocType.AnnualBonus)) == (uint)(DocType.AnnualBonus))
						DoPreview(data, XBonusNames[DocType.MainScreen]);
					// The same aliasing applies here: VariableBonus is 2, so the GuidelineSummary
					// key yields the VariableBonus page.
					if ((docType & (uint)(DocType.VariableBonus)) == (uint)(DocType.VariableBonus))
						DoPreview(data, XBonusNames[DocType.GuidelineSummary]);
					if ((docType & (uint)(DocType.AnnualIncomeVariation)) == (uint)(DocType.AnnualIncomeVariation))
						DoPreview(data, XBonusNames[DocType.Settings]);
					if ((docType & (uint)(DocType.VariableIncomeVariation)) == (uint)(DocType.VariableIncomeVariation))
						DoPreview(data, XBonusNames[DocType.DataDetail]);
				}

				// timeshare
				if ((category & (uint)(Category.XTimeshare)) == (uint)(Category.XTimeshare))
				{
					// there is currently 1 timeshare document
					DoPreview(data, XTimeshareNames[DocType.MainScreen]);
				}

				//
				// DLL will never exit until the documents are closed by the user, so don't allow a clean up after the
				// documents are closed since the documents have not been released by the browser.
				//
				System.Threading.Thread.Sleep(20000);
				// This second pass deletes pages that the launched programs have released by now;
				// files still held are passed over by the per-file catch in CleanupOldDocs.
				CleanupOldDocs();
			}
			catch (Exception ex)
			{
				// Any exception that reaches here ends the remaining work, including the closing
				// cleanup.
				MessageBox.Show(ex.Message, "PreviewDocument", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Parses data, writes one HTML page for name, then opens it; a failing page shows its own
		/// message, and PreviewDocument goes on with the next selection.
		/// </summary>
		private static void DoPreview(string data, string name)
		{
			try
			{
				// Open an XPathDocument
				XPathDocument docNav = new XPathDocument(new StringReader(data));
				// Path.GetTempPath ends with a separator, so plain concatenation yields a folder
				// such as ...\Temp\Xtemp.
				var tempDir = Path.GetTempPath() + "Xtemp";
				if (!Directory.Exists(tempDir))
				{
					Directory.CreateDirectory(tempDir);
				}

				//
				// If this file name exists, then append time stamp as a name extension.
				//
				string sFile;
				sFile = tempDir + Path.DirectorySeparatorChar + name;
				// If MainScreen.html already exists, the current minute and second are appended,
				// so at 14:07:12 the page becomes MainScreen_0712.html.
				if (File.Exists(sFile + ".html"))
					sFile += DateTime.Now.ToString("_mmss");
				// The extension is added after any suffix, so every page matches the *.html
				// pattern that CleanupOldDocs deletes.
				sFile += ".html";

				// Create an XmlWriter; disposing it closes the page even when the stylesheet or the
				// transform fails.
				using (var writer = XmlWriter.Create(sFile))
				{
					// Load the style sheet, we can change the output style at runtime just by using
					// difference style sheet Load .
					//
					var assembly = System.Reflection.Assembly.GetExecutingAssembly();
					// The resource name is the assembly name, then stylesheets, then the document
					// name; for name Totals it ends in .stylesheets.Totals.xslt.
					string resourceName = assembly.GetName().Name + ".stylesheets." + name + ".xslt";

					// A name with no matching resource gives a null stream, so creating the reader
					// fails and the catch below reports it.
					XmlReader xslReader = XmlReader.Create(assembly.GetManifestResourceStream(resourceName));
					XslCompiledTransform xslTrans = new XslCompiledTransform();
					XsltSettings settings = new XsltSettings();
					// Lets the stylesheet run embedded script blocks; a stylesheet that contains
					// them fails to load without this setting.
					settings.EnableScript = true;
					xslTrans.Load(xslReader, settings, null);

					// Transform it
					xslTrans.Transform(docNav, writer);
					// Closing here flushes the whole page to disk before Process.Start opens it.
					writer.Close();
				}

				// Open the transformed document with its default program.
				System.Diagnostics.Process.Start(sFile);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "DoPreview", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Deletes every .html page in Xtemp; CreateDirectory creates the folder if it is missing
		/// and returns it either way, so a first run finds nothing to delete.
		/// </summary>
		private static void CleanupOldDocs()
		{
			try
			{
				DirectoryInfo info = Directory.CreateDirectory(Path.GetTempPath() + "Xtemp");
				foreach (FileInfo item in info.EnumerateFiles("*.html"))
				{
					// A failed delete leaves only that file for a later run and does not stop the
					// loop.
					try
					{
						// ignore error since the file might still have an attached process hook.
						item.Delete();
					}
					catch (Exception) { }
				}
			}
			catch (Exception ex)
			{
				// Reached only for errors in getting or listing the folder itself.
				MessageBox.Show(ex.Message, "CleanupOldDocs", MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Maps each XCase flag to the name used for both the stylesheet resource and the output
		/// file; a flag missing here would make its lookup throw KeyNotFoundException.
		/// </summary>
		private static Dictionary<DocType, string> XCaseNames = new Dictionary<DocType, string>
		{
			{ DocType.MainScreen, "MainScreen" },
			{ DocType.GuidelineSummary, "GuidelineSummary" },
			{ DocType.Settings, "Settings" },
			{ DocType.DataDetail, "DataDetail" },
            { DocType.FormalReport, "FormalReport" },
            { DocType.PrintedOrders, "PrintedOrders" },
            { DocType.ClientFinancialSummary, "ClientFinancialSummary" },
            { DocType.FindingsAndRebuttals, "FindingsAndRebuttals" },
            { DocType.IncomeAndExpenses, "IncomeAndExpenses" },
        };

        /// <summary>
        /// Keyed by MainScreen, while PreviewDocument tests QBIDData; both equal 1.
        /// </summary>
        private static Dictionary<DocType, string> XQBIDNames = new Dictionary<DocType, string>
		{
			// there is currently just one document for QBID
			{ DocType.MainScreen, "QBIDData" },
		};

        /// <summary>
        /// Keys are the first-family members whose values 1 to 16 match Summary through
        /// XarrearsSettings.
        /// </summary>
        private static Dictionary<DocType, string> XArrearsNames = new Dictionary<DocType, string>
        {
			// ej130a
            { DocType.MainScreen, "Summary" },
            { DocType.GuidelineSummary, "Totals" },
            { DocType.Settings, "Items" },
            { DocType.DataDetail, "EJ130Info" },
            { DocType.FormalReport, "XarrearsSettings" },
        };
		/// <summary>
		/// The property branch reads only this entry, whatever docType holds.
		/// </summary>
		private static Dictionary<DocType, string> XPropertyNames = new Dictionary<DocType, string>
        {
			// there is currently 1 document for Property
            { DocType.MainScreen, "PropertyItems" },
        };

		/// <summary>
		/// Keys 1 to 8 line up with AnnualBonus through VariableIncomeVariation.
		/// </summary>
		private static Dictionary<DocType, string> XBonusNames = new Dictionary<DocType, string>
        {
			// follow pdf printout order
			{ DocType.MainScreen, "AnnualBonus" },
			{ DocType.GuidelineSummary, "VariableBonus" },
			{ DocType.Settings, "AnnualIncomeVariation" },
			{ DocType.DataDetail, "VariableIncomeVariation" },
        };

		/// <summary>
		/// This single entry is used whenever the timeshare category bit is set.
		/// </summary>
		private static Dictionary<DocType, string> XTimeshareNames = new Dictionary<DocType, string>
        {
			// there is currently 1 Timeshare document
            { DocType.MainScreen, "Timeshare" },
        };
    }
}
