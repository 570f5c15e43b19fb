/*
 * Wraps a spreadsheet function as a command. Running it opens the function wizard, pastes the
 * function text through the clipboard and confirms with key presses. Its caption is a shortened
 * form of the function's description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using System.Threading;
using System.Windows.Forms;

namespace Zallenia.Lucene
{
    public sealed class FunctionCommand : ApplicationCommand
    {
        public string Function;
        public bool SingleChoice;

        /// <summary>
        /// Lowercase filler words dropped from captions. Matching is on whole space-separated
        /// words, so a word with punctuation attached is kept.
        /// </summary>
        static readonly string[] cutted = new[]
                {
                "возвращает", "вычисляет", "оценивает", "подсчитывает",
                "calculates", "estimates", "returns", "a", "the"
            };

        static readonly int MAX_WORDS_IN_CAPTION = 5;

        public FunctionCommand(string function, string description)
            : base()
        {
            Function = function;
            Name = Caption = getCaption(description);
            Description = description;
            IsBackstage = false;
            Shortcut = "";
            SingleChoice = true;
        }
        /// <summary>
        /// The wizard is opened on a thread-pool thread and the clipboard is filled on a separate
        /// STA thread. Neither thread is awaited; only the fixed sleeps space them out before the
        /// Shift+Insert paste and the Enter keys. With SingleChoice a second Enter is sent. Returns
        /// DialogBoxOpen.
        /// </summary>
        public override ExecutionActionResult Execute()
        {

            // this call is asyncronious due to the fact that wizard is still open during the control action completion
            ThreadPool.QueueUserWorkItem(unused =>
            {
                Application.CommandBars.ExecuteMso("FunctionWizard");
            });

            // the clipboard must be accessed from an STA thread
            Thread thread = new Thread(
                delegate()
                {
                    Clipboard.SetText(Function);
                });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = false;  // background thread will sometimes exit before send keys work
            thread.Start();

            System.Threading.Thread.Sleep(500);
            SendKeys.SendWait("+{INSERT}"); // fast "insert text"
            System.Threading.Thread.Sleep(100);
            SendKeys.SendWait("{ENTER}"); // next>
            if (SingleChoice)
            {                
                System.Threading.Thread.Sleep(100);
                SendKeys.SendWait("{ENTER}"); // finish
            }

            return ExecutionActionResult.DialogBoxOpen;
        }

        /// <summary>
        /// Always enabled, unlike the base check by ControlName.
        /// </summary>
        public override bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// Keeps non-filler words until five are collected, then stops and appends '...'. For
        /// "Returns the sum of all numbers in a range", the words "Returns" and "the" are dropped,
        /// and "sum of all numbers in" reaches five, giving "sum of all numbers in...". The '...'
        /// is added whenever a fifth word is reached, even if it was the last word.
        /// </summary>
        private static string getCaption(string description)
        {
            var dirtyCaption = new List<string>();
            var splitted = description.Split(' ');
            bool isChanged = false;
            foreach (var word in splitted)
            {
                if (!cutted.Contains(word.ToLower()))
                    dirtyCaption.Add(word);
                if (dirtyCaption.Count == MAX_WORDS_IN_CAPTION)
                {
                    isChanged = true;
                    break;
                }
            }

            var caption = string.Join(" ", dirtyCaption);
            if (isChanged)
                return caption + "...";
            return caption;
        }
    }
}
