using System;
using System.Windows;
using System.Windows.Input;
using Zallenia.Balloons;
using Zallenia.Brains;

namespace Zallenia
{
    /// <summary>
    /// The add-in's window: the controller's balloons in a scrolling stack, and a text box below
    /// them whose Enter asks the typed question.
    /// </summary>
    public partial class BalloonWindow : Window
    {
        public BalloonWindow()
        {
            InitializeComponent();
            // The controller raises its events on worker threads: the window's Dispatcher takes them.
            AIController.AIMessage += (_, e) => { Dispatcher.BeginInvoke(new Action(() => { showBalloon(e.Tag); })); };
            AIController.AIControllerBecomeBusy += (_, _1) => { Dispatcher.BeginInvoke(new Action(() => { QuestionTextBox.IsEnabled = false; })); };
            AIController.AIControllerBecomeFree += (_, _1) => { Dispatcher.BeginInvoke(new Action(() => { QuestionTextBox.IsEnabled = true; })); };
        }

        private void showBalloon(BalloonTag tag)
        {
            LeftBalloon balloon = new LeftBalloon();
            balloon.Margin = new Thickness(0, 0, 0, 8);
            balloon.SetMessage(tag.Message);
            foreach (Link link in tag.Links)
            {
                balloon.PushLink(link, link.Id);
            }
            BalloonsStack.Children.Add(balloon);
            BalloonsScroll.ScrollToBottom();
        }

        private void QuestionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            AIController.GetInstance().AskAsync(QuestionTextBox.Text);
            QuestionTextBox.Clear();
        }
    }
}
