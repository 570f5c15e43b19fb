using System;
using System.IO;

namespace Zallenia.Utilities
{
    public static class AppData
    {
        /// <summary>
        /// The add-in's folder in the user's application data, created when missing.
        /// </summary>
        public static string GetFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zallenia");
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
