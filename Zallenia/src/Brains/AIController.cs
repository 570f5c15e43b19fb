/*
 * Turns a user's typed message into either a chatbot reply or a balloon listing matching commands,
 * and maps clicks on that balloon's links back to running or demonstrating a command. Ask offers
 * the query to the chatbot first and runs the search only when the chatbot has no reply.
 * showCurrentCommands gives each listed command two link ids, which are keys in a shared static
 * table that Answer looks up. The async entry points run on the thread pool between makeAIBusy and
 * makeAIFree, which hold a mutex and raise busy and free events. The runner's execution start and
 * end call the same pair.
 */
using Zallenia.Balloons;
using Zallenia.Lucene;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Zallenia.Brains
{
    public class AIController
    {
        /// <summary>
        /// The single shared controller. GetInstance builds it on first use, and CreateInstance
        /// replaces it with a new one.
        /// </summary>
        private static AIController instance = null;
        
        /// <summary>
        /// The next link id to hand out. It only grows, by two per listed command, so ids stay
        /// unique across every list shown.
        /// </summary>
        private static int idCounter = 0;
        /// <summary>
        /// The run id of the top command in the latest list, or -1 after an empty search. The yes
        /// and launch... commands count from it.
        /// </summary>
        private static int lastTopId = 0;

        /// <summary>
        /// Maps each issued id to what clicking it does. It is static and never cleared, so links
        /// in older balloons still resolve.
        /// </summary>
        private static Dictionary<int, BalloonAction> idToAction = new Dictionary<int, BalloonAction>();

        private Data data;
        private Runner runner;
        private Searcher searcher;

        public Data DataInstance
        {
            get { return data; }
        }

        private string query;

        public static void CreateInstance(Zallenia.CrossProduct.OfficeFile officeFile)
        {
            instance = new AIController();
        }

        public static AIController GetInstance()
        {
            if (instance == null)
            {
                instance = new AIController();
            }
            return instance;
        }

        /// <summary>
        /// These events are static, so subscribers need no instance. Each fire method passes the
        /// controller as sender and does nothing when no one is subscribed.
        /// </summary>
        public static event EventHandler<AIMessageEventArgs> AIMessage;
        public static event EventHandler<AIControllerBecomesBusyEventArgs> AIControllerBecomeBusy;
        public static event EventHandler<AIControllerBecomesFreeEventArgs> AIControllerBecomeFree;

        /// <summary>
        /// Held from makeAIBusy to makeAIFree so queued requests run one at a time. A Mutex is
        /// owned by the thread that acquired it, so both calls must happen on the same thread.
        /// </summary>
        private Mutex controllerBusyMutex = new Mutex();

        private static void fireAIMessage(AIController controller, BalloonTag tag)
        {
            if (AIMessage != null)
            {
                AIMessage(controller, new AIMessageEventArgs(tag));
            }
        }

        private static void fireAIBusy(AIController controller)
        {
            if (AIControllerBecomeBusy != null)
            {
                AIControllerBecomeBusy(controller, new AIControllerBecomesBusyEventArgs());
            }
        }

        private static void fireAIFree(AIController controller)
        {
            if (AIControllerBecomeFree != null)
            {
                AIControllerBecomeFree(controller, new AIControllerBecomesFreeEventArgs());
            }
        }

        private void sendMessageToUser(BalloonTag tag)
        {
            fireAIMessage(this, tag);
        }

        private void sendMessageToUser(string message)
        {
            fireAIMessage(this, new BalloonTag(message));
        }

        /// <summary>
        /// Builds the searcher and the runner over one Data. Runner replies are forwarded as
        /// balloons, and runner execution start and end are mapped onto the busy mutex and events.
        /// </summary>
        private AIController()
        {
            data = new Data();
            searcher = new Searcher(data);
            runner = new Runner(data);
            runner.ReplyToUser += (object sender, AIMessageEventArgs e) => { sendMessageToUser(e.Tag);  };
            runner.ExecutionStarted += (_, _1) => { makeAIBusy(); };
            runner.ExecutionCompleted += (_, _1) => { makeAIFree(); };
        }

        /// <summary>
        /// Builds one balloon from the searcher's current page of commands. Each command gets a
        /// link whose run id is followed by its show id. A -999 link is added when more results
        /// exist.
        /// </summary>
        private void showCurrentCommands()
        {
            List<Zallenia.Lucene.Command> commands = searcher.GetCommands().ToList();
            if (commands.Count == 0)
            {
                // This returns before lastTopId is touched, so it keeps the value from the
                // previous list.
                sendMessageToUser(Data.chatbot.GetReply("_noMore"));
                return;
            }

            // Cleared before the loop. The i == 0 branch sets it again because the list is
            // non-empty here.
            lastTopId = -1;
            if (commands.Count > 0)
            {
                // The wording depends on the count: _choose for several commands and _mayBe for a
                // single one.
                string notifyAboutTopCommand = commands.Count > 1 ? Data.chatbot.GetReply("_choose") : Data.chatbot.GetReply("_mayBe");
                BalloonTag tag = new BalloonTag(notifyAboutTopCommand);
                for (int i = 0; i < commands.Count; i++)
                {
                    // Replaces the _fileMenu placeholder with the chatbot's localized text for it.
                    string text = commands[i].GetPresentation().Replace("_fileMenu", Data.chatbot.GetReply("_fileMenu"));
                    Link link = new Link(idCounter, text);
                    link.Command = commands[i];
                    link.IsEnabled = runner.CanRun(commands[i]);
                    link.DoButtonEnabled = runner.CanRun(commands[i]);
                    link.ShowButtonEnabled = runner.CanShow(commands[i]);
                    // A link that cannot run is still listed, and it carries the runner's reason
                    // as its hint.
                    link.Hint = link.IsEnabled ? null : runner.GetReasonWhyCantRun(commands[i]);
                    link.Id = idCounter;
                    // Copied into locals so each lambda keeps this command's ids. Reading
                    // idCounter at click time would give a later value.
                    var idOnClick = idCounter;
                    var idOnClickShow = idCounter + 1;
                    link.OnClick += () => { AnswerAsync(idOnClick); };
                    link.OnClickShow += () => { AnswerAsync(idOnClickShow); };

                    // The key order must match idOnClick and idOnClickShow: the run action first,
                    // then the show action. The keys never repeat because the counter only
                    // increases.
                    idToAction.Add(idCounter++, new BalloonAction(text, commands[i], false));
                    idToAction.Add(idCounter++, new BalloonAction(text, commands[i], true));
                    tag.AddLink(link);

                    if (i == 0)
                    {
                        // After the two Adds the counter is two past the run id. Example: starting
                        // at 10, the ids are 10 and 11, the counter becomes 12, and the run id is
                        // 12 - 2 = 10.
                        lastTopId = idCounter - 2;
                    }
                }
                if (searcher.AreThereMoreCommands)
                {
                    // -999 is never a table key. Answer treats it as a request for the next page
                    // of results.
                    Link otherLink = new Link(-999, Data.chatbot.GetReply("_other"));
                    otherLink.OnClick += () => { AnswerAsync(-999); };
                    tag.AddLink(otherLink);
                }
                sendMessageToUser(tag);
            }
            return;
        }

        /// <summary>
        /// Dispatches the command name the chatbot attached to its reply. A name with no matching
        /// case, including null, does nothing.
        /// </summary>
        private void processInternalCommand(string command)
        {
            switch (command)
            {
                case "yes":
                    // When lastTopId is -1, Answer rejects the negative id, so yes does nothing.
                    Answer(lastTopId);
                    break;
                case "no":
                    // Asks for more results, the same as clicking the -999 link.
                    Answer(-999);
                    break;
                case "launchFirst":
                    if (lastTopId >= 0)
                    {
                        Answer(lastTopId);
                    }
                    break;
                case "launchSecond":
                    // Each command holds two ids, so the n-th command's run id is 2(n-1) past the
                    // first; guards against stepping past the ids issued so far.
                    if (lastTopId >= 0 && idCounter - lastTopId > 2)
                    {
                        Answer(lastTopId + 2);
                    }
                    break;
                case "launchThird":
                    // Example: with run ids 10, 12 and 14 and the counter at 16, 16 - 10 = 6 is
                    // greater than 4, so id 14 runs.
                    if (lastTopId >= 0 && idCounter - lastTopId > 4)
                    {
                        Answer(lastTopId + 4);
                    }
                    break;
                case "searchHowTo":
                    // Searches for the command text the chatbot captured in its command variable
                    // instead of the whole message.
                    query = Data.chatbot.GetVariable("command");
                    replyWithLucene();
                    break;
                case "undo":
                    // Undo and redo pass fixed ids straight to the runner and bypass the link
                    // table.
                    runner.RunId(128);
                    break;
                case "redo":
                    runner.RunId(129);
                    break;
            }
        }

        /// <summary>
        /// Exposes the static top run id. It is shared by every instance.
        /// </summary>
        public int LastTopId
        {
            get { return lastTopId; }
        }

        /// <summary>
        /// Returns false only when the chatbot has no reply, which lets Ask fall back to search. A
        /// reply with empty text still counts as handled, and its command is still processed.
        /// </summary>
        private bool tryToReplyWithChatbot()
        {
            Zallenia.Brains.Chat.ChatReply reply = Data.chatbot.GetReplyWithCommand(query);
            if (reply == null)
                return false;
            if (!String.IsNullOrEmpty(reply.Reply))
            {
                sendMessageToUser(reply.Reply);
            }
            processInternalCommand(reply.Command);
            return true;
        }

        /// <summary>
        /// Searches for the stored query, then either lists the results or explains why there are
        /// none.
        /// </summary>
        private void replyWithLucene()
        {
            searcher.Search(query);
            List<Command> commands = searcher.GetCommands().ToList();
            if (commands.Count > 0)
            {
                showCurrentCommands();
            }
            else
            {
                // The latest list is empty, so "yes" and "launch..." have nothing to run.
                lastTopId = -1;
                // _buttonInvisible is used when matches existed but were all filtered out;
                // otherwise the reply is _cantUnderstand.
                if (searcher.WereAnyCommandsFiltered)
                {
                    sendMessageToUser(Data.chatbot.GetReply("_buttonInvisible"));
                }
                else
                {
                    sendMessageToUser(Data.chatbot.GetReply("_cantUnderstand"));
                }
            }
        }

        public void Ask(string message)
        {
            // The lowercased, trimmed text goes into the field that both reply paths read. A null
            // message throws here.
            this.query = message.ToLower().Trim();

            if (tryToReplyWithChatbot())
            {
                return;
            }
            replyWithLucene();
        }

        /// <summary>
        /// The optional delay is spent after the mutex is taken, so other queued requests wait
        /// behind it.
        /// </summary>
        public void AskAsync(string message, int waitMilliseconds = 0)
        {
            ThreadPool.QueueUserWorkItem((unused) =>
            {
                makeAIBusy();
                Thread.Sleep(waitMilliseconds);
                Ask(message);
                makeAIFree();
            });
        }

        /// <summary>
        /// Handles a link id. -999 lists the next page, and any other id outside 0 to idCounter - 1
        /// is ignored. Every id below idCounter was added to the table, so the lookup cannot miss.
        /// </summary>
        public void Answer(int id)
        {
            if (id == -999)
            {
                searcher.GetMore();
                showCurrentCommands();
                return;
            }

            if (id < 0 || id >= idCounter)
                return;

            BalloonAction balloonAction = idToAction[id];
            // An action without a command asks again with its Alternative text.
            // showCurrentCommands only creates command actions.
            if (balloonAction.IsCommand)
            {
                if (!balloonAction.ShowHowToRunCommand)
                    runner.RunCommand(balloonAction.Command);
                else
                    runner.ShowHowToRunCommand(balloonAction.Command);
            }
            else
                Ask(balloonAction.Alternative);
        }

        /// <summary>
        /// Runs Answer on a pool thread inside the busy/free pair, so it waits for any request
        /// already in progress.
        /// </summary>
        public void AnswerAsync(int id)
        {
            ThreadPool.QueueUserWorkItem((unused) =>
            {
                makeAIBusy();
                this.Answer(id);
                makeAIFree();
            });
        }

        /// <summary>
        /// Blocks until no other request holds the mutex, then announces busy. It must be paired
        /// with makeAIFree on the same thread.
        /// </summary>
        private void makeAIBusy()
        {
            controllerBusyMutex.WaitOne();
            fireAIBusy(this);
        }

        private void makeAIFree()
        {
            // Free is announced before the release, so listeners hear it before the next waiting
            // request announces busy.
            fireAIFree(this);
            controllerBusyMutex.ReleaseMutex();
        }
    }
}
