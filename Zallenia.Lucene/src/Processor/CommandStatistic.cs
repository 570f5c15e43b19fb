/*
 * Plain counters and lists that CommandProcessor.ProcessStaticstics fills and SaveStatistic
 * writes. Each class writes itself to a TextWriter as XML through XmlSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Zallenia.Lucene.Processor
{
    public class CommandStatistic
    {
        public CommandStatistic()
        {
            TotalCommandsCount = 0;
            ApplicationCommandsCount = 0;
            RibbonCommandsCount = 0;
        }

        public int TotalCommandsCount { get; set; }
        public int ApplicationCommandsCount { get; set; }
        public int RibbonCommandsCount { get; set; }

        public void Save(TextWriter writer)
        {
            var serializer = new XmlSerializer(typeof(CommandStatistic));
            serializer.Serialize(writer, this);
        }
    }

    /// <summary>
    /// XmlInclude lets the serializer handle Command objects held in the CommandBase lists. Each
    /// list receives both members of a duplicate pair, id2 first and then id1, so a list holds
    /// twice as many entries as its counter.
    /// </summary>
    [XmlInclude(typeof(Command))]
    public class DuplicatesStatistic
    {
        public DuplicatesStatistic()
        {
            ApplicationApplicationDuplicatesCount = 0;
            RibbonApplicationDuplicatesCount = 0;
            RibbonRibbonDuplicatesCount = 0;

            ApplicationApplicationDuplicates = new List<CommandBase>();
            RibbonApplicationDuplicates=new List<CommandBase>();
            RibbonRibbonDuplicates = new List<CommandBase>();
        }

        public int ApplicationApplicationDuplicatesCount { get; set; }
        public int RibbonApplicationDuplicatesCount { get; set; }
        public int RibbonRibbonDuplicatesCount { get; set; }

        public List<CommandBase> ApplicationApplicationDuplicates { get; set; }
        public List<CommandBase> RibbonApplicationDuplicates { get; set; }
        public List<CommandBase> RibbonRibbonDuplicates { get; set; }
        

        public void Save(TextWriter writer)
        {
            var serializer = new XmlSerializer(typeof(DuplicatesStatistic));
            serializer.Serialize(writer, this);
        }
    }
}
