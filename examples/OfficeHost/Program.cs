// The example host: plays Office's part for this code on the Office stand-in (stubs/Office).
//   OfficeHost extract {Word|Excel|PowerPoint} {ru_RU|en_US} [folder]
//     extracts the command catalogue from the stand-in host, saves its duplicate statistics,
//     removes the duplicates and saves the catalogue as commandData.{Product}.2013.xml.
//   OfficeHost run {Word|Excel|PowerPoint} {ru_RU|en_US}
//     loads the add-in into the stand-in host as VSTO would and talks to it: a typed line is asked,
//     "#id" clicks a link; prints each balloon, the busy/free events and what the host ran. The
//     end of input shuts the add-in down.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Zallenia;
using Zallenia.Brains;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Lucene.Processor;
using Zallenia.OfficeRibbon;

namespace OfficeHost
{
    public static class Program
    {
        /// <summary>
        /// The verb and argument count are checked first, and a bad call exits with code 2 and the
        /// usage on standard error. The host is built before either verb runs, so an unknown
        /// product surfaces as the ArgumentException from CreateHost rather than as the usage
        /// message.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3 || (args[0] != "extract" && args[0] != "run"))
            {
                Console.Error.WriteLine("usage: OfficeHost {extract|run} {Word|Excel|PowerPoint} {ru_RU|en_US} [folder]");
                return 2;
            }
            var application = CreateHost(args[1], args[2]);
            if (args[0] == "run")
                return Run(application);
            return Extract(application, args[2], args.Length > 3 ? args[3] : ".");
        }

        /// <summary>
        /// The stand-in host of the product in the UI language, with one file open.
        /// </summary>
        public static OfficeApplication CreateHost(string product, string language)
        {
            // Only "ru_RU" selects 1049; every other language string, including a misspelt one,
            // falls through to 1033, so an unrecognised language behaves like "en_US".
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
            // Reached only when no case matched, since every case returns its wrapped application.
            throw new ArgumentException("Unknown product: " + product);
        }

        private static int Extract(OfficeApplication application, string language, string folder)
        {
            // Ribbon's constructor reads its root from this static property, so it must be set
            // before the extraction builds any Ribbon; otherwise the ribbon walk yields no tabs.
            Ribbon.Application = application;
            CommandData.ExtractionProgress += (sender, e) => Console.WriteLine("extracted {0}%", e.Progress);
            // CommandData takes the language as "Russian" or "English", the same names Lemmatizer
            // and Speller use, not the ru_RU form passed on the command line.
            var data = CommandData.Extract(application, language == "ru_RU" ? "Russian" : "English");
            Console.WriteLine("extracted {0} searchable commands", data.Count);

            var processor = new CommandProcessor(data);
            // Statistics are computed and saved before ProcessDuplicates runs, so the printed and
            // saved counts describe the catalogue while its duplicates are still in it.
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

        private static int Run(OfficeApplication host)
        {
            // busy counts busy events not yet matched by a free event, and free is set only when
            // it drops back to zero. Nested busy/free pairs raised by one question therefore keep
            // the loop waiting until the last one finishes; Interlocked is used because the
            // controller raises these events on worker threads.
            int busy = 0;
            var free = new ManualResetEvent(false);
            AIController.AIMessage += (sender, e) =>
            {
                Console.WriteLine("balloon: " + e.Tag.Message);
                foreach (var link in e.Tag.Links)
                    Console.WriteLine("  #{0} {1} [{2}{3}{4}]{5}", link.Id, link.Text, link.IsEnabled ? "enabled" : "disabled",
                        link.DoButtonEnabled ? string.Format(", do #{0}", link.Id) : "",
                        link.ShowButtonEnabled ? string.Format(", show #{0}", link.Id + 1) : "",
                        link.Hint == null ? "" : " hint: " + link.Hint);
            };
            AIController.AIControllerBecomeBusy += (sender, e) => { Console.WriteLine("[busy]"); Interlocked.Increment(ref busy); };
            AIController.AIControllerBecomeFree += (sender, e) =>
            {
                Console.WriteLine("[free]");
                if (Interlocked.Decrement(ref busy) == 0)
                    free.Set();
            };

            // Hands ThisAddIn the host's underlying object, as a real host would, so the add-in
            // builds its own OfficeApplication wrapper and registers itself in Globals.
            var addIn = new ThisAddIn(host.RealObject);
            addIn.Startup();
            Console.WriteLine("{0} {1} started in {2}; type a question, or #id to click a link", addIn.ProductName,
                addIn.Application.ProductVersionByYear, addIn.LanguagePrefix);
            int ran = 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                // Reset comes before the request is dispatched, so a free event left over from the
                // previous line cannot release the wait below early.
                free.Reset();
                int id;
                if (line.StartsWith("#") && int.TryParse(line.Substring(1), out id))
                    AIController.GetInstance().AnswerAsync(id);
                else
                    AIController.GetInstance().AskAsync(line);
                free.WaitOne();
                Thread.Sleep(300);
                var bars = host.CommandBars;
                // ran holds how many host log entries were already printed, so only new ones are
                // shown, e.g. with 2 printed and 5 logged this prints entries 3 to 5.
                lock (bars.Ran)
                {
                    foreach (var what in bars.Ran.Skip(ran))
                        Console.WriteLine("host ran: " + what);
                    ran = bars.Ran.Count;
                }
            }
            // ReadLine returns null only at the end of input, which ends the loop; Shutdown then
            // disposes the shared static data.
            addIn.Shutdown();
            Console.WriteLine("add-in shut down");
            return 0;
        }
    }
}
