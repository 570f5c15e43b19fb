/*
 * Event argument types for the controller's static events. There is a shared abstract base, a
 * message variant that carries the balloon to display, and two empty variants that only signal
 * busy and free.
 */
using Zallenia.Balloons;
using System;

namespace Zallenia.Brains
{
    public abstract class AIControllersEventArgs : EventArgs
    {
        protected AIControllersEventArgs() { }
    }

    public class AIMessageEventArgs : AIControllersEventArgs
    {
        public BalloonTag Tag { get; private set; }
        public AIMessageEventArgs(BalloonTag tag)
        {
            this.Tag = tag;
        }
    }

    public class AIControllerBecomesBusyEventArgs : AIControllersEventArgs
    {
        public AIControllerBecomesBusyEventArgs() { }
    }
    public class AIControllerBecomesFreeEventArgs : AIControllersEventArgs
    {
        public AIControllerBecomesFreeEventArgs() { }
    }
}
