using System.IO;
using System.Xml.Linq;
using Zallenia.Lucene;

namespace Zallenia.Hinter
{
    /// <summary>
    /// Holds the catalogue and the optional hint settings of the product.
    /// </summary>
    public class HintsLister
    {
        private readonly CommandData commandData;
        private XDocument settings;

        public HintsLister(CommandData commandData)
        {
            this.commandData = commandData;
        }

        /// <summary>
        /// Null when the product has no hint settings.
        /// </summary>
        public void LoadSettings(TextReader reader)
        {
            settings = reader == null ? null : XDocument.Load(reader);
        }
    }
}
