/*
 * Loads and holds everything the controller searches over. Process-wide static resources (the
 * language, both chatbots, the synonyms and the hints lister) are set up by InitStaticData. The
 * per-instance command data is built on a background thread. Most resources are embedded manifest
 * streams named by language prefix, product name and product year. A file with a fixed name in the
 * Documents folder overrides the command data, the synonyms or the main chatbot. The instance's
 * tab mutex is held during loading and during each tab-binding attempt, and WaitForBindingTabs
 * blocks until these finish.
 */
using Zallenia.Lucene;
using Zallenia.Lucene.Searcher;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using MessageBox = System.Windows.Forms.MessageBox;
using Zallenia.Utilities;
using System.Globalization;
using Zallenia.Brains.Chat;

namespace Zallenia.Brains
{
    /// <summary>
    /// Data needed for intantiation AIController instance
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Set to the user's Documents folder, where override files are looked for.
        /// </summary>
        private static string myDocsPath = null;

        /// <summary>
        /// Assigned on the loading thread and null until then. Callers should wait with
        /// WaitForBindingTabs before reading it.
        /// </summary>
        public CommandData commandData;

        private static Assembly assembly = null;
        /// <summary>
        /// The add-in language prefix with hyphens turned into underscores, for example en-US
        /// becomes en_US. It is used in resource names and as the key into lemmLanguage.
        /// </summary>
        private static string languagePrefix = String.Empty;

        /// <summary>
        /// Defaults to Russian until InitStaticData or a Data instance maps the add-in language;
        /// languages outside the two entries make the dictionary lookup throw.
        /// </summary>
        public static string LemmLanguage = "Russian";
        private static readonly IDictionary<string, string> lemmLanguage = new Dictionary<string, string>()
        {
            { "ru_RU", "Russian" },
            { "en_US", "English" }
        };

        /// <summary>
        /// Process-wide instances. Each is created only while still null, so later initialisation
        /// calls and new Data instances reuse them.
        /// </summary>
        public static Synonimizer synonimizer = null;
        public static Chatbot chatbot = null;
        public static Chatbot unavailabilityReasonsChatbot = null;
        public static Zallenia.Hinter.HintsLister hinter = null;

        /// <summary>
        /// Guards commandData while it loads and while tabs are bound.
        /// </summary>
        private Mutex tabsBindingMutex = new Mutex();

        public Mutex TabsBindingMutex
        {
            get { return tabsBindingMutex; }
        }

        public Data()
        {
            myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            assembly = Assembly.GetExecutingAssembly();

            languagePrefix = Globals.ThisAddIn.LanguagePrefix.Replace("-", "_");
            // Throws if the prefix is neither ru_RU nor en_US.
            LemmLanguage = lemmLanguage[languagePrefix];

            // Loaded in the background while holding the tab mutex, so WaitForBindingTabs blocks
            // until command data is ready; the constructor returns once the mutex is held.
            var loading = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem((unused) => {
                tabsBindingMutex.WaitOne();
                loading.Set();
                loadCommandData();
                tabsBindingMutex.ReleaseMutex();
            });
            loading.WaitOne();
        }

        /// <summary>
        /// Builds commandData in order: parse the XML, attach manual descriptions, append Excel
        /// functions, then index everything for search. Binding to the app and tab binding come
        /// last.
        /// </summary>
        private void loadCommandData()
        {
            Stream s = null;
            string path = Path.Combine(myDocsPath, "zalleniaCommandData.xml");

            // A command data file in Documents takes precedence over the embedded resource, and a
            // message box announces it.
            if (File.Exists(path))
            {
                s = File.Open(path, FileMode.Open);
                MessageBox.Show("Используется внешний xml-файл.");
            }
            else
            {
                s = assembly.GetManifestResourceStream(String.Format("Zallenia.data.{0}.commandData.{1}.{2}.xml", languagePrefix,
                    Globals.ThisAddIn.ProductName, Globals.ThisAddIn.Application.ProductVersionByYear));
            }


            // Disposing the reader also closes the underlying file or resource stream.
            using (var xmlStream = new StreamReader(s))
            {
                commandData = CommandData.Load(xmlStream, LemmLanguage);
            }

            loadManualDescriptions();
            loadExcelCommands();

            commandData.ProcessSearchIndexation();

            // The hints lister is built once per process from the first command data loaded. A
            // missing hints resource still loads, with null settings.
            if (hinter == null) {
                hinter = new Zallenia.Hinter.HintsLister(commandData);
                Stream hintsStream = assembly.GetManifestResourceStream(String.Format("Zallenia.data.{0}.hintsSettings.{1}.{2}.xml", languagePrefix,
                    Globals.ThisAddIn.ProductName, Globals.ThisAddIn.Application.ProductVersionByYear));

                if (hintsStream == null)
                {
                    hinter.LoadSettings(null);
                }
                else
                {
                    using (var stream = new StreamReader(hintsStream))
                    {
                        hinter.LoadSettings(stream);
                    }
                }
            }

            commandData.BindApp(Globals.ThisAddIn.Application);
            Globals.ThisAddIn.Application.ShowRibbon();

            // Queues work that waits on the same mutex, so binding starts only after the loading
            // thread releases it.
            BindTabs();
        }

