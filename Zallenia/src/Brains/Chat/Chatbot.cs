/*
 * Wraps a Verbot5 engine and a single conversation State. A knowledge base is loaded from a
 * reader, and replies are produced against that state. The state's variables can be set, read, and
 * persisted to chatbot.bin in the application data folder.
 */
using Conversive.Verbot5;
using System.IO;
using Zallenia.Utilities;

namespace Zallenia.Brains.Chat
{
    public class Chatbot
    {
        Verbot5Engine verbot = new Verbot5Engine();
        State state = new State();

        public void LoadKnowledgeBase(TextReader reader)
        {
            // I don't know what for, but we need these lines for being able to load
            // and to save shipped binaries (.vkb -> .bin) and use info about them
            KnowledgeBaseItem item = new KnowledgeBaseItem();
            item.Fullpath = "";
            item.Filename = "chatbot.vkb";

            KnowledgeBase kb = verbot.LoadKnowledgeBase(reader);
            verbot.AddKnowledgeBase(kb, item);

            // Registers the base as current in the state, under the same file name that was given
            // to the item.
            state.CurrentKBs.Add("chatbot.vkb");
        }

        public void LoadState()
        {
            string folder = AppData.GetFolder();
            string path = Path.Combine(folder, @"chatbot.bin");
            // When no saved file exists, the state's variables stay as they are.
            if (File.Exists(path))
            {
                state.LoadVars(path);
            }
        }

        public void SaveState()
        {
            string folder = AppData.GetFolder();
            string path = Path.Combine(folder, @"chatbot.bin");
            state.SaveVars(path);
        }

        public string GetReply(string input)
        {
            // Returns null when the engine finds no reply, not an empty string.
            Reply reply = verbot.GetReply(input, state);
            if (reply == null)
                return null;
            return reply.Text;
        }

        // second way to convey command to AIController
        public ChatReply GetReplyWithCommand(string input)
        {
            Reply reply = verbot.GetReply(input, state);
            if (reply == null) return null;
            return new ChatReply()
            {
                Reply = reply.Text,
                Command = reply.Cmd
            };
        }

        public void SetVariable(string varName, string varValue)
        {
            // Overwrites any earlier value stored under the same name.
            state.Vars[varName] = varValue;
        }

        public string GetVariable(string varName)
        {
            return (string)state.Vars[varName];
        }
    }

    /// <summary>
    /// Pairs the reply text with the engine's command name, which AIController dispatches.
    /// </summary>
    public class ChatReply
    {
        public string Reply { get; set; }
        public string Command { get; set; }
    }
}
