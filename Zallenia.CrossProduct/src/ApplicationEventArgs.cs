/*
 * Event data holding the OfficeFile an OfficeApplication event concerns, which may be null.
 */
using System;

namespace Zallenia.CrossProduct
{
    public class ApplicationEventArgs : EventArgs
    {
        public OfficeFile File { get; private set; }

        public ApplicationEventArgs(OfficeFile _file)
        {
            File = _file;
        }
    }
}
