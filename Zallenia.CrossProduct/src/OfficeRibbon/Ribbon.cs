using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Accessibility;
using Microsoft.Office.Core;
using Zallenia.CrossProduct;

namespace Zallenia.OfficeRibbon
{
    /// <summary>
    /// Reads the host's ribbon through accessibility, from the command bar named "Ribbon": its
    /// page-tab children are the tabs (a tab set's page-tab children are its sub-tabs), a tab's
    /// grouping children are its groups, a group's children its controls, a control's children its
    /// sub-controls.
    /// </summary>
    public class Ribbon
    {
        private const int RolePageTab = 0x25;
        private const int RoleGrouping = 0x14;

        /// <summary>
        /// The host whose ribbon is read; the add-in's start hands it in once.
        /// </summary>
        public static OfficeApplication Application { get; set; }

        private readonly IAccessible root;

        public Ribbon()
        {
            if (Application != null && Application.CommandBars != null)
                root = Application.CommandBars.Cast<CommandBar>().FirstOrDefault(bar => bar.Name == "Ribbon");
        }

        public IEnumerable<RibbonTab> GetTabs()
        {
            return children(root, RolePageTab).Select(item => new RibbonTab(item)).ToList();
        }

        public IEnumerable<RibbonTab> GetSubTabsForTab(RibbonTab tab)
        {
            return children(tab.Component, RolePageTab).Select(item => new RibbonTab(item)).ToList();
        }

        public IEnumerable<RibbonGroup> GetGroupsForTab(RibbonTab tab)
        {
            return children(tab.Component, RoleGrouping).Select(item => new RibbonGroup(item)).ToList();
        }

        public IEnumerable<RibbonControl> GetControlsForGroup(RibbonGroup group)
        {
            return children(group.Component, null).Select(item => new RibbonControl(item)).ToList();
        }

        public IEnumerable<RibbonControl> GetSubControlsForControl(RibbonControl control)
        {
            return children(control.Component, null).Select(item => new RibbonControl(item)).ToList();
        }

        private static IEnumerable<IAccessible> children(IAccessible parent, int? role)
        {
            if (parent == null)
                yield break;
            for (int i = 1; i <= parent.accChildCount; i++)
            {
                var child = parent.get_accChild(i) as IAccessible;
                if (child != null && (role == null || (int)child.get_accRole(0) == role))
                    yield return child;
            }
        }
    }

    /// <summary>
    /// A ribbon element: its accessible object and what it says of itself.
    /// </summary>
    public class RibbonElement
    {
        public IAccessible Component { get; private set; }

        public RibbonElement(object component)
        {
            Component = (IAccessible)component;
        }

        public string Name
        {
            get { return Component.get_accName(0); }
        }

        /// <summary>
        /// The element's default action: a tab or group is selected, a control is run.
        /// </summary>
        public void Activate()
        {
            Component.accDoDefaultAction(0);
        }
    }

    public class RibbonTab : RibbonElement
    {
        public RibbonTab(object component) : base(component) { }
    }

    public class RibbonGroup : RibbonElement
    {
        public RibbonGroup(object component) : base(component) { }
    }

    public class RibbonControl : RibbonElement
    {
        private const int StateInvisible = 0x8000;

        public RibbonControl(object component) : base(component) { }

        public string Description
        {
            get { return Component.get_accDescription(0); }
        }

        public string KeyboardShortcut
        {
            get { return Component.get_accKeyboardShortcut(0); }
        }

        public bool IsVisible
        {
            get { return ((int)Component.get_accState(0) & StateInvisible) == 0; }
        }

        public Location GetScreenLocation()
        {
            var location = new Location();
            int x, y, width, height;
            Component.accLocation(out x, out y, out width, out height, 0);
            location.X = x;
            location.Y = y;
            location.Width = width;
            location.Height = height;
            return location;
        }
    }

    /// <summary>
    /// A screen rectangle.
    /// </summary>
    public class Location
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Point Center
        {
            get { return new Point(X + Width / 2, Y + Height / 2); }
        }
    }
}
