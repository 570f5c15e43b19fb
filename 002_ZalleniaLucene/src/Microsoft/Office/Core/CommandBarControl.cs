using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, TypeIdentifier, Guid("000C0308-0000-0000-C000-000000000046")]
    public interface CommandBarControl : _IMsoOleAccDispObj, IAccessible
    {
        /// <summary>
        /// Runs the control, the same as clicking it in Office.
        /// </summary>
        [DispId(1610874892)]
        void Execute();
    }
}
