using System;
using System.Threading;
using Zallenia.Brains;
using Zallenia.CrossProduct;
using Zallenia.Lucene.Utilities;
using Zallenia.OfficeRibbon;

namespace Zallenia
{
    /// <summary>
    /// The add-in as the host loads it: created with the host's application, then started and shut
    /// down.
    /// </summary>
    public class ThisAddIn
    {
        /// <summary>
        /// Seconds after start before the ribbon tabs are bound again, then every 8 seconds.
        /// </summary>
        private const double TabBindingDelay = 5;

        public OfficeApplication Application { get; private set; }
        public string LanguagePrefix { get; private set; }

        public string ProductName
        {
            get { return Application.ProductName; }
        }

        /// <param name="application">The host's Word, Excel or PowerPoint application.</param>
        public ThisAddIn(object application)
        {
            Application = new OfficeApplication((dynamic)application);
            Globals.ThisAddIn = this;
        }

        /// <summary>
        /// "ru-RU" when the UI culture is Russian, "en-US" otherwise.
        /// </summary>
        public void SetLanguage()
        {
            LanguagePrefix = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? "ru-RU" : "en-US";
        }

        public void Startup()
        {
            Ribbon.Application = Application;
            HandPointerHolder.HandPointer = HandPointer.Create();
            Data.InitStaticData();
            AIController.CreateInstance(Application.ActiveFile);
            AIController.GetInstance().DataInstance.BindTabsAfter(TabBindingDelay);
            try
            {
                showBalloonWindow();
            }
            catch (TypeLoadException)
            {
                // Mono has no WPF: BalloonWindow fails to load there, and the add-in runs on without it.
            }
        }

        private void showBalloonWindow()
        {
            new BalloonWindow().Show();
        }

        public void Shutdown()
        {
            Data.DisposeData();
        }
    }

    public static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
