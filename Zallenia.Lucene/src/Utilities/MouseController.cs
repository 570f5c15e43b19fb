/*
 * Points at a screen position by moving a hand pointer there and blinking it on a 200 ms timer,
 * then moves the real cursor there. It can also click at a position, putting the cursor back
 * afterwards. Timer state is held in static fields, so a new highlight replaces the running one.
 */
namespace Zallenia.Lucene.Utilities
{
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Drawing;

    internal static class MouseController
    {
        [DllImport("user32.dll")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        private const int MOUSEEVENTF_LEFTDOWN = 0x02;
        private const int MOUSEEVENTF_LEFTUP = 0x04;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x08;
        private const int MOUSEEVENTF_RIGHTUP = 0x10;

        static System.Drawing.Point target;
        static int counter;

        public static void HightlightAtPosition(int x, int y)
        {
            // Stops any previous blink before a new one starts.
            if (movingTimer != null) stopTimer();
            
            movingTimer = new Timer(movingTimer_Tick, null, 200, 200);
            target = new System.Drawing.Point(x, y);

            HandPointerHolder.HandPointer.PointToScreenCoordinates(x, y);
            counter = 0;
        }

        static void stopTimer()
        {
             movingTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on timer threads. With counter 0, 1 and 2 the pointer is shown and with 3 it is
        /// hidden, repeating every four ticks. On tick 10 the timer stops, the pointer is hidden
        /// and the cursor jumps to the target.
        /// </summary>
        static void movingTimer_Tick(object dumb)
        {
           
            if ((counter % 4) < 3)
                HandPointerHolder.HandPointer.ShowNormal();
            else
                HandPointerHolder.HandPointer.HideNormal();

            if (counter >= 10)
            {
                stopTimer();
                HandPointerHolder.HandPointer.HideNormal();
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point(target.X, target.Y);
            }

            counter++;
        }

        /// <summary>
        /// Sends a left button down and up at the point, then returns the cursor to where it was.
        /// </summary>
        public static void MouseClick(int x, int y)
        {
            System.Drawing.Point previous = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(x, y);
            mouse_event(MOUSEEVENTF_LEFTDOWN, x, y, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, x, y, 0, 0);
            System.Windows.Forms.Cursor.Position = previous;
        }

        private static Timer movingTimer = null;
    }
}
