// Stand-in for Microsoft Office (the host program): not Office and not its interop assemblies.
// Plain classes with plain state and only the members this project calls, plus the host's part:
// methods through which a test or the example host opens, activates, selects in and closes files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Accessibility;

namespace Microsoft.Office.Core
{
    public interface _IMsoOleAccDispObj : IAccessible
    {
    }

    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public class LanguageSettings
    {
        public int UILanguage { get; set; }

        /// <summary>
        /// The LCID of the given language setting; the stand-in knows only the UI language.
        /// </summary>
        public int this[MsoAppLanguageID id]
        {
            get { return UILanguage; }
        }
    }

    /// <summary>
    /// One node of the host's accessibility tree (the ribbon, a tab, a group, a control); childID 0
    /// is the node itself, 1..accChildCount its children.
    /// </summary>
    public class Accessible : IAccessible
    {
        public const int RolePageTab = 0x25;
        public const int RoleGrouping = 0x14;
        public const int RolePushButton = 0x2B;
        public const int StateSelected = 0x2;
        public const int StateInvisible = 0x8000;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Shortcut { get; set; }
        public int Role { get; set; }
        public bool Visible { get; set; }
        public bool Selected { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public virtual int Height { get; set; }
        public Accessible ParentNode { get; private set; }
        public readonly List<Accessible> Children = new List<Accessible>();

        public Accessible()
        {
            Role = RolePushButton;
            Visible = true;
        }

        public void Add(Accessible child)
        {
            child.ParentNode = this;
            Children.Add(child);
        }

        /// <summary>
        /// A tab is selected (and its siblings deselected); other nodes do nothing by default.
        /// </summary>
        public virtual void DoDefaultAction()
        {
            if (Role == RolePageTab)
            {
                foreach (var tab in ParentNode.Children)
                    tab.Selected = false;
                Selected = true;
            }
        }

        private Accessible node(object childID)
        {
            int index = childID == null ? 0 : Convert.ToInt32(childID);
            if (index < 0 || index > Children.Count)
                throw new ArgumentException("childID");
            return index == 0 ? this : Children[index - 1];
        }

        object IAccessible.accParent { get { return ParentNode; } }
        int IAccessible.accChildCount { get { return Children.Count; } }
        object IAccessible.get_accChild(object childID) { return node(childID); }
        string IAccessible.get_accName(object childID) { return node(childID).Name; }
        void IAccessible.set_accName(object childID, string name) { node(childID).Name = name; }
        string IAccessible.get_accValue(object childID) { return null; }
        void IAccessible.set_accValue(object childID, string value) { }
        string IAccessible.get_accDescription(object childID) { return node(childID).Description; }
        object IAccessible.get_accRole(object childID) { return node(childID).Role; }
        string IAccessible.get_accHelp(object childID) { return null; }
        string IAccessible.get_accKeyboardShortcut(object childID) { return node(childID).Shortcut; }
        object IAccessible.accFocus { get { return null; } }
        object IAccessible.accSelection { get { return null; } }
        string IAccessible.get_accDefaultAction(object childID) { return null; }
        void IAccessible.accSelect(int flagsSelect, object childID) { }
        object IAccessible.accNavigate(int navDir, object childStart) { return null; }
        object IAccessible.accHitTest(int xLeft, int yTop) { return null; }
        void IAccessible.accDoDefaultAction(object childID) { node(childID).DoDefaultAction(); }

        int IAccessible.get_accHelpTopic(out string helpFile, object childID)
        {
            helpFile = null;
            return 0;
        }

        object IAccessible.get_accState(object childID)
        {
            var item = node(childID);
            return (item.Visible ? 0 : StateInvisible) | (item.Selected ? StateSelected : 0);
        }

        void IAccessible.accLocation(out int left, out int top, out int width, out int height, object childID)
        {
            var item = node(childID);
            left = item.Left;
            top = item.Top;
            width = item.Width;
            height = item.Height;
        }
    }

