/*
 * Keeps a command in the full index while excluding it from search indexing and duplicate checks;
 * every presentation and execution member throws.
 */
using System;
namespace Zallenia.Lucene
{
    public sealed class NonIndexableCommand : Command
    {
        public NonIndexableCommand()
        {
        }

        /// <summary>
        /// Copies six identifying fields only; Id stays 0, and Shortcut and ParentControlName keep
        /// the base defaults.
        /// </summary>
        public NonIndexableCommand(Command command)
        {
            this.Caption = command.Caption;
            this.ControlName = command.ControlName;
            this.ControlType = command.ControlType;
            this.Description = command.Description;
            this.ControlId = command.ControlId;
            this.Name = command.Name;
        }

        public override string GetPresentation()
        {
            throw new Exception("NonIndexableCommands do not have presentation");
        }

        public override string GetShortPresentation()
        {
            throw new Exception("NonIndexableCommands do not have short presentation");
        }

        public override ExecutionActionResult Execute()
        {
            throw new Exception("NonIndexableCommand is not allowed to run");
        }
    }
}
