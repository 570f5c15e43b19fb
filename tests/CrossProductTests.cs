/*
 * Checks the OfficeApplication and OfficeFile wrappers around Word, Excel and PowerPoint interop
 * application objects. It covers product name, version and year, UI language, Protected View, the
 * active file and its compatibility mode, ribbon state, control lookup, spelling suggestions and
 * forwarded host events. An OfficeApplication built without an application object answers null or
 * false to every query tested. Each test creates its own application objects.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Xunit;
using Zallenia.CrossProduct;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Zallenia.Tests
{
    public class CrossProductTests
    {
        [Fact]
        public void HostFactsComeFromTheHostThatIsSet()
        {
            // The number given to the Word application is read back as its UI language setting.
            var word = new Word.Application(1049);
            var excel = new OfficeApplication(new Excel.Application());
            var powerPoint = new OfficeApplication(new PowerPoint.Application());
            word.Version = "14.0";
            var application = new OfficeApplication(word);

            Assert.Equal("Word", application.ProductName);
            Assert.Equal("14.0", application.ProductVersion);
            // Version 14.0 maps to the year 2010; an Excel application left at its default reports
            // 2013.
            Assert.Equal("2010", application.ProductVersionByYear);
            Assert.Equal(1049, application.LanguageSettings[MsoAppLanguageID.msoLanguageIDUI]);
            Assert.Same(word, application.RealObject);
            Assert.Equal("Excel", excel.ProductName);
            Assert.Equal("2013", excel.ProductVersionByYear);
            Assert.Equal("PowerPoint", powerPoint.ProductName);

            // IsProtectedView is read from the host on each call, so entering Protected View after
            // wrapping changes the answer.
            Assert.False(application.IsProtectedView);
            word.Open("report.docx");
            word.EnterProtectedView();
            Assert.True(application.IsProtectedView);
        }

        [Fact]
        public void ActiveFileWrapsTheOpenFile()
        {
            var word = new Word.Application();
            var application = new OfficeApplication(word);
            // With no open file, ActiveFile is null.
            Assert.Null(application.ActiveFile);

            var document = word.Open("a.docx");
            var file = application.ActiveFile;
            Assert.Equal("a.docx", file.FullName());
            Assert.True(file.IsAvailable());
            Assert.False(file.IsComaptibilityMode());
            // Compatibility is also read on each call: setting the Word 2003 mode after wrapping
            // flips the answer.
            document.CompatibilityMode = (int)Word.WdCompatibilityMode.wdWord2003;
            Assert.True(file.IsComaptibilityMode());
            // Equality compares the underlying file: a new wrapper of the same document is equal,
            // and one of another document is not.
            Assert.True(file.Equals(new OfficeFile(document)));
            Assert.False(file.Equals(new OfficeFile(word.Open("b.docx"))));

            var excel = new Excel.Application();
            var book = excel.Open("a.xlsx");
            // For Excel the answer comes from the workbook's Excel8CompatibilityMode.
            book.Excel8CompatibilityMode = true;
            Assert.True(new OfficeApplication(excel).ActiveFile.IsComaptibilityMode());
            Assert.True(new OfficeFile(book).Equals(new OfficeFile(book)));
            Assert.False(new OfficeFile(book).Equals(new OfficeFile(excel.Open("b.xlsx"))));
            var powerPoint = new PowerPoint.Application();
            Assert.False(new OfficeFile(powerPoint.Open("a.pptx")).IsComaptibilityMode());
        }

        [Fact]
        public void ClosedFileAndMissingHostAnswerNothing()
        {
            var word = new Word.Application();
            var document = word.Open("a.docx");
            var file = new OfficeFile(document);
            // Once the host closes the document, the wrapper answers null and false rather than
            // throwing.
            word.Close(document);

            Assert.Null(file.FullName());
            Assert.False(file.IsAvailable());

            var none = new OfficeApplication();
            Assert.Null(none.ProductName);
            Assert.Null(none.RealObject);
            Assert.Null(none.ProductVersion);
            Assert.Null(none.CommandBars);
            Assert.Null(none.FindControl(128));
            Assert.Null(none.ActiveFile);
            Assert.False(none.IsProtectedView);
        }

        [Fact]
        public void RibbonStateIsReadAndShownBy2013AndOnlyReadBy2007()
        {
            var word = new Word.Application();
            var application = new OfficeApplication(word);
            var ribbon = word.CommandBars.Ribbon;

            Assert.Equal(OfficeApplication.RibbonState.Visible, application.GetRibbonState());
            Assert.True(application.ShowRibbon());
            // Ribbon height decides the state, compared against RibbonBar's CollapsedHeight and
            // HiddenHeight.
            ribbon.Height = RibbonBar.CollapsedHeight;
            Assert.Equal(OfficeApplication.RibbonState.Collapsed, application.GetRibbonState());
            Assert.True(application.ShowRibbon());
            ribbon.Height = RibbonBar.HiddenHeight;
            Assert.Equal(OfficeApplication.RibbonState.Hidden, application.GetRibbonState());
            Assert.True(application.ShowRibbon());
            // A visible ribbon needs no command. Collapsed runs MinimizeRibbon and Hidden runs
            // HideRibbon, so three ShowRibbon calls leave two entries.
            Assert.Equal(new[] { "Mso MinimizeRibbon", "Mso HideRibbon" }, word.CommandBars.Ran);

            // Under 16.0, a collapsed ribbon is also shown, which adds a third entry.
            word.Version = "16.0";
            ribbon.Height = RibbonBar.CollapsedHeight;
            Assert.Equal(OfficeApplication.RibbonState.Collapsed, application.GetRibbonState());
            Assert.True(application.ShowRibbon());
            Assert.Equal(3, word.CommandBars.Ran.Count);

            // Under 12.0, the hidden height reads as Collapsed, and ShowRibbon returns false
            // without running anything.
            word.Version = "12.0";
            ribbon.Height = RibbonBar.HiddenHeight;
            Assert.Equal(OfficeApplication.RibbonState.Collapsed, application.GetRibbonState());
            Assert.False(application.ShowRibbon());
            Assert.Equal(3, word.CommandBars.Ran.Count);
        }

        [Fact]
        public void FindControlAndCommandBarsReachTheHost()
        {
            var excel = new Excel.Application();
            var application = new OfficeApplication(excel);

            // Executing a found control is recorded as Control followed by its Id; an unknown Id
            // gives null.
            application.FindControl(128).Execute();
            Assert.Null(application.FindControl(99999));
            Assert.Equal(new[] { "Control 128" }, excel.CommandBars.Ran);
            // Excel has a single command bar named Ribbon, and labels are read through
            // GetLabelMso.
            Assert.Equal("Ribbon", application.CommandBars.Cast<CommandBar>().Single().Name);
            Assert.Equal("Insert Function", application.CommandBars.GetLabelMso("FunctionWizard"));
        }

        [Fact]
        public void OnlyWordSuggestsSpellings()
        {
            var word = new OfficeApplication(new Word.Application());

            // Word suggests spellings, also for a Cyrillic word, and gives an empty list for a
            // correct word. Excel gives null rather than an empty list.
            Assert.Equal(new[] { "table" }, word.GetSpellingSuggestions("tible"));
            Assert.Contains("таблица", word.GetSpellingSuggestions("тоблица"));
            Assert.Empty(word.GetSpellingSuggestions("table"));
            Assert.Null(new OfficeApplication(new Excel.Application()).GetSpellingSuggestions("tible"));
        }

        [Fact]
        public void HostEventsReachSubscribers()
        {
            var events = new List<string>();
            var word = new Word.Application();
            var application = new OfficeApplication(word);
            // Each handler receives the file the event concerns.
            application.FileBeforeClose += (s, e) => events.Add("close " + e.File.FullName());
            application.WindowActivated += (s, e) => events.Add("activate " + e.File.FullName());
            application.SelectionChanged += (s, e) => events.Add("select " + e.File.FullName());
            application.ProtectedViewActivated += (s, e) => events.Add("protected " + e.File.FullName());

            var document = word.Open("a.docx");
            word.Select();
            word.EnterProtectedView();
            word.Close(document);

            // Opening a document raises activate, so the order is activate, select, protected,
            // close.
            Assert.Equal(new[] { "activate a.docx", "select a.docx", "protected a.docx", "close a.docx" }, events);

            var excel = new Excel.Application();
            var excelApplication = new OfficeApplication(excel);
            excelApplication.WindowActivated += (s, e) => events.Add("activate " + e.File.FullName());
            excelApplication.SelectionChanged += (s, e) => events.Add("select " + e.File.FullName());
            excel.Open("b.xlsx");
            excel.ActivateSheet();
            // Excel raises activate on open, on a sheet and on a chart, then select on the
            // selection. PowerPoint reports only the close; Skip(4) leaves out Word's four
            // entries.
            excel.ActivateSheet(chart: true);
            excel.Select();
            var powerPoint = new PowerPoint.Application();
            var powerPointApplication = new OfficeApplication(powerPoint);
            powerPointApplication.FileBeforeClose += (s, e) => events.Add("close " + e.File.FullName());
            powerPoint.Close(powerPoint.Open("c.pptx"));

            Assert.Equal(new[] { "activate b.xlsx", "activate b.xlsx", "activate b.xlsx", "select b.xlsx", "close c.pptx" }, events.Skip(4));
        }
    }
}
