// Stand-in for Word, Excel and PowerPoint (the host programs): not Office. Plain classes with the
// members this project calls, and events that the host's part (OfficeHost) raises.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdCompatibilityMode
    {
        wdWord2003 = 11,
        wdWord2013 = 15
    }

    public class Document : OfficeDocument
    {
        /// <summary>
        /// The Word version whose features the document keeps to; a new document has the host's.
        /// </summary>
        public int CompatibilityMode { get; set; }

        public Document(string fullName) : base(fullName)
        {
            // Every document starts at wdWord2013 whatever file is opened, and the property can be
            // set; in Word it is read-only, follows the file's format and changes only through
            // SetCompatibilityMode.
            CompatibilityMode = (int)WdCompatibilityMode.wdWord2013;
        }
    }

    public class Window { }
    public class ProtectedViewWindow { }

    public class Selection
    {
        public Document Document { get; set; }
    }

    public class SpellingSuggestion
    {
        public string Name { get; set; }
    }

    public delegate void DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void WindowActivateEventHandler(Document Doc, Window Wn);
    public delegate void WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ProtectedViewWindowActivateEventHandler(ProtectedViewWindow PvWindow);

    public class Application : OfficeHost<Document>
    {
        /// <summary>The words the speller knows.</summary>
        public readonly List<string> Words = new List<string>
        {
            "table", "picture", "format", "insert", "font", "bold", "italic", "paste",
            "таблица", "рисунок", "формат", "вставить", "шрифт", "полужирный", "курсив"
        };

        public event DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event WindowActivateEventHandler WindowActivate;
        public event WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;

        public Application(int uiLanguage = 1033) : base("Word", uiLanguage) { }

        public Document ActiveDocument { get { return Active; } }

        /// <summary>
        /// The known words one edit (an insertion, deletion or change of a letter) away from the word.
        /// </summary>
        public List<SpellingSuggestion> GetSpellingSuggestions(string Word)
        {
            // Suggestions come only from the Words list, each one letter added, dropped or changed
            // from the word, and arrive as a plain List; Word draws them from its dictionaries and
            // returns a SpellingSuggestions collection.
            string word = Word.ToLowerInvariant();
            return Words.Where(known => known != word && oneEditApart(known, word))
                .Select(known => new SpellingSuggestion { Name = known }).ToList();
        }

        private static bool oneEditApart(string a, string b)
        {
            if (Math.Abs(a.Length - b.Length) > 1)
                return false;
            int i = 0;
            while (i < a.Length && i < b.Length && a[i] == b[i])
                i++;
            if (a.Length == b.Length)
                return a.Substring(i + 1) == b.Substring(Math.Min(i + 1, b.Length));
            return a.Length > b.Length ? a.Substring(i + 1) == b.Substring(i) : a.Substring(i) == b.Substring(i + 1);
        }

        protected override Document Create(string fullName) { return new Document(fullName); }

        protected override void RaiseActivate(Document document)
        {
            if (WindowActivate != null) WindowActivate(document, new Window());
        }

        protected override void RaiseSelect(Document document)
        {
            if (WindowSelectionChange != null) WindowSelectionChange(new Selection { Document = document });
        }

        protected override bool RaiseBeforeClose(Document document)
        {
            bool cancel = false;
            if (DocumentBeforeClose != null) DocumentBeforeClose(document, ref cancel);
            return cancel;
        }

        protected override void RaiseProtectedView()
        {
            var window = new ProtectedViewWindow();
            ActiveProtectedViewWindow = window;
            if (ProtectedViewWindowActivate != null) ProtectedViewWindowActivate(window);
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook : OfficeDocument
    {
        /// <summary>
        /// This can be set here; in Excel the property is read-only and tells whether the workbook
        /// is open in compatibility mode.
        /// </summary>
        public bool Excel8CompatibilityMode { get; set; }

        public Workbook(string fullName) : base(fullName) { }
    }

    public class Window { }
    public class ProtectedViewWindow { }

    public class Worksheet
    {
        public Application Application { get; set; }
    }

    public class Chart { }

    public class Range
    {
        public Application Application { get; set; }
    }

    public delegate void WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void SheetActivateEventHandler(object Sh);
    public delegate void WorkbookOpenEventHandler(Workbook Wb);
    public delegate void WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void ProtectedViewWindowActivateEventHandler(ProtectedViewWindow Pvw);

    public class Application : OfficeHost<Workbook>
    {
        public event WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event SheetActivateEventHandler SheetActivate;
        public event WorkbookOpenEventHandler WorkbookOpen;
        public event WindowActivateEventHandler WindowActivate;
        public event SheetSelectionChangeEventHandler SheetSelectionChange;
        public event ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;

        public Application(int uiLanguage = 1033) : base("Excel", uiLanguage) { }

        public Workbook ActiveWorkbook { get { return Active; } }

        /// <summary>
        /// The host's part: the user switches to another sheet of the active workbook, a worksheet
        /// or a chart sheet.
        /// </summary>
        public void ActivateSheet(bool chart = false)
        {
            if (SheetActivate != null) SheetActivate(chart ? (object)new Chart() : new Worksheet { Application = this });
        }

        protected override Workbook Create(string fullName) { return new Workbook(fullName); }

        protected override void RaiseOpen(Workbook document)
        {
            if (WorkbookOpen != null) WorkbookOpen(document);
        }

        protected override void RaiseActivate(Workbook document)
        {
            if (WindowActivate != null) WindowActivate(document, new Window());
        }

        protected override void RaiseSelect(Workbook document)
        {
            if (SheetSelectionChange != null) SheetSelectionChange(new Worksheet { Application = this }, new Range { Application = this });
        }

        protected override bool RaiseBeforeClose(Workbook document)
        {
            bool cancel = false;
            if (WorkbookBeforeClose != null) WorkbookBeforeClose(document, ref cancel);
            return cancel;
        }

        protected override void RaiseProtectedView()
        {
            var window = new ProtectedViewWindow();
            ActiveProtectedViewWindow = window;
            if (ProtectedViewWindowActivate != null) ProtectedViewWindowActivate(window);
        }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation : OfficeDocument
    {
        public Presentation(string fullName) : base(fullName) { }
    }

    public class DocumentWindow { }
    public class ProtectedViewWindow { }

    public class Selection
    {
        public Application Application { get; set; }
    }

    public delegate void PresentationBeforeCloseEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ProtectedViewWindowActivateEventHandler(ProtectedViewWindow PvWindow);

    public class Application : OfficeHost<Presentation>
    {
        public event PresentationBeforeCloseEventHandler PresentationBeforeClose;
        public event WindowActivateEventHandler WindowActivate;
        public event WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;

        public Application(int uiLanguage = 1033) : base("PowerPoint", uiLanguage) { }

        public Presentation ActivePresentation { get { return Active; } }

        protected override Presentation Create(string fullName) { return new Presentation(fullName); }

        protected override void RaiseActivate(Presentation document)
        {
            if (WindowActivate != null) WindowActivate(document, new DocumentWindow());
        }

        protected override void RaiseSelect(Presentation document)
        {
            if (WindowSelectionChange != null) WindowSelectionChange(new Selection { Application = this });
        }

        protected override bool RaiseBeforeClose(Presentation document)
        {
            bool cancel = false;
            if (PresentationBeforeClose != null) PresentationBeforeClose(document, ref cancel);
            return cancel;
        }

        protected override void RaiseProtectedView()
        {
            var window = new ProtectedViewWindow();
            ActiveProtectedViewWindow = window;
            if (ProtectedViewWindowActivate != null) ProtectedViewWindowActivate(window);
        }
    }
}
