/*
 * Tests three things: command search over an indexed catalogue, how a Query is built and extended,
 * and reading the host's ribbon through a live Word instance. The catalogue and search helpers
 * turn plain description strings into CommandData and turn search results back into command ids in
 * result order. A catalogue matches nothing until ProcessSearchIndexation has run on it. The
 * ribbon test sets the static Ribbon.Application first and then walks the ribbon from tabs down to
 * sub-controls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Lucene.Searcher;
using Zallenia.OfficeRibbon;
using Word = Microsoft.Office.Interop.Word;

namespace Zallenia.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Each description becomes a command whose Id is its position and whose Caption is its
        /// first word, so "Make text bold" gives Id 2 with Caption "Make".
        /// </summary>
        private static CommandData catalogue(string language, params string[] descriptions)
        {
            var index = new Dictionary<int, CommandBase>();
            for (int i = 0; i < descriptions.Length; i++)
                index[i] = new ApplicationCommand { Id = i, Caption = descriptions[i].Split(' ')[0], Description = descriptions[i] };
            return CommandData.FromIndex(index, language);
        }

        /// <summary>
        /// Keeps the order of the results, so assertions on arrays also check the ranking.
        /// </summary>
        private static int[] search(CommandData data, string text)
        {
            return data.Search(new Query(text)).Select(result => result.Command.Id).ToArray();
        }

        [Fact]
        public void AnotherFormOfAnIndexedWordFindsTheCommandBestFirst()
        {
            var english = catalogue("English", "Insert a picture", "Insert tables and pictures into tables", "Make text bold");
            // Nothing is found before indexing, so ProcessSearchIndexation must be called before
            // any search.
            Assert.Empty(search(english, "tables"));
            english.ProcessSearchIndexation();

            Assert.Equal(new[] { 1 }, search(english, "table"));
            // Both commands match, and command 0 ("Insert a picture") is expected to rank ahead of
            // command 1.
            Assert.Equal(new[] { 0, 1 }, search(english, "inserting picture"));
            Assert.Empty(search(english, "chart"));

            var russian = catalogue("Russian", "Вставка таблицы в документ", "Полужирный текст");
            russian.ProcessSearchIndexation();
            // Different word forms in the query still match the Russian description.
            Assert.Equal(new[] { 0 }, search(russian, "таблицу вставить"));

            // One command has no Description and the other has no Caption, and indexing must
            // accept both.
            var halfNamed = CommandData.FromIndex(new Dictionary<int, CommandBase>
            {
                { 0, new ApplicationCommand { Id = 0, Caption = "Bold", Description = null } },
                { 1, new ApplicationCommand { Id = 1, Caption = null, Description = "Make text italic" } },
            }, "English");
            halfNamed.ProcessSearchIndexation();
            // The caption alone is enough for "bold" to find command 0.
            Assert.Equal(new[] { 0 }, search(halfNamed, "bold"));
        }

        [Fact]
        public void QueryKeepsOnlyWordsAndExtendsThemWithSpellingsAndSynonyms()
        {
            var query = new Query("insert, a \"tabel\"!");
            // Commas, quotes and the exclamation mark are dropped, and each remaining word becomes
            // its own bracketed group.
            Assert.Equal("(insert) (a) (tabel)", query.Compile());

            SpellQueryExtender.Extend(query, "English");
            // After spell extension, the third group also holds "table", while "insert" stays a
            // group of one.
            Assert.Contains("table", query[2]);
            Assert.Equal(1, query[0].Count);

            // Each input line is a comma-separated group of equivalent words.
            var synonyms = Synonimizer.Load(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "picture, image, photo\nat, in\n"))), "English");
            var withSynonyms = new Query("photos in");
            synonyms.ExtendQuery(withSynonyms);
            // The expected output shows "photos" extended with "picture" and "in" left as a single
            // word.
            Assert.Equal("(photos OR picture) (in)", withSynonyms.Compile());
        }

        [Fact]
        public void RibbonReaderWalksTheHostsRibbon()
        {
            var word = new Word.Application(1049);
            // The static application must be set before a Ribbon is created.
            Ribbon.Application = new OfficeApplication(word);
            var ribbon = new Ribbon();

            var tabs = ribbon.GetTabs().ToList();
            Assert.Equal(new[] { "Главная", "Вставка", "Работа с таблицами" }, tabs.Select(tab => tab.Name));
            Assert.Equal(new[] { "Конструктор", "Макет" }, ribbon.GetSubTabsForTab(tabs[2]).Select(tab => tab.Name));
            // This tab has sub-tabs but no groups of its own.
            Assert.Empty(ribbon.GetGroupsForTab(tabs[2]));
            var groups = ribbon.GetGroupsForTab(tabs[0]).ToList();
            Assert.Equal(new[] { "Буфер обмена", "Шрифт" }, groups.Select(group => group.Name));

            var controls = ribbon.GetControlsForGroup(groups[1]).ToList();
            Assert.Equal(new[] { "Полужирный", "Курсив", "Подчеркнутый", "Размер шрифта", "Шрифт" }, controls.Select(c => c.Name));
            var bold = controls[0];
            Assert.Equal("Применение полужирного начертания к тексту.", bold.Description);
            Assert.Equal("Ctrl+B", bold.KeyboardShortcut);
            Assert.True(bold.IsVisible);
            var location = bold.GetScreenLocation();
            // Center.X is X plus half the width, so a width of 40 at X 100 gives 120.
            Assert.Equal(location.X + location.Width / 2, location.Center.X);
            Assert.True(location.Width > 0 && location.Height > 0);
            Assert.Equal(new[] { "Цвет подчеркивания" }, ribbon.GetSubControlsForControl(controls[2]).Select(c => c.Name));

            word.CommandBars.Controls["Italic"].Visible = false;
            // A control fetched earlier reflects later changes in the host.
            Assert.False(controls[1].IsVisible);
            // Activating a tab selects it in the host and deselects the tab that was selected
            // before.
            tabs[1].Activate();
            Assert.True(word.CommandBars.Controls["TabInsert"].Selected);
            Assert.False(word.CommandBars.Controls["TabHome"].Selected);
        }
    }
}
