using System;
using System.Runtime.InteropServices;
using Accessibility;

namespace Microsoft.Office.Core
{
    [Guid("000C0308-0000-0000-C000-000000000046")]
    public interface CommandBarControl : _IMsoOleAccDispObj, IAccessible
    {
        /// <summary>
        /// Only Execute is declared here; Office's CommandBarControl has many more members.
        /// </summary>
        [DispId(1610874892)]
        void Execute();
    }
}
