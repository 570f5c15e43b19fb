/*
 * Wraps one running Word, Excel or PowerPoint application behind a surface that does not depend on
 * the product. Each typed constructor stores its application in one of three fields and subscribes
 * to that product's close, activation, selection and protected-view events. The private handlers
 * turn each of those events into one of four shared events that carry an OfficeFile. Most members
 * branch on whichever field is non-null, checked in the order Word, Excel, PowerPoint.
 * LanguageSettings, ActiveWindow and IsProtectedView instead read properties by name through
 * reflection, so one code path serves all three products, and several getters retry failed calls
 * every 200 ms with no limit.
 */
using System.Reflection;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zallenia.CrossProduct
{
    public class OfficeApplication
    {
        /// <summary>
        /// GetRibbonState derives these values from the height of the "Ribbon" command bar, and
        /// returns Collapsed whenever it cannot tell.
        /// </summary>
        public enum RibbonState
        {
            Hidden,
            Collapsed,
            Visible
        };

        /// <summary>
        /// Each typed constructor sets only one of these fields. The parameterless constructor
        /// leaves all three null, and then RealObject, ProductName, CommandBars and ActiveFile all
        /// give null.
        /// </summary>
        public Word.Application wordApp;
        public Excel.Application excelApp;
        public PowerPoint.Application ppApp;

        public OfficeApplication() { }

        /// <summary>
        /// Wires four Word events, which feed FileBeforeClose, WindowActivated, SelectionChanged
        /// and ProtectedViewActivated.
        /// </summary>
        public OfficeApplication(Word.Application app)
        {
            wordApp = app;
            app.DocumentBeforeClose += m_objWord_DocumentBeforeClose;
            app.WindowActivate += m_objWord_WindowActivate;
            app.WindowSelectionChange += m_objWord_WindowSelectionChange;
            app.ProtectedViewWindowActivate += m_objWord_ProtectedViewWindowActivate;
        }

        public OfficeApplication(Excel.Application app)
        {
            // Excel wires six events: WindowActivate, SheetActivate and WorkbookOpen all raise
            // WindowActivated, so subscribers may receive it from three different sources.
            excelApp = app;
            app.WorkbookBeforeClose += m_objExcel_WorkbookBeforeClose;
            app.SheetActivate += m_objExcel_SheetActivate;
            app.WorkbookOpen += m_objExcel_WorkbookOpen;
            app.WindowActivate += m_objExcel_WindowActivate;
            app.SheetSelectionChange += m_objExcel_SheetSelectionChange;
            app.ProtectedViewWindowActivate += m_objExcel_ProtectedViewWindowActivate;
        }

        public OfficeApplication(PowerPoint.Application app)
        {
            ppApp = app;
            app.PresentationBeforeClose += m_objPowerPoint_PresentationBeforeClose;
            app.WindowActivate += m_objPowerPoint_WindowActivate;
            app.WindowSelectionChange += m_objPowerPoint_WindowSelectionChange;
            app.ProtectedViewWindowActivate += m_objPowerPoint_ProtectedViewWindowActivate;
        }

        /// <summary>
        /// Returns the wrapped application as a plain object for the reflection-based getters. The
        /// final branch returns ppApp even when it is null, so with no application set the result
        /// is null.
        /// </summary>
        public object RealObject
        {
            get
            {
                object result = null;

                if (wordApp != null)
                {
                    result = wordApp;
                }
                else if (excelApp != null)
                {
                    result = excelApp;
                }
                else
                {
                    result = ppApp;
                }

                return result;
            }
        }

        public LanguageSettings LanguageSettings
        {
            get
            {
                LanguageSettings result = null;

                // The late-bound read is retried every 200 ms for as long as it throws. There is
                // no timeout or attempt limit, so a call that keeps failing blocks the caller
                // indefinitely.
                while (true)
                {
                    try
                    {
                        // InvokeMember with GetProperty reads the property by name on the COM
                        // object's runtime type, so one call works for all three products.
                        result = (LanguageSettings)RealObject.GetType().InvokeMember(
                            "LanguageSettings",
                            BindingFlags.GetProperty,
                            null,
                            RealObject,
                            new object[] { });
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Returns the product's own window object, untyped, using the same unbounded 200 ms retry
        /// as LanguageSettings.
        /// </summary>
        public object ActiveWindow
        {
            get
            {
                object result = null;

                while (true)
                {
                    try
                    {
                        result = RealObject.GetType().InvokeMember(
                           "ActiveWindow",
                           BindingFlags.GetProperty,
                           null,
                           RealObject,
                           new object[] { });

                        break;
                    }
                    catch
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike the getters above, this reads only once and never retries. A null
        /// ActiveProtectedViewWindow and any exception both yield false.
        /// </summary>
        public bool IsProtectedView
        {
            get
            {
                object result = null;

                try
                {
                    result = RealObject.GetType().InvokeMember(
                   "ActiveProtectedViewWindow",
                   BindingFlags.GetProperty,
                   null,
                   RealObject,
                   new object[] { });
                }
                catch { }

                return result != null;
            }
        }

        public string ProductName
        {
            get
            {
                if (wordApp != null)
                {
                    return "Word";
                }
                else if (excelApp != null)
                {
                    return "Excel";
                }
                else if (ppApp != null)
                {
                    return "PowerPoint";
                }

                return null;
            }
        }

        /// <summary>
        /// Each attempt reads Version from whichever field is set, and only an exception loops
        /// back. When no field is set nothing throws, so the loop ends at once with null.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                string result = null;

                while (true)
                {
                    try
                    {
                        if (wordApp != null)
                        {
                            result = wordApp.Version;
                        }
                        else if (excelApp != null)
                        {
                            result = excelApp.Version;
                        }
                        else if (ppApp != null)
                        {
                            result = ppApp.Version;
                        }
                    }
                    catch
                    {
                        Thread.Sleep(200);
                        continue;
                    }

                    break;
                }

                return result;
            }
        }

        /// <summary>
        /// Maps the version string to a release year by text replacement: for example, "14.0"
        /// becomes "2010". Strings not listed, such as "16.0", come back unchanged. ShowRibbon
        /// relies on the "2007" result.
        /// </summary>
        public string ProductVersionByYear
        {
            get
            {
                return ProductVersion
                    .Replace("12.0", "2007")
                    .Replace("14.0", "2010")
                    .Replace("15.0", "2013");
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Passing Missing.Value for Type leaves that argument unset, so the search uses the
        /// control Id alone. Returns null when no application is wrapped.
        /// </summary>
        public CommandBarControl FindControl(int id)
        {
            if (wordApp != null)
            {
                return wordApp.CommandBars.FindControl(Type: Missing.Value, Id: id);
            }
            else if (excelApp != null)
            {
                return excelApp.CommandBars.FindControl(Type: Missing.Value, Id: id);
            }
            else if (ppApp != null)
            {
                return ppApp.CommandBars.FindControl(Type: Missing.Value, Id: id);
            }

            return null;
        }

        public CommandBars CommandBars
        {
            get
            {
                if (wordApp != null)
                {
                    return wordApp.CommandBars;
                }
                else if (excelApp != null)
                {
                    return excelApp.CommandBars;
                }
                else if (ppApp != null)
                {
                    return ppApp.CommandBars;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a new OfficeFile around the active document, workbook or presentation on every
        /// read. Any exception is swallowed and null is returned, so callers must handle null.
        /// </summary>
        public OfficeFile ActiveFile
        {
            get
            {
                try
                {
                    if (wordApp != null)
                    {
                        return new OfficeFile(wordApp.ActiveDocument);
                    }
                    else if (excelApp != null)
                    {
                        return new OfficeFile(excelApp.ActiveWorkbook);
                    }
                    else if (ppApp != null)
                    {
                        return new OfficeFile(ppApp.ActivePresentation);
                    }
                }
                catch { }

                return null;
            }
        }

        /// <summary>
        /// Only Word supplies suggestions; for Excel and PowerPoint the result is null rather than
        /// an empty sequence. The Select is deferred, so each suggestion's Name is read from Word
        /// while the caller enumerates.
        /// </summary>
        public IEnumerable<string> GetSpellingSuggestions(string word)
        {
            if (wordApp != null)
            {
                return wordApp.GetSpellingSuggestions(word)
                    .OfType<Word.SpellingSuggestion>()
                    .Select(suggestion => suggestion.Name);
            }

            return null;
        }

        /// <summary>
        /// Scans the command bars for the one named "Ribbon" and classifies it by Height. For
        /// example, a height of 120 gives Visible in any version. With version "15.0", a height of
        /// 50 gives Collapsed and a height of 30 gives Hidden; with "14.0", any height up to 90
        /// gives Collapsed. If no bar is named "Ribbon", the result is Collapsed.
        /// </summary>
        public RibbonState GetRibbonState()
        {
            foreach (CommandBar commandBar in CommandBars)
            {
                if (commandBar.Name == "Ribbon")
                {
                    if (commandBar.Height > 90) // visible
                    {
                        return RibbonState.Visible;
                    }
                    else if (Convert.ToDouble(ProductVersion, System.Globalization.CultureInfo.InvariantCulture) >= 15) // from 15.0 (2013) on, word has collapsed and hidden states
                    {
                        if (commandBar.Height >= 40)
                        {
                            return RibbonState.Collapsed;
                        }
                        else if (commandBar.Height < 40)
                        {
                            return RibbonState.Hidden;
                        }
                    }
                    else
                    {
                        return RibbonState.Collapsed; // Hack for old office versions
                    }
                }
            }

            return RibbonState.Collapsed;
        }

        /// <summary>
        /// Tries to make the ribbon fully visible and reports whether it is. For version 2007 it
        /// changes nothing and only reports the current state. For later versions it runs one
        /// built-in command chosen by the current state, then reads the state again, so the result
        /// reflects the ribbon after that command.
        /// </summary>
        public bool ShowRibbon()
        {
            RibbonState ribbonState = GetRibbonState();

            if (ProductVersionByYear == "2007")
            {
                return ribbonState == RibbonState.Visible;
            }
            else
            {
                if (ribbonState == RibbonState.Collapsed)
                {
                    // ExecuteMso runs the built-in Office control with this id as if the user had
                    // invoked it. A ribbon that is already Visible triggers no command.
                    CommandBars.ExecuteMso("MinimizeRibbon");
                }
                else if (ribbonState == RibbonState.Hidden)
                {
                    CommandBars.ExecuteMso("HideRibbon");
                }

                return GetRibbonState() == RibbonState.Visible;
            }
        }

        /// <summary>
        /// Each handler below raises one of these events only when it has subscribers, passing this
        /// wrapper as the sender and the affected file in the arguments.
        /// </summary>
        public event EventHandler<ApplicationEventArgs> FileBeforeClose;
        public event EventHandler<ApplicationEventArgs> WindowActivated;
        public event EventHandler<ApplicationEventArgs> SelectionChanged;
        public event EventHandler<ApplicationEventArgs> ProtectedViewActivated;

        // --- Word handlers ---
        // ---------------------

        private void m_objWord_DocumentBeforeClose(Word.Document Doc, ref bool Cancel)
        {
            // The Cancel flag is not passed on, so subscribers cannot stop the close through
            // FileBeforeClose.
            if (FileBeforeClose != null)
            {
                FileBeforeClose(this, new ApplicationEventArgs(new OfficeFile(Doc)));
            }
        }

        private void m_objWord_WindowActivate(Word.Document Doc, Word.Window Wn)
        {
            if (WindowActivated != null)
            {
                WindowActivated(this, new ApplicationEventArgs(new OfficeFile(Doc)));
            }
        }

        private void m_objWord_WindowSelectionChange(Word.Selection Sel)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new ApplicationEventArgs(new OfficeFile(Sel.Document)));
            }
        }

        private void m_objWord_ProtectedViewWindowActivate(Word.ProtectedViewWindow protectedViewWindow)
        {
            // The protected-view window argument is ignored and ActiveFile is used instead, so
            // File is null whenever ActiveFile catches an exception.
            if (ProtectedViewActivated != null)
            {
                ProtectedViewActivated(this, new ApplicationEventArgs(ActiveFile));
            }
        }

        // --- Excel handlers ---
        // ---------------------

        private void m_objExcel_WorkbookBeforeClose(Excel.Workbook book, ref bool cancel)
        {
            if (FileBeforeClose != null)
            {
                FileBeforeClose(this, new ApplicationEventArgs(new OfficeFile(book)));
            }
        }

        private void m_objExcel_SheetActivate(object Sh)
        {
            if (WindowActivated != null)
            {
                // Sh is a worksheet or a chart sheet, so the workbook is read from the application.
                WindowActivated(this, new ApplicationEventArgs(new OfficeFile(excelApp.ActiveWorkbook)));
            }
        }

        private void m_objExcel_WorkbookOpen(Excel.Workbook Wb)
        {
            if (WindowActivated != null)
            {
                // Opening a workbook is reported as a window activation, so WindowActivated also
                // fires for newly opened workbooks.
                WindowActivated(this, new ApplicationEventArgs(new OfficeFile(Wb)));
            }
        }

        private void m_objExcel_WindowActivate(Excel.Workbook book, Excel.Window window)
        {
            if (WindowActivated != null)
            {
                WindowActivated(this, new ApplicationEventArgs(new OfficeFile(book)));
            }
        }

        private void m_objExcel_SheetSelectionChange(object Sh, Excel.Range Target)
        {
            if (SelectionChanged != null)
            {
                // Sh is untyped, so the workbook is taken from the range's application instead.
                SelectionChanged(this, new ApplicationEventArgs(new OfficeFile(Target.Application.ActiveWorkbook)));
            }
        }

        private void m_objExcel_ProtectedViewWindowActivate(Excel.ProtectedViewWindow protectedViewWindow)
        {
            if (ProtectedViewActivated != null)
            {
                // As in the Word handler, File is null if ActiveFile fails.
                ProtectedViewActivated(this, new ApplicationEventArgs(ActiveFile));
            }
        }

        // --- PowerPoint handlers ---
        // ---------------------------

        private void m_objPowerPoint_PresentationBeforeClose(Microsoft.Office.Interop.PowerPoint.Presentation presentation, ref bool cancel)
        {
            if (FileBeforeClose != null)
            {
                // As for Word and Excel, cancel is left unchanged, so subscribers cannot stop the
                // close.
                FileBeforeClose(this, new ApplicationEventArgs(new OfficeFile(presentation)));
            }
        }

        private void m_objPowerPoint_WindowActivate(Microsoft.Office.Interop.PowerPoint.Presentation presentation, PowerPoint.DocumentWindow window)
        {
            if (WindowActivated != null)
            {
                WindowActivated(this, new ApplicationEventArgs(new OfficeFile(presentation)));
            }
        }

        private void m_objPowerPoint_WindowSelectionChange(PowerPoint.Selection Sel)
        {
            if (SelectionChanged != null)
            {
                // The file is the application's active presentation rather than one taken directly
                // from the selection.
                SelectionChanged(this, new ApplicationEventArgs(new OfficeFile(Sel.Application.ActivePresentation)));
            }
        }

        private void m_objPowerPoint_ProtectedViewWindowActivate(PowerPoint.ProtectedViewWindow protectedViewWindow)
        {
            if (ProtectedViewActivated != null)
            {
                ProtectedViewActivated(this, new ApplicationEventArgs(ActiveFile));
            }
        }
    }
}
