/*
 * Describes what a balloon link does when clicked. It runs or demonstrates a Command, depending on
 * ShowHowToRunCommand, or asks again with the Alternative text when no command is set.
 */
using Zallenia.Lucene;
using System;

namespace Zallenia.Brains
{
    /// <summary>
    /// Action bind for balloons's links
    /// </summary>
    public class BalloonAction
    {
        public bool IsCommand
        {
            // Derived from Command, so an action built with the text-and-alternative constructor
            // is never a command.
            get { return Command != null; }
        }
        public bool ShowHowToRunCommand { get; set; }
        public string Text { get; set; }
        public string Alternative { get; set; }
        public Command Command { get; set; }

        public BalloonAction(string text, string alternative)
        {
            Text = text;
            Alternative = alternative;
        }
        public BalloonAction(string text, Command command)
        {
            Text = text;
            Command = command;
        }
        public BalloonAction(string text, Command command, bool isToShowHowToRunCommand)
        {
            Text = text;
            Command = command;
            ShowHowToRunCommand = isToShowHowToRunCommand;
        }
    }
}