    /// <summary>
    /// A host control: in the Mso table by its idMso, in the ribbon tree when it is on the ribbon,
    /// and found by FindControl when it has an id.
    /// </summary>
    public class MsoControl : Accessible, CommandBarControl
    {
        public string IdMso;
        public string Type;
        public int Id;
        public string Label;
        public string Screentip;
        public string Supertip;
        public bool Enabled = true;
        public bool Pressed;
        internal CommandBars Owner;

        public void Execute()
        {
            Owner.Record("Control " + Id);
        }
    }

    /// <summary>
    /// The command bar named "Ribbon"; its height tells the ribbon's state (over 90 visible, 40 to
    /// 90 collapsed, under 40 hidden), and its children are the ribbon's tabs and tab sets.
    /// </summary>
    public class RibbonBar : Accessible, CommandBar
    {
        public const int VisibleHeight = 147, CollapsedHeight = 52, HiddenHeight = 22;

        public RibbonBar()
        {
            Name = "Ribbon";
            Height = VisibleHeight;
        }

        public string NameLocal { get { return Name; } set { Name = value; } }
        public dynamic Parent { get { return null; } }
        public int Id { get { return 0; } }
        string CommandBar.this[object varChild] { get { return Description; } }
    }

    /// <summary>
    /// The host's controls by idMso, read from the embedded Ribbon.{Product}.txt in the UI language
    /// (1049 Russian, anything else English), and the ribbon built from the same rows.
    /// </summary>
    public class CommandBars : IEnumerable
    {
        public readonly RibbonBar Ribbon = new RibbonBar();
        public readonly Dictionary<string, MsoControl> Controls = new Dictionary<string, MsoControl>();
        /// <summary>What ran, in order: "Mso {idMso}" for ExecuteMso, "Control {id}" for Execute.</summary>
        public readonly List<string> Ran = new List<string>();

        public CommandBars(string product, int uiLanguage)
        {
            var stream = typeof(CommandBars).Assembly.GetManifestResourceStream("Ribbon." + product + ".txt");
            int offset = uiLanguage == 1049 ? 8 : 5;
            Accessible tabSet = null, tab = null, group = null, control = null;
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // kind, idMso, type, id, shortcut, then label, screentip, supertip in English and in Russian
                    var f = line.Split('\t').Select(s => s == "-" ? null : s).ToArray();
                    if (f.Length < 11 || line.StartsWith("#"))
                        continue;
                    var item = new MsoControl
                    {
                        IdMso = f[1], Type = f[2], Id = int.Parse(f[3]), Shortcut = f[4],
                        Label = f[offset], Screentip = f[offset + 1], Supertip = f[offset + 2], Owner = this
                    };
                    item.Name = item.Label;
                    item.Description = item.Supertip ?? item.Screentip;
                    Controls[item.IdMso] = item;
                    int n = Controls.Count;
                    item.Left = 10 + 50 * n;
                    item.Top = f[0] == "group" ? 130 : 60;
                    item.Width = 45;
                    item.Height = f[0].Contains("tab") ? 20 : 40;
                    switch (f[0])
                    {
                        case "tab": item.Role = Accessible.RolePageTab; Ribbon.Add(tab = item); item.Selected = Ribbon.Children.Count == 1; break;
                        case "tabset": item.Role = Accessible.RolePageTab; Ribbon.Add(tabSet = item); break;
                        case "subtab": item.Role = Accessible.RolePageTab; tabSet.Add(tab = item); break;
                        case "group": item.Role = Accessible.RoleGrouping; tab.Add(group = item); break;
                        case "control": group.Add(control = item); break;
                        case "sub": control.Add(item); break;
                    }
                }
            }
        }

        internal void Record(string what)
        {
            lock (Ran)
                Ran.Add(what);
        }

        private MsoControl get(string idMso)
        {
            MsoControl control;
            if (idMso == null || !Controls.TryGetValue(idMso, out control))
                throw new ArgumentException("Value does not fall within the expected range.", "idMso");
            return control;
        }

