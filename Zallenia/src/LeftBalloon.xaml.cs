/*
 * Displays a message balloon followed by a list of link rows, each with a bullet dot, wrapped text
 * and optional do and show buttons. A disabled link is drawn faded and shows its hint as a
 * tooltip. Clicking the text or the do button calls link.Click, and the show button calls
 * link.ClickShow. Button appearance comes from the control's ButtonTemplate, ButtonStyle and
 * EmptyGridStyle resources.
 */
using Zallenia.Balloons;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zallenia
{
    /// <summary>
    /// Interaction logic for LeftBalloon.xaml
    /// </summary>
    public partial class LeftBalloon : UserControl
    {
        public LeftBalloon()
        {
            InitializeComponent();
        }

        public void SetMessage(string message)
        {
            MessageTextBox.Text = message;
        }

        /// <summary>
        /// Appends one row to LinksStack, so rows appear in the order of the calls.
        /// </summary>
        public void PushLink(Link link, int id)
        {
            Grid linkGrid = new Grid();
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition());
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition());
            // The first column is a fixed 5-pixel gutter for the dot. The second column, with its
            // default star width, takes the rest.
            linkGrid.ColumnDefinitions[0].Width = new GridLength(5);

            Ellipse dot = new Ellipse();
            dot.Fill = new SolidColorBrush(Colors.White);
            dot.Width = 3;
            dot.Height = 3;
            // The top margin lowers the 3-pixel dot toward the first line of text.
            dot.Margin = new Thickness(0, 12, 0, 0);
            dot.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(dot, 0);
            linkGrid.Children.Add(dot);


            // A new Style on each call, so setters added for one link do not leak into other rows.
            var linkStyle = getTextBlockStyle();
            if (!link.IsEnabled)
            {
                // A link that cannot run is faded to 65% opacity but stays clickable.
                linkStyle.Setters.Add(new Setter(Grid.OpacityProperty, 0.65));
            }
            if (!String.IsNullOrEmpty(link.Hint))
            {
                linkStyle.Setters.Add(new Setter(ToolTipProperty, link.Hint));
            }

            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Vertical;

            WrappedText wrappedText = new WrappedText();
            wrappedText.Margin = new Thickness(5, 5, 0, 0);
            // Clicking the text itself does the same as the do button.
            wrappedText.SetText(link.Text, linkStyle, () => { link.Click(); });
            // The hint tooltip opens after 100 ms.
            ToolTipService.SetInitialShowDelay(wrappedText, 100);
            stackPanel.Children.Add(wrappedText);

            StackPanel sublinks_stack = new StackPanel();
            sublinks_stack.Orientation = Orientation.Horizontal;
            // Buttons sit in a right-aligned horizontal row below the text.
            sublinks_stack.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

            // The do button appears only when the link may run. With neither button, the row under
            // the text stays empty.
            if (link.DoButtonEnabled)
            {
                var text = Localization.GetInstance().GetString("do");
                var doButton = generateSublink(text, () => { link.Click(); });
                sublinks_stack.Children.Add(doButton);
            }
            if (link.ShowButtonEnabled)
            {
                var text = Localization.GetInstance().GetString("show");
                var showButton = generateSublink(text, () => { link.ClickShow(); });
                sublinks_stack.Children.Add(showButton);
            }
            else if (sublinks_stack.Children.Count > 0) // there are others visible? then push empty button for others such alignment
            {
                Grid emptyButton = new Grid();
                emptyButton.Style = Resources["EmptyGridStyle"] as Style;
                sublinks_stack.Children.Add(emptyButton);
            }
            stackPanel.Children.Add(sublinks_stack);

            Grid.SetColumn(stackPanel, 1);
            linkGrid.Children.Add(stackPanel);

            LinksStack.Children.Add(linkGrid);
        }

        /// <summary>
        /// Creates a hand-cursor button from the control's resources that invokes onClick when
        /// clicked.
        /// </summary>
        private FrameworkElement generateSublink(string text, Action onClick)
        {
            Button newButton = new Button();
            newButton.Cursor = Cursors.Hand;
            newButton.Template = Resources["ButtonTemplate"] as ControlTemplate;
            newButton.Style = Resources["ButtonStyle"] as Style;
            newButton.Content = text;
            newButton.Click += (_, _1) => { onClick(); };
            return newButton;
        }

        /// <summary>
        /// Font size 14 with AliceBlue text, built fresh on each call so callers can add setters.
        /// </summary>
        private Style getTextBlockStyle()
        {
            return new Style()
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 14.0),
                    new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.AliceBlue))
                }
            };
        }
    }
}
