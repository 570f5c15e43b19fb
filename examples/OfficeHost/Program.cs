// The example host: plays Office's part for this code on the Office stand-in (stubs/Office).
//   OfficeHost extract {Word|Excel|PowerPoint} {ru_RU|en_US} [folder]
//     extracts the command catalogue from the stand-in host, saves its duplicate statistics,
//     removes the duplicates and saves the catalogue as commandData.{Product}.2013.xml.
using System;
using System.IO;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Lucene.Processor;
using Zallenia.OfficeRibbon;

namespace OfficeHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || (args[0] != "extract"))
            {
                Console.Error.WriteLine("usage: OfficeHost extract {Word|Excel|PowerPoint} {ru_RU|en_US} [folder]");
                return 2;
            }
            var application = CreateHost(args[1], args[2]);
            return Extract(application, args[2], args.Length > 3 ? args[3] : ".");
        }

        /// <summary>
        /// The stand-in host of the product in the UI language, with one file open.
        /// </summary>
        public static OfficeApplication CreateHost(string product, string language)
        {
            int lcid = language == "ru_RU" ? 1049 : 1033;
            switch (product)
            {
                case "Word":
                    var word = new Microsoft.Office.Interop.Word.Application(lcid);
                    word.Open("Document1.docx");
                    return new OfficeApplication(word);
                case "Excel":
                    var excel = new Microsoft.Office.Interop.Excel.Application(lcid);
                    excel.Open("Book1.xlsx");
                    return new OfficeApplication(excel);
                case "PowerPoint":
                    var powerPoint = new Microsoft.Office.Interop.PowerPoint.Application(lcid);
                    powerPoint.Open("Presentation1.pptx");
                    return new OfficeApplication(powerPoint);
            }
            throw new ArgumentException("Unknown product: " + product);
        }

        private static int Extract(OfficeApplication application, string language, string folder)
        {
            Ribbon.Application = application;
            CommandData.ExtractionProgress += (sender, e) => Console.WriteLine("extracted {0}%", e.Progress);
            var data = CommandData.Extract(application, language == "ru_RU" ? "Russian" : "English");
            Console.WriteLine("extracted {0} searchable commands", data.Count);

            var processor = new CommandProcessor(data);
            processor.ProcessStaticstics();
            var statistics = Path.Combine(folder, string.Format("statistics.{0}.{1}.xml", application.ProductName, language));
            processor.SaveStatistic(statistics);
            Console.WriteLine("duplicates: {0} application, {1} ribbon/application, {2} ribbon; saved to {3}",
                processor.DuplicatesStatistic.ApplicationApplicationDuplicatesCount,
                processor.DuplicatesStatistic.RibbonApplicationDuplicatesCount,
                processor.DuplicatesStatistic.RibbonRibbonDuplicatesCount, statistics);
            processor.ProcessDuplicates();

            var output = Path.Combine(folder, string.Format("commandData.{0}.{1}.xml", application.ProductName, application.ProductVersionByYear));
            using (var writer = new StreamWriter(output))
                processor.Commands.Save(writer);
            Console.WriteLine("{0} searchable commands saved to {1}:", processor.Commands.Count, output);
            Console.WriteLine(File.ReadAllText(output));
            return 0;
        }
    }
}
