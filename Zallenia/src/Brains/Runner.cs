using System;
using Zallenia.Balloons;
using Zallenia.Lucene;

namespace Zallenia.Brains
{
    /// <summary>
    /// Runs commands in the host and shows where they are, and tells the user what happened.
    /// </summary>
    public class Runner
    {
        private readonly Data data;

        public event EventHandler<AIMessageEventArgs> ReplyToUser;
        public event EventHandler ExecutionStarted;
        public event EventHandler ExecutionCompleted;

        public Runner(Data data)
        {
            this.data = data;
        }

        private void reply(string message)
        {
            if (ReplyToUser != null)
                ReplyToUser(this, new AIMessageEventArgs(new BalloonTag(message)));
        }

        /// <summary>
        /// The command is enabled in the host and the file is not in protected view.
        /// </summary>
        public bool CanRun(Command command)
        {
            return command.IsEnabled() && !Globals.ThisAddIn.Application.IsProtectedView;
        }

        /// <summary>
        /// Only a ribbon command whose tab is bound can be pointed at.
        /// </summary>
        public bool CanShow(Command command)
        {
            var ribbonCommand = command as RibbonCommand;
            return ribbonCommand != null && ribbonCommand.IsParentTabAvailable();
        }

        /// <summary>
        /// The reason the unavailability chatbot gives for the command, or its general one.
        /// </summary>
        public string GetReasonWhyCantRun(Command command)
        {
            string key = Globals.ThisAddIn.Application.IsProtectedView ? "_protectedView" : command.ControlName;
            return Data.unavailabilityReasonsChatbot.GetReply(key) ?? Data.unavailabilityReasonsChatbot.GetReply("_general");
        }

        /// <summary>
        /// Runs on the calling thread between ExecutionStarted and ExecutionCompleted, then replies
        /// with what the run changed ("_TurnedOn", "_DialogBoxOpen", ...) or with the error.
        /// </summary>
        public void RunCommand(Command command)
        {
            if (ExecutionStarted != null)
                ExecutionStarted(this, EventArgs.Empty);
            string message;
            try
            {
                message = Data.chatbot.GetReply("_" + command.Execute());
            }
            catch (Exception ex)
            {
                Data.chatbot.SetVariable("error", ex.Message);
                message = Data.chatbot.GetReply("_error");
            }
            if (ExecutionCompleted != null)
                ExecutionCompleted(this, EventArgs.Empty);
            reply(message);
        }

        /// <summary>
        /// Points the hand at the command's control on the ribbon.
        /// </summary>
        public void ShowHowToRunCommand(Command command)
        {
            try
            {
                Globals.ThisAddIn.Application.ShowRibbon();
                ((RibbonCommand)command).Highlight();
            }
            catch (Exception ex)
            {
                Data.chatbot.SetVariable("error", ex.Message);
                reply(Data.chatbot.GetReply("_error"));
            }
        }

        /// <summary>
        /// Runs the host's command-bar control of that id (128 undo, 129 redo).
        /// </summary>
        public void RunId(int id)
        {
            Globals.ThisAddIn.Application.FindControl(id).Execute();
        }
    }
}