        /// <summary>
        /// Runs a control by idMso: a toggle button flips its pressed state; MinimizeRibbon and
        /// HideRibbon toggle the ribbon between visible and collapsed or hidden.
        /// </summary>
        public void ExecuteMso(string idMso)
        {
            if (idMso == "MinimizeRibbon" || idMso == "HideRibbon")
            {
                int other = idMso == "MinimizeRibbon" ? RibbonBar.CollapsedHeight : RibbonBar.HiddenHeight;
                Ribbon.Height = Ribbon.Height == RibbonBar.VisibleHeight ? other : RibbonBar.VisibleHeight;
            }
            else
            {
                var control = get(idMso);
                if (control.Type == "toggleButton")
                    control.Pressed = !control.Pressed;
            }
            Record("Mso " + idMso);
        }

        public bool GetEnabledMso(string idMso) { return get(idMso).Enabled; }
        public bool GetPressedMso(string idMso) { return get(idMso).Pressed; }
        public bool GetVisibleMso(string idMso) { return get(idMso).Visible; }
        public string GetLabelMso(string idMso) { return get(idMso).Label; }
        public string GetScreentipMso(string idMso) { return get(idMso).Screentip; }
        public string GetSupertipMso(string idMso) { return get(idMso).Supertip; }

        /// <summary>
        /// The control with that id, or null; Type and the other criteria are not looked at.
        /// </summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null)
        {
            int id = Convert.ToInt32(Id);
            return Controls.Values.FirstOrDefault(c => c.Id != 0 && c.Id == id);
        }

        public IEnumerator GetEnumerator()
        {
            return new CommandBar[] { Ribbon }.GetEnumerator();
        }
    }

    /// <summary>
    /// An open document, workbook or presentation; once closed it fails to answer, as Office's do.
    /// </summary>
    public abstract class OfficeDocument
    {
        private readonly string fullName;
        public bool Closed { get; internal set; }

        protected OfficeDocument(string fullName)
        {
            this.fullName = fullName;
        }

        public string FullName
        {
            get
            {
                if (Closed)
                    throw new COMException("The object invoked has disconnected from its clients.");
                return fullName;
            }
        }
    }

    /// <summary>
    /// What the three host applications share: version, UI language, command bars, open files and
    /// the host's part (Open, Activate, Select, Close, EnterProtectedView) that raises their events.
    /// </summary>
    public abstract class OfficeHost<TDocument> where TDocument : OfficeDocument
    {
        protected TDocument active;

        public string Version { get; set; }
        public LanguageSettings LanguageSettings { get; private set; }
        public CommandBars CommandBars { get; private set; }
        public readonly List<TDocument> Documents = new List<TDocument>();
        public object ActiveProtectedViewWindow { get; protected set; }

        protected OfficeHost(string product, int uiLanguage)
        {
            Version = "15.0";
            LanguageSettings = new LanguageSettings { UILanguage = uiLanguage };
            CommandBars = new CommandBars(product, uiLanguage);
        }

        /// <summary>
        /// The active file's window; with no file open the host refuses, as Office does.
        /// </summary>
        public object ActiveWindow
        {
            get { return Active; }
        }

        protected TDocument Active
        {
            get
            {
                if (active == null)
                    throw new COMException("This command is not available because no document is open.");
                return active;
            }
        }

        protected abstract TDocument Create(string fullName);
        protected abstract void RaiseActivate(TDocument document);
        protected abstract void RaiseSelect(TDocument document);
        protected abstract bool RaiseBeforeClose(TDocument document);
        protected abstract void RaiseProtectedView();

        protected virtual void RaiseOpen(TDocument document)
        {
            RaiseActivate(document);
        }

        public TDocument Open(string fullName)
        {
            var document = Create(fullName);
            Documents.Add(document);
            active = document;
            ActiveProtectedViewWindow = null;
            RaiseOpen(document);
            return document;
        }

        public void Activate(TDocument document)
        {
            active = document;
            RaiseActivate(document);
        }

        public void Select()
        {
            RaiseSelect(Active);
        }

        /// <summary>
        /// Closes the file unless a handler cancels; the last file still open becomes active.
        /// </summary>
        public bool Close(TDocument document)
        {
            if (RaiseBeforeClose(document))
                return false;
            document.Closed = true;
            Documents.Remove(document);
            active = Documents.LastOrDefault();
            return true;
        }

        public void EnterProtectedView()
        {
            RaiseProtectedView();
        }
    }
}
