/*
 * Builds command catalogues from hosts returned by OfficeHost.Program.CreateHost. It checks what
 * CommandData.Extract records for each control, that Save and Load round-trip a catalogue, how
 * CommandProcessor counts and removes duplicates, and how BindTabs resolves tab names. Extract
 * also sets the static Ribbon.Application, which RunTests reads back, so later steps see whichever
 * host was set last.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Lucene.Processor;
using Zallenia.OfficeRibbon;

namespace Zallenia.Tests
{
    public class CatalogueTests
    {
        internal static CommandData Extract(string product, string language)
        {
            var application = OfficeHost.Program.CreateHost(product, language);
            // The static Ribbon.Application is set as well as being passed to Extract. BindTabs in
            // this file reads its tabs from Ribbon.Application.
            Ribbon.Application = application;
            // Only ru_RU maps to Russian; every other language code extracts as English.
            return CommandData.Extract(application, language == "ru_RU" ? "Russian" : "English");
        }

        private static Command byName(CommandData data, string controlName)
        {
            // Looks up through IDs and the indexer, which also reach non-indexable commands.
            // Single throws if no command or more than one has the name, so each lookup also
            // checks uniqueness.
            return data.IDs.Select(id => data[id]).OfType<Command>().Single(c => c.ControlName == controlName);
        }

        [Fact]
        public void ExtractionBindsTheTableToTheRibbon()
        {
            var progress = new List<int>();
            // Records each progress value reported during extraction. The event is static, so the
            // handler is removed right after.
            System.EventHandler<Zallenia.Lucene.Controls.ScannerProgressEventArgs> report = (s, e) => progress.Add(e.Progress);
            CommandData.ExtractionProgress += report;
            var data = Extract("Word", "ru_RU");
            CommandData.ExtractionProgress -= report;

            var bold = (RibbonCommand)byName(data, "Bold");
            // Tab, group, shortcut and descriptions come from the host's Russian UI. The caption
            // has the shortcut appended in parentheses.
            Assert.Equal("Главная", bold.ParentTabName);
            Assert.Equal("Шрифт", bold.ParentGroupName);
            Assert.Equal("Ctrl+B", bold.Shortcut);
            Assert.Equal("Полужирный (Ctrl+B)", bold.Caption);
            Assert.Equal("Применение полужирного начертания к тексту.", bold.FullDescription);
            Assert.Equal(113, bold.ControlId);

            var child = (RibbonCommand)byName(data, "PasteSpecialDialog");
            // A menu entry sits at level 2 and takes the tab of its parent control.
            Assert.Equal(2, child.Level);
            Assert.Equal("Paste", child.ParentControlName);
            Assert.Equal("Главная", child.ParentTabName);
            Assert.StartsWith("Вставка содержимого буфера обмена в особом виде", child.Description);

            var duplicate = (RibbonCommand)byName(data, "EditCopy");
            Assert.Equal("Ctrl+C", duplicate.Shortcut);
            Assert.Equal("Главная", duplicate.ParentTabName);

            // Tabs, groups, Undo and a command from a contextual tab are extracted, but as
            // NonIndexableCommand.
            Assert.IsType<NonIndexableCommand>(byName(data, "TabHome"));
            Assert.IsType<NonIndexableCommand>(byName(data, "GroupFont"));
            Assert.IsType<NonIndexableCommand>(byName(data, "Undo"));
            Assert.IsType<NonIndexableCommand>(byName(data, "TableInsertRowsAbove"));
            var save = (ApplicationCommand)byName(data, "FileSave");
            Assert.True(save.IsBackstage);
            Assert.Equal("Сохранить", save.Caption);
            // Enumerating the catalogue yields no NonIndexableCommand, although the lookups above
            // still reach them by Id.
            Assert.DoesNotContain(data, c => c is NonIndexableCommand);
            Assert.NotEmpty(progress);
            // Progress must strictly increase across each adjacent pair; for example, 10, 20, 20
            // would fail.
            Assert.True(progress.Zip(progress.Skip(1), (a, b) => a < b).All(x => x));
        }

        [Fact]
        public void SavedCatalogueLoadsBackWithTypesFieldsAndParents()
        {
            var data = Extract("Excel", "en_US");
            var writer = new StringWriter();
            data.Save(writer);
            // The round trip goes through a string rather than a file.
            var loaded = CommandData.Load(new StringReader(writer.ToString()), "English");

            // The same Ids are expected regardless of order.
            Assert.Equal(data.IDs.OrderBy(id => id), loaded.IDs.OrderBy(id => id));
            Assert.Equal(data.Count, loaded.Count);
            var wizard = (RibbonCommand)byName(loaded, "FunctionWizard");
            Assert.Equal("Formulas", wizard.ParentTabName);
            Assert.Equal("Insert Function (Shift+F3)", wizard.Caption);
            Assert.Equal("Shift+F3", wizard.Shortcut);
            var menu = byName(loaded, "AutoSumMoreFunctions");
            // Parent links are restored as references to the loaded parent object itself.
            Assert.Same(byName(loaded, "AutoSum"), menu.ParentCommand);
            Assert.True(((ApplicationCommand)byName(loaded, "FileSaveAs")).IsBackstage);
            Assert.IsType<NonIndexableCommand>(byName(loaded, "TabFormulas"));
        }

        [Fact]
        public void DuplicatesAreCountedAndTheRibbonCommandOfAPairIsKept()
        {
            // Save appears twice with equal text, once as an application command and once as a
            // ribbon command. Print appears twice as application commands. A non-indexable entry
            // is also present.
            var index = new Dictionary<int, CommandBase>
            {
                { 1, new ApplicationCommand { Id = 1, Caption = "Save", Description = "Save this document.", ControlName = "FileSave" } },
                { 2, new RibbonCommand { Id = 2, Caption = "Save", Description = "Save this document.", ControlName = "SaveRibbon", ParentTabName = "Home" } },
                { 3, new ApplicationCommand { Id = 3, Caption = "Print", Description = "Print it.", ControlName = "FilePrint" } },
                { 4, new ApplicationCommand { Id = 4, Caption = "Print", Description = "Print it.", ControlName = "FilePrintQuick" } },
                { 5, new NonIndexableCommand { Id = 5, Caption = "Home", Description = "Home" } },
            };
            // CreateInstance with nonPublic true, so CommandGroup's parameterless constructor need
            // not be public.
            var group = (CommandGroup)System.Activator.CreateInstance(typeof(CommandGroup), true);
            foreach (var id in new[] { 1, 2, 3 })
                group.AddItem(index[id]);
            // The group is entered under Id 6 and references commands 1 to 3.
            index[6] = group;
            var processor = new CommandProcessor(CommandData.FromIndex(index, "English"));

            processor.ProcessStaticstics();
            // Four commands are counted: three application and one ribbon. The non-indexable entry
            // and the group are not counted.
            Assert.Equal(4, processor.CommandStatistic.TotalCommandsCount);
            Assert.Equal(3, processor.CommandStatistic.ApplicationCommandsCount);
            Assert.Equal(1, processor.CommandStatistic.RibbonCommandsCount);
            // Save forms a ribbon/application pair, and Print an application/application pair.
            Assert.Equal(1, processor.DuplicatesStatistic.RibbonApplicationDuplicatesCount);
            Assert.Equal(1, processor.DuplicatesStatistic.ApplicationApplicationDuplicatesCount);
            var file = Path.GetTempFileName();
            processor.SaveStatistic(file);
            // The counts are written as XML elements to a temporary file.
            Assert.Contains("<RibbonApplicationDuplicatesCount>1</RibbonApplicationDuplicatesCount>", File.ReadAllText(file));

            processor.ProcessDuplicates();
            var kept = processor.Commands.IDs.Select(id => processor.Commands[id]).OfType<Command>().Select(c => c.ControlName);
            Assert.Equal(new[] { "SaveRibbon", "FilePrint", "" }.OrderBy(n => n), kept.OrderBy(n => n));
            // After duplicate removal, every Id is renumbered to -10 or below.
            Assert.All(processor.Commands.IDs, id => Assert.True(id <= -10));
            // Inside the group, the ribbon Save takes the place of the application Save, and Print
            // stays.
            Assert.Equal(new[] { "SaveRibbon", "FilePrint" }, group.Items.Cast<Command>().Select(c => c.ControlName));
        }

        [Fact]
        public void BindTabsFindsPlainTabsAndSubTabsOfTabSets()
        {
            // Tab names match without regard to case (layout finds Layout), and contextual tabs
            // are looked up inside their tab set. A missing tab leaves ParentTab null while
            // BindTabs still returns true.
            var plain = new RibbonCommand { Id = 1, ParentTabName = "Insert" };
            var contextual = new RibbonCommand { Id = 2, ParentTabName = "layout", ParentTabSetName = "Table Tools" };
            var missing = new RibbonCommand { Id = 3, ParentTabName = "Mailings" };
            var data = CommandData.FromIndex(new Dictionary<int, CommandBase> { { 1, plain }, { 2, contextual }, { 3, missing } }, "English");
            Ribbon.Application = OfficeHost.Program.CreateHost("Word", "en_US");

            Assert.True(data.BindTabs());
            Assert.Equal("Insert", plain.ParentTab.Name);
            Assert.Equal("Layout", contextual.ParentTab.Name);
            Assert.Null(missing.ParentTab);

            // With an application that has no host object behind Ribbon.Application, BindTabs
            // reports false.
            Ribbon.Application = new OfficeApplication();
            Assert.False(data.BindTabs());
        }
    }
}
