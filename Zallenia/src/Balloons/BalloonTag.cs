using System;
using System.Collections.Generic;
using Zallenia.Lucene;

namespace Zallenia.Balloons
{
    /// <summary>
    /// What one balloon shows: a message and its links.
    /// </summary>
    public class BalloonTag
    {
        public string Message { get; private set; }
        public List<Link> Links { get; private set; }

        public BalloonTag(string message)
        {
            Message = message;
            Links = new List<Link>();
        }

        public void AddLink(Link link)
        {
            Links.Add(link);
        }
    }

    /// <summary>
    /// A link in a balloon: clicking it (or its "do" button) runs its command, its "show" button
    /// shows where the command is.
    /// </summary>
    public class Link
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public Command Command { get; set; }
        public bool IsEnabled { get; set; }
        public bool DoButtonEnabled { get; set; }
        public bool ShowButtonEnabled { get; set; }
        public string Hint { get; set; }

        public event Action OnClick;
        public event Action OnClickShow;

        public Link(int id, string text)
        {
            Id = id;
            Text = text;
            IsEnabled = true;
        }

        public void Click()
        {
            if (OnClick != null)
                OnClick();
        }

        public void ClickShow()
        {
            if (OnClickShow != null)
                OnClickShow();
        }
    }
}
