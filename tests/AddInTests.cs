/*
 * Drives the add-in end to end in the host that OfficeHost.Program.CreateHost returns. The AddIn
 * wrapper subscribes to the static AIController events, starts ThisAddIn, and waits for ribbon
 * tabs to bind before any test asks anything. Ask and Click each make one controller call, block
 * until the busy/free depth returns to zero, and return only the balloons raised since that call
 * began. Tests check chat replies, command paging, running and undoing commands, pointing at a
 * control, disabled-command hints, Excel functions, searcher filtering and a bare Chatbot. Static
 * settings such as Data.chatbot, Data.synonimizer and Data.LemmLanguage are changed inside tests,
 * so the order of steps within a test matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zallenia.Balloons;
using Zallenia.Brains;
using Zallenia.Brains.Chat;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Lucene.Utilities;

namespace Zallenia.Tests
{
    /// <summary>
    /// The add-in started in the stand-in host as the example host starts it; Ask and Click wait
    /// until the controller is free again.
    /// </summary>
    internal sealed class AddIn : IDisposable
    {
        /// <summary>
        /// Every balloon tag the controller sends through AIMessage. The handler appends under a
        /// lock on this list, and wait slices off the tail added during one call.
        /// </summary>
        public readonly List<BalloonTag> Balloons = new List<BalloonTag>();
        /// <summary>
        /// Holds "busy" and "free" in arrival order, so the Word test can check that they pair up.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        public readonly OfficeApplication Host;
        private readonly ThisAddIn addIn;
        /// <summary>
        /// Signalled when depth falls back to zero. wait resets it before each action, so a signal
        /// left over from an earlier call cannot release the next wait early.
        /// </summary>
        private readonly ManualResetEvent free = new ManualResetEvent(false);
        /// <summary>
        /// Counts busy notifications not yet matched by a free, so nested busy periods keep the
        /// event unsignalled until the last free.
        /// </summary>
        private int depth;

        public AddIn(string product)
        {
            // The host is created first because ThisAddIn is built from Host.RealObject.
            Host = OfficeHost.Program.CreateHost(product, "en_US");
            // The handlers are static subscriptions made before Startup, so anything raised during
            // start is recorded. Dispose removes them, or later instances would also receive these
            // events.
            AIController.AIMessage += message;
            AIController.AIControllerBecomeBusy += busy;
            AIController.AIControllerBecomeFree += becameFree;
            addIn = new ThisAddIn(Host.RealObject);
            addIn.Startup();
            // The ribbon tabs are bound in the background after the catalogue loads.
            var data = AIController.GetInstance().DataInstance;
            // Polls up to 200 times at 50 ms (about 10 s) until some RibbonCommand has an
            // available parent tab. On timeout the constructor returns anyway, and the later
            // assertions fail instead.
            for (int i = 0; i < 200 && (data.commandData == null || !data.commandData.OfType<RibbonCommand>().Any(c => c.IsParentTabAvailable())); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// May run on whatever thread the controller raises the event on, hence the lock that
        /// wait's read shares.
        /// </summary>
        private void message(object sender, AIMessageEventArgs e) { lock (Balloons) Balloons.Add(e.Tag); }
        private void busy(object sender, AIControllerBecomesBusyEventArgs e) { Events.Add("busy"); Interlocked.Increment(ref depth); }

        private void becameFree(object sender, AIControllerBecomesFreeEventArgs e)
        {
            Events.Add("free");
            // Only the free that brings depth to zero sets the event. For example, busy, busy,
            // free leaves depth at 1, and the wait continues until the second free.
            if (Interlocked.Decrement(ref depth) == 0)
                free.Set();
        }

        private List<BalloonTag> wait(Action action)
        {
            // Remembers how many balloons already exist, so the result holds only those added by
            // this action.
            int from = Balloons.Count;
            // The reset comes before the action, not after it, so a free that arrives before
            // action returns is still seen.
            free.Reset();
            action();
            // Fails the test if depth does not return to zero within 60 s.
            Assert.True(free.WaitOne(60000));
            lock (Balloons)
                return Balloons.Skip(from).ToList();
        }

        public List<BalloonTag> Ask(string text) { return wait(() => AIController.GetInstance().AskAsync(text)); }
        /// <summary>
        /// Answers a balloon link by its Id through AnswerAsync.
        /// </summary>
        public List<BalloonTag> Click(int id) { return wait(() => AIController.GetInstance().AnswerAsync(id)); }

        /// <summary>
        /// A snapshot of the command names the host recorded as run, copied under the lock on that
        /// list.
        /// </summary>
        public string[] Ran()
        {
            lock (Host.CommandBars.Ran)
                return Host.CommandBars.Ran.ToArray();
        }

        public void Dispose()
        {
            AIController.AIMessage -= message;
            AIController.AIControllerBecomeBusy -= busy;
            AIController.AIControllerBecomeFree -= becameFree;
            // Handlers are removed before Shutdown, so nothing raised during shutdown is recorded.
            addIn.Shutdown();
        }
    }

    public class AddInTests
    {
        /// <summary>
        /// The link captions of one balloon, in link order.
        /// </summary>
        private static string[] texts(BalloonTag balloon)
        {
            return balloon.Links.Select(link => link.Text).ToArray();
        }

        [Fact]
        public void ChatKnowsTheUsersNameAcrossARestart()
        {
            using (var addIn = new AddIn("Word"))
            {
                // The expected reply repeats the given name in lower case.
                Assert.Equal("Nice to meet you, ann!", addIn.Ask("My name is Ann").Single().Message);
                Assert.Equal("Hello, ann! Ask me how to do something in Word.", addIn.Ask("hello").Single().Message);
            }
            // Clearing Data.chatbot between the two instances makes the second start work without
            // the first chatbot object; the name is still expected to be known, in another
            // product.
            Data.chatbot = null;
            using (var addIn = new AddIn("PowerPoint"))
                Assert.Equal("Hello, ann! Ask me how to do something in PowerPoint.", addIn.Ask("hello").Single().Message);
        }

        [Fact]
        public void QuestionsListCommandsThatTheChatbotLaunches()
        {
            // As at the host's start: the synonyms load before any Data maps the language.
            Data.synonimizer = null;
            // LemmLanguage is static, so this setting carries over to any later code in the same
            // process.
            Data.LemmLanguage = "Russian";
            using (var addIn = new AddIn("Word"))
            {
                var balloon = addIn.Ask("text").Single();
                Assert.Equal("Choose a command:", balloon.Message);
                // A page holds three commands plus a trailing Other commands link. Answering no
                // then lists the remaining one, and a second no reports the end.
                Assert.Equal(new[] { "Make your text bold. (Home)", "Italicize your text. (Home)", "Underline your text. (Home)", "Other commands" }, texts(balloon));
                // The more link carries the fixed Id -999 rather than a command's Id.
                Assert.Equal(-999, balloon.Links[3].Id);
                // Consecutive command links are expected to have Ids two apart; for example, 10
                // and 12.
                Assert.Equal(balloon.Links[0].Id + 2, balloon.Links[1].Id);
                Assert.True(balloon.Links[0].DoButtonEnabled && balloon.Links[0].ShowButtonEnabled);
                Assert.Equal(new[] { "Change the size of your text. (Home)" }, texts(addIn.Ask("no").Single()));
                Assert.Equal("There are no more commands.", addIn.Ask("no").Single().Message);

                addIn.Ask("text");
                // yes runs the first listed command, and second and third pick by position. Bold
                // and Italic report Turned on, and Underline reports Done.
                Assert.Equal("Turned on.", addIn.Ask("yes").Single().Message);
                Assert.Equal("Turned on.", addIn.Ask("second").Single().Message);
                Assert.Equal("Done.", addIn.Ask("third").Single().Message);
                addIn.Ask("undo");
                Assert.Equal(new[] { "Mso Bold", "Mso Italic", "Mso Underline", "Control 128" }, addIn.Ran());
                // Every busy must have its free: with 2n events, exactly n of each are expected.
                int pairs = addIn.Events.Count / 2;
                Assert.Equal(Enumerable.Repeat("busy", pairs), addIn.Events.Where(e => e == "busy"));
                Assert.Equal(pairs, addIn.Events.Count(e => e == "free"));

                var found = addIn.Ask("how to insert a picture");
                // A how-to question first echoes the request, then lists results in a second
                // balloon.
                Assert.Equal("Let me look for how to insert a picture.", found[0].Message);
                Assert.Equal("Insert pictures from your computer. (Insert)", texts(found[1])[0]);
                // photographs reaches the same command, whose caption says pictures.
                Assert.Equal("Insert pictures from your computer. (Insert)", texts(addIn.Ask("photographs").Single())[0]);
                Assert.Equal("Sorry, I don't understand. Try other words.", addIn.Ask("quantum flux").Single().Message);
                // After an input that is not understood, yes yields no balloon and runs nothing,
                // so the run count stays at four.
                Assert.Empty(addIn.Ask("yes"));
                Assert.Equal(4, addIn.Ran().Length);
            }
        }

        [Fact]
        public void ShowPointsTheHandAtTheControlAndThenMovesTheCursor()
        {
            using (var addIn = new AddIn("Word"))
            {
                var bold = addIn.Ask("bold").Single().Links[0];
                var control = addIn.Host.CommandBars.Controls["Bold"];
                // The centre of the Bold control, using integer halves of its width and height.
                int x = control.Left + control.Width / 2, y = control.Top + control.Height / 2;

                bold.ClickShow();
                var pointer = (Form)HandPointerHolder.HandPointer;
                // The hand form is polled for up to 2 s until it becomes visible.
                for (int i = 0; i < 100 && !pointer.Visible; i++)
                    Thread.Sleep(20);
                // The hand sits 4 px right of and below the centre. For example, a control at
                // 100,50 sized 40x20 has its centre at 120,60 and the hand at 124,64.
                Assert.Equal(new System.Drawing.Point(x + 4, y + 4), pointer.Location);
                // Waits up to 5 s for the cursor to reach the centre. By then the hand is hidden
                // again, and nothing has been run.
                for (int i = 0; i < 100 && Cursor.Position != new System.Drawing.Point(x, y); i++)
                    Thread.Sleep(50);
                Assert.Equal(new System.Drawing.Point(x, y), Cursor.Position);
                Assert.False(pointer.Visible);
                Assert.Empty(addIn.Ran());
            }
        }

        [Fact]
        public void CommandsThatCannotRunCarryTheirReason()
        {
            using (var addIn = new AddIn("Word"))
            {
                // With Bold disabled, its link can be neither clicked nor run and carries a hint
                // with the reason. The next link has no hint.
                addIn.Host.CommandBars.Controls["Bold"].Enabled = false;
                var links = addIn.Ask("make text bold").Single().Links;
                Assert.False(links[0].IsEnabled || links[0].DoButtonEnabled);
                Assert.Equal("Select some text first.", links[0].Hint);
                Assert.Null(links[1].Hint);

                ((Microsoft.Office.Interop.Word.Application)addIn.Host.RealObject).EnterProtectedView();
                links = addIn.Ask("insert picture").Single().Links;
                Assert.Equal("The file is open in Protected View: enable editing first.", links[0].Hint);
            }
        }

        [Fact]
        public void ExcelFunctionIsFoundAndRun()
        {
            using (var addIn = new AddIn("Excel"))
            {
                // An Excel function is found by words from its description.
                var links = addIn.Ask("average of arguments").Single().Links;
                Assert.Equal("Returns the average of its arguments", links[0].Text);
                Assert.Equal("The dialog box is open.", addIn.Ask("yes").Single().Message);
                // The dialog click happens off the calling thread, so the test sleeps before
                // reading what ran.
                Thread.Sleep(500);
                Assert.Equal(new[] { "Mso FunctionWizard" }, addIn.Ran());
            }
        }

        [Fact]
        public void SearcherLeavesOutInvisibleAndIncompatibleCommandsAndPages()
        {
            using (var addIn = new AddIn("Word"))
            {
                var data = AIController.GetInstance().DataInstance;
                // A Searcher built directly on the add-in's data, without the chat.
                var searcher = new Searcher(data);
                searcher.Search("text");
                // Pages hold three commands: text yields three, then one more, with nothing
                // filtered.
                Assert.Equal(3, searcher.GetCommands().Count());
                Assert.True(searcher.AreThereMoreCommands);
                searcher.GetMore();
                Assert.Single(searcher.GetCommands());
                Assert.False(searcher.AreThereMoreCommands);
                Assert.False(searcher.WereAnyCommandsFiltered);

                // Hiding Italic and setting Underline's SupportedMode to Compatibility removes
                // both from the results. FontSize moves onto the first page, and the searcher
                // reports that filtering happened.
                addIn.Host.CommandBars.Controls["Italic"].Visible = false;
                data.commandData.OfType<RibbonCommand>().Single(c => c.ControlName == "Underline").SupportedMode = CompatibilityMode.Compatibility;
                searcher.Search("text");
                Assert.Equal(new[] { "Bold", "FontSize" }, searcher.GetCommands().Select(c => c.ControlName).OrderBy(n => n));
                Assert.True(searcher.WereAnyCommandsFiltered);

                addIn.Host.CommandBars.Controls["Bold"].Visible = false;
                // When every match is hidden, the chat says so instead of listing nothing.
                Assert.Equal("The commands I found are not available here right now.", addIn.Ask("bold").Single().Message);
            }
        }

        [Fact]
        public void ChatbotMatchesPatternsCapturesAndCommands()
        {
            // A chatbot loaded from an inline knowledge base, with no add-in running.
            var chatbot = new Chatbot();
            chatbot.LoadKnowledgeBase(new StringReader(
                "<KnowledgeBase><Rule><Input>hi *</Input><Output>Hi, [name].</Output></Rule>" +
                "<Rule><Input>find [what] in [where]</Input><Output cmd=\"search\">[what] / [where]</Output></Rule></KnowledgeBase>"));
            chatbot.SetVariable("name", "Ann");

            // Matching ignores case, * takes the remaining words, and [name] in the output reads
            // the variable.
            Assert.Equal("Hi, Ann.", chatbot.GetReply("HI there!"));
            // [what] and [where] in an input capture text of several words and store it as
            // variables. The cmd attribute becomes Command.
            var reply = chatbot.GetReplyWithCommand("find bold text in the ribbon");
            Assert.Equal("bold text / the ribbon", reply.Reply);
            Assert.Equal("search", reply.Command);
            Assert.Equal("the ribbon", chatbot.GetVariable("where"));
            // No rule matches hello, and a bare hi does not match hi *. A variable that was never
            // set reads as null.
            Assert.Null(chatbot.GetReplyWithCommand("hello"));
            Assert.Null(chatbot.GetReply("hi"));
            Assert.Null(chatbot.GetVariable("never"));
        }
    }
}
