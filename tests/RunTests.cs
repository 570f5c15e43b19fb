/*
 * Runs catalogue commands against a host and reads back which controls the host recorded as run.
 * bound rebuilds the catalogue by extracting, saving and reloading it, then binds it to the host
 * that CatalogueTests.Extract left in Ribbon.Application and to that host's tabs. The tests cover
 * application commands, ribbon toggles and dialogs, enabled and visible state, pointing at a
 * control without a description, and Excel function commands that open the Function Wizard and put
 * the function name on the clipboard. Dialog clicks finish on another thread, so the tests poll
 * the run list before asserting.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Lucene.Utilities;
using Zallenia.OfficeRibbon;

namespace Zallenia.Tests
{
    public class RunTests
    {
        /// <summary>
        /// The catalogue as the add-in gets it: extracted, saved, loaded, bound to the host and its tabs.
        /// </summary>
        private static CommandData bound(string product, out OfficeApplication application)
        {
            var writer = new StringWriter();
            CatalogueTests.Extract(product, "en_US").Save(writer);
            var data = CommandData.Load(new StringReader(writer.ToString()), "English");
            // Extract does not return the host, so it is read back from the static
            // Ribbon.Application it set.
            application = Ribbon.Application;
            // Loaded commands are bound to the host before any test runs them; setup fails if
            // BindTabs returns false.
            data.BindApp(application);
            Assert.True(data.BindTabs());
            return data;
        }

        private static Command byName(CommandData data, string controlName)
        {
            // Unlike the CatalogueTests helper, this enumerates the catalogue, so non-indexable
            // commands are never matched.
            return data.Single(c => c.ControlName == controlName);
        }

        private static string[] ran(OfficeApplication application)
        {
            var bars = application.CommandBars;
            // The list is copied under its lock because dialog clicks may still be adding to it.
            lock (bars.Ran)
                return bars.Ran.ToArray();
        }

        [Fact]
        public void ApplicationCommandRunsItsControlOrFallsBackToItsName()
        {
            OfficeApplication application;
            var data = bound("Word", out application);

            // FileSave is recorded by its control Id and reports Nothing; FileSaveAs is recorded
            // by its Mso name.
            Assert.Equal(ExecutionActionResult.Nothing, byName(data, "FileSave").Execute());
            byName(data, "FileSaveAs").Execute();

            Assert.Equal(new[] { "Control 3", "Mso FileSaveAs" }, ran(application));
        }

        [Fact]
        public void RibbonCommandsReportWhatTheRunChanged()
        {
            OfficeApplication application;
            var data = bound("Word", out application);
            var bold = byName(data, "Bold");

            // Bold toggles: the first run turns it on and the second turns it off.
            Assert.Equal(ExecutionActionResult.TurnedOn, bold.Execute());
            Assert.Equal(ExecutionActionResult.TurnedOff, bold.Execute());
            Assert.Equal(ExecutionActionResult.Nothing, byName(data, "Copy").Execute());
            // Opening a dialog returns at once, so the test waits up to 1 s for the click to be
            // recorded.
            Assert.Equal(ExecutionActionResult.DialogBoxOpen, byName(data, "FontDialog").Execute());
            for (int i = 0; i < 50 && !ran(application).Contains("Mso FontDialog"); i++)
                Thread.Sleep(20);
            // The colour picker's run is recorded as Mso Underline.
            Assert.Equal(ExecutionActionResult.Nothing, byName(data, "UnderlineColorPicker").Execute());

            Assert.Equal(new[] { "Mso Bold", "Mso Bold", "Mso Copy", "Mso FontDialog", "Mso Underline" }, ran(application));

            var italic = (RibbonCommand)byName(data, "Italic");
            Assert.True(italic.IsEnabled() && italic.IsVisible() && italic.IsParentTabAvailable());
            application.CommandBars.Controls["Italic"].Enabled = false;
            Assert.False(italic.IsEnabled());
            application.CommandBars.Controls["Underline"].Enabled = false;
            // Disabling Underline makes the colour picker report itself not visible.
            Assert.False(((RibbonCommand)byName(data, "UnderlineColorPicker")).IsVisible());

            // The click of a dialog runs on a pool thread, where a failure would end the host.
            var lost = new RibbonCommand { Id = 100, ControlName = "LostDialog", ControlType = "gallery", ParentTabName = "Nowhere" };
            // A gallery on a tab that does not exist still reports DialogBoxOpen. The sleep lets
            // the background click end within this test.
            data.AppendIndexableCommands(new[] { lost });
            data.BindApp(application);
            Assert.Equal(ExecutionActionResult.DialogBoxOpen, lost.Execute());
            Thread.Sleep(500);
        }

        [Fact]
        public void ShowFindsAControlWithoutDescriptionByItsName()
        {
            var application = OfficeHost.Program.CreateHost("Word", "en_US");
            var pictures = application.CommandBars.Controls["PictureInsertFromFile"];
            // With trailing dots on the name and both description and supertip cleared, Show has
            // only the control's name to go by.
            pictures.Name = "Pictures...";
            pictures.Description = pictures.Supertip = null;
            Ribbon.Application = application;
            var data = CommandData.Extract(application, "English");
            data.BindApp(application);
            Assert.True(data.BindTabs());

            // A new hand pointer is created because Highlight moves HandPointerHolder.HandPointer.
            HandPointerHolder.HandPointer = HandPointer.Create();
            ((RibbonCommand)byName(data, "PictureInsertFromFile")).Highlight();
            // The same offset as the Show test: the control's centre plus 4 px on each axis.
            var hand = new System.Drawing.Point(pictures.Left + pictures.Width / 2 + 4, pictures.Top + pictures.Height / 2 + 4);
            Assert.Equal(hand, ((Form)HandPointerHolder.HandPointer).Location);
            // The blink ends with the cursor on the control; no later test may meet its timer.
            for (int i = 0; i < 150 && Cursor.Position != new System.Drawing.Point(hand.X - 4, hand.Y - 4); i++)
                Thread.Sleep(20);
        }

        [Fact]
        public void FunctionCommandOpensTheWizardWithItsName()
        {
            var functions = new ExcelFunctions();
            // Tab-separated lines; the line without a tab yields no command.
            functions.Load(new StringReader("SUM\tReturns the sum of numbers in a range of cells\nSUMIF\tAdds the cells that meet a condition\nbroken line\n"));
            var commands = functions.Commands.Cast<FunctionCommand>().ToList();
            Assert.Equal(new[] { "SUM", "SUMIF" }, commands.Select(c => c.Function));
            Assert.Equal(new[] { false, true }, commands.Select(c => c.SingleChoice));
            // Ids start at 100000 and follow input order.
            Assert.Equal(new[] { 100000, 100001 }, commands.Select(c => c.Id));
            Assert.Equal("sum of numbers in range...", commands[0].Caption);

            OfficeApplication application;
            var data = bound("Excel", out application);
            data.AppendIndexableCommands(functions.Commands);
            // BindApp is called again after appending, as the dialog test does for its added
            // command.
            data.BindApp(application);

            Assert.Equal(ExecutionActionResult.DialogBoxOpen, commands[1].Execute());
            for (int i = 0; i < 50 && !ran(application).Contains("Mso FunctionWizard"); i++)
                Thread.Sleep(20);
            Assert.Equal(new[] { "Mso FunctionWizard" }, ran(application));
            string clipboard = null;
            // Under Mono the X selection can still be empty just after the setting thread ends.
            for (int i = 0; i < 50 && string.IsNullOrEmpty(clipboard); i++)
            {
                // Clipboard access needs an STA thread, so each attempt uses a new one, up to 50
                // tries 20 ms apart.
                var reader = new Thread(() => clipboard = Clipboard.GetText());
                reader.SetApartmentState(ApartmentState.STA);
                reader.Start();
                reader.Join();
                if (string.IsNullOrEmpty(clipboard))
                    Thread.Sleep(20);
            }
            Assert.Equal("SUMIF", clipboard);
        }
    }
}