        // to load synonyms and chatbots first in another thread, than work with my app settings...
        public static void InitStaticData()
        {
            // Sets only the current thread's culture and UI culture, from the Office UI language,
            // before the add-in language is chosen.
            myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            assembly = Assembly.GetExecutingAssembly();

            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Globals.ThisAddIn.Application.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI]);

            // Must run before LanguagePrefix is read, because the prefix and LemmLanguage come
            // from it.
            Globals.ThisAddIn.SetLanguage();
            languagePrefix = Globals.ThisAddIn.LanguagePrefix.Replace("-", "_");
            LemmLanguage = lemmLanguage[languagePrefix];
            if (chatbot == null)
            {
                loadChatBot();
            }
            if (unavailabilityReasonsChatbot == null)
            {
                loadUnavailabilityChatBot();
            }
            if (synonimizer == null)
            {
                loadSynonyms();
            }
        }

        private void loadManualDescriptions()
        {
            Stream s = assembly.GetManifestResourceStream(String.Format("Zallenia.data.{0}.manualDescriptions.{1}.{2}.xml", languagePrefix,
                Globals.ThisAddIn.ProductName, Globals.ThisAddIn.Application.ProductVersionByYear));
            // With no description resource, this empty instance answers every GetDescription call.
            ManualDescriptions descriptions = new ManualDescriptions();
            if(s != null) {
                using (var xmlStream = new StreamReader(s))
                {
                    descriptions = ManualDescriptions.LoadFromXml(xmlStream);
                }
            }

            // Every command's Description is overwritten, including with whatever an empty
            // instance returns.
            foreach (Command c in commandData)
            {
                c.Description = descriptions.GetDescription(c);
            }
        }

        /// <summary>
        /// Skipped when no Excel application is attached. Otherwise Excel functions become extra
        /// searchable commands before indexing.
        /// </summary>
        private void loadExcelCommands()
        {
            if (Globals.ThisAddIn.Application.excelApp == null)
                return;
            Stream s = assembly.GetManifestResourceStream(String.Format("Zallenia.data.{0}.ExcelFunctions.{1}.txt", languagePrefix,
                Globals.ThisAddIn.Application.ProductVersionByYear));
            ExcelFunctions functions = new ExcelFunctions();
            using (var r = new StreamReader(s))
            {
                functions.Load(r);
            }
            commandData.AppendIndexableCommands(functions.Commands);
        }

        private static void loadSynonyms()
        {
            Stream s = null;

            // A synonyms CSV in Documents overrides the embedded one for the current language.
            string path = Path.Combine(myDocsPath, "description-synonyms.csv");

            if (File.Exists(path))
            {
                s = File.Open(path, FileMode.Open);
                MessageBox.Show("Используется внешний файл синонимов.");
            }
            else
            {
                s = assembly.GetManifestResourceStream("Zallenia.data." + languagePrefix + ".synonyms.csv");
            }
            using (var r = new StreamReader(s))
            {
                synonimizer = Synonimizer.Load(r, LemmLanguage);
            }
        }

        private static void loadChatBot()
        {
            chatbot = new Chatbot();
            string chatbotPath = Path.Combine(myDocsPath, "chatbot.vkb");
            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = null;
            if (File.Exists(chatbotPath))
            {
                MessageBox.Show("Используется внешний файл чатбота.");
                s = File.Open(chatbotPath, FileMode.Open);
            }
            else
            {
                s = a.GetManifestResourceStream(String.Format("Zallenia.data.{0}.chatbot.{1}.vkb", languagePrefix, Globals.ThisAddIn.Application.ProductVersionByYear));
            }

            using (var r = new StreamReader(s))
            {
                chatbot.LoadKnowledgeBase(r);
            }
            // name is set before LoadState, so a saved name can replace the account name. product
            // is set after it, so it reflects the current product.
            chatbot.SetVariable("name", Environment.UserName);
            chatbot.LoadState();
            chatbot.SetVariable("product", Globals.ThisAddIn.ProductName);
        }

        /// <summary>
        /// Unlike the main chatbot, this one has no Documents override and no saved state.
        /// </summary>
        private static void loadUnavailabilityChatBot()
        {
            unavailabilityReasonsChatbot = new Chatbot();
            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(String.Format("Zallenia.data.{0}.unavailabilityReasons.{1}.{2}.vkb", languagePrefix, Globals.ThisAddIn.ProductName, Globals.ThisAddIn.Application.ProductVersionByYear));
            using (var r = new StreamReader(s))
            {
                unavailabilityReasonsChatbot.LoadKnowledgeBase(r);
            }
        }

        /// <summary>
        /// Persists only the main chatbot's variables.
        /// </summary>
        public static void DisposeData()
        {
            if (chatbot != null)
            {
                chatbot.SaveState();
            }
        }

        System.Threading.Timer bindingTimer;

        /// <summary>
        /// Retries commandData.BindTabs once a second until it succeeds, holding the mutex
        /// throughout so waiters block until binding is done.
        /// </summary>
        public void BindTabs()
        {
            ThreadPool.QueueUserWorkItem((unused) =>
            {
                tabsBindingMutex.WaitOne();
                while (!commandData.BindTabs())
                {
                    Thread.Sleep(1000);
                }
                tabsBindingMutex.ReleaseMutex();
            });
        }

        /// <summary>
        /// Binding restarts on a timer: first after the given seconds, then every 8 seconds. Any
        /// earlier timer is stopped and disposed first. Example: 2.5 seconds becomes a first call
        /// at 2500 ms. Overlapping attempts queue on the mutex.
        /// </summary>
        public void BindTabsAfter(double seconds)
        {
            if (bindingTimer != null)
            {
                bindingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                bindingTimer.Dispose();
            }
            bindingTimer = new Timer(new TimerCallback((dumb) => { BindTabs(); }));
            bindingTimer.Change((int)(seconds * 1000), 8000);
        }

        /// <summary>
        /// Acquiring and then releasing at once waits out any load or binding in progress without
        /// keeping the mutex.
        /// </summary>
        public void WaitForBindingTabs()
        {
            tabsBindingMutex.WaitOne();
            tabsBindingMutex.ReleaseMutex();
        }
    }
}
