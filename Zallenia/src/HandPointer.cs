using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Zallenia.Lucene.Utilities;

namespace Zallenia
{
    /// <summary>
    /// A small top-most borderless window with a hand, on a thread of its own, so that
    /// MouseController's timer thread can move, show and hide it.
    /// </summary>
    public class HandPointer : Form, IHandPointer
    {
        private HandPointer()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(32, 32);
            BackColor = Color.White;
        }

        public static HandPointer Create()
        {
            HandPointer pointer = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                pointer = new HandPointer();
                pointer.CreateHandle();
                ready.Set();
                System.Windows.Forms.Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return pointer;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Cursors.Hand.Draw(e.Graphics, ClientRectangle);
        }

        /// <summary>
        /// Puts the hand's finger just below and right of the point.
        /// </summary>
        public void PointToScreenCoordinates(int x, int y)
        {
            Invoke((MethodInvoker)(() => Location = new Point(x + 4, y + 4)));
        }

        public void ShowNormal()
        {
            Invoke((MethodInvoker)(() => Show()));
        }

        public void HideNormal()
        {
            Invoke((MethodInvoker)(() => Hide()));
        }
    }
}
