using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zallenia.Lucene;

namespace Zallenia.Brains
{
    /// <summary>
    /// Descriptions written by hand for some commands, by control name:
    /// &lt;ManualDescriptions&gt;&lt;Description control="Bold"&gt;...&lt;/Description&gt;&lt;/ManualDescriptions&gt;
    /// </summary>
    public class ManualDescriptions
    {
        private Dictionary<string, string> descriptions = new Dictionary<string, string>();

        public static ManualDescriptions LoadFromXml(TextReader reader)
        {
            return new ManualDescriptions
            {
                descriptions = XDocument.Load(reader).Root.Elements("Description")
                    .ToDictionary(element => (string)element.Attribute("control"), element => element.Value.Trim())
            };
        }

        /// <summary>
        /// The manual description of the command, or the one it has.
        /// </summary>
        public string GetDescription(Command command)
        {
            string description;
            return descriptions.TryGetValue(command.ControlName, out description) ? description : command.Description;
        }
    }
}
