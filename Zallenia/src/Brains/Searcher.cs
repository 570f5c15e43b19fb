using System.Collections.Generic;
using System.Linq;
using Zallenia.Lucene;
using Zallenia.Lucene.Searcher;

namespace Zallenia.Brains
{
    /// <summary>
    /// Finds the catalogue's commands for a text and hands them out three at a time (the chatbot
    /// can launch the first, second or third).
    /// </summary>
    public class Searcher
    {
        private const int PageSize = 3;

        private readonly Data data;
        private List<Command> commands = new List<Command>();
        private int position;

        public bool WereAnyCommandsFiltered { get; private set; }

        public Searcher(Data data)
        {
            this.data = data;
        }

        /// <summary>
        /// Searches with the words' spelling corrections and synonyms, leaving out ribbon commands
        /// that the host reports invisible or that do not fit the active file's compatibility mode.
        /// </summary>
        public void Search(string text)
        {
            data.WaitForBindingTabs();
            var query = new Query(text);
            SpellQueryExtender.Extend(query, Data.LemmLanguage);
            Data.synonimizer.ExtendQuery(query);

            var found = data.commandData.Search(query).Select(result => (Command)result.Command).ToList();
            var file = Globals.ThisAddIn.Application.ActiveFile;
            bool compatibility = file != null && file.IsComaptibilityMode();
            commands = found.Where(command => fits(command, compatibility)).ToList();
            WereAnyCommandsFiltered = commands.Count < found.Count;
            position = 0;
        }

        private static bool fits(Command command, bool compatibility)
        {
            var ribbonCommand = command as RibbonCommand;
            if (ribbonCommand == null)
                return true;
            if (ribbonCommand.SupportedMode == CompatibilityMode.Normal && compatibility ||
                ribbonCommand.SupportedMode == CompatibilityMode.Compatibility && !compatibility)
                return false;
            try
            {
                return ribbonCommand.IsVisible();
            }
            catch
            {
                return true;
            }
        }

        public IEnumerable<Command> GetCommands()
        {
            return commands.Skip(position).Take(PageSize);
        }

        public bool AreThereMoreCommands
        {
            get { return position + PageSize < commands.Count; }
        }

        public void GetMore()
        {
            position += PageSize;
        }
    }
}
