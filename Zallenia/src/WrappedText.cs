using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zallenia
{
    /// <summary>
    /// A link's text in the balloon: wrapped, styled and clickable.
    /// </summary>
    public class WrappedText : TextBlock
    {
        public void SetText(string text, Style style, Action onClick)
        {
            Text = text;
            TextWrapping = TextWrapping.Wrap;
            Style = style;
            Cursor = Cursors.Hand;
            MouseLeftButtonUp += (sender, e) => onClick();
        }
    }
}
