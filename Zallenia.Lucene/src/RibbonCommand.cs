/*
 * Wraps one ribbon control as a searchable command and runs it through a RibbonExecutor. Each
 * operation first copies the command's fields into that one executor with initExecutor and then
 * delegates to it, so field changes made between calls are picked up. FromRibbon builds a command
 * from a tab, a group and a control, parsing extra context packed into the tab name. The
 * presentation methods build display text from the description and tab names.
 */
namespace Zallenia.Lucene
{
    using System;
    using System.Linq;
    using Zallenia.OfficeRibbon;
    using System.Xml.Serialization;

    public enum CompatibilityMode { All, Normal, Compatibility}

    public sealed class RibbonCommand : Command
    {
     
        public string FullDescription;
        public string ParentTabName;
        public string ParentTabSetName;
        public string ParentGroupName;
        /// <summary>
        /// When this is null or equal to ParentTabName, the presentation methods show only the tab
        /// name; otherwise they also show ParentTabSetName.
        /// </summary>
        public string ContextObject;
        public CompatibilityMode SupportedMode = CompatibilityMode.All;

        /// <summary>
        /// Commands built by FromRibbon override this default of 1 with 0.
        /// </summary>
        public int Level = 1;

        /// <summary>
        /// One executor lives as long as the command, so a ParentTab set on it persists across
        /// calls; initExecutor never overwrites it.
        /// </summary>
        private RibbonExecutor executor = new RibbonExecutor();

        private void initExecutor()
        {
            executor.Application = this.Application;
            executor.ControlName = this.ControlName;
            executor.ControlType = this.ControlType;
            executor.ParentCommand = this.ParentCommand;
            executor.ParentTabName = this.ParentTabName;
            executor.ParentTabSetName = this.ParentTabSetName;
            executor.ParentGroupName = this.ParentGroupName;
            executor.ContextObject = this.ContextObject;
            executor.Label = this.Caption;
            executor.FullDescription = this.FullDescription;
        }

        /// <summary>
        /// Reads and writes the executor directly without initExecutor, and is left out of XML
        /// serialization.
        /// </summary>
        [XmlIgnore]
        public RibbonTab ParentTab { get { return executor.ParentTab; } set { executor.ParentTab = value; } }

        /// <summary>
        /// Reads the toggle state before and after executing: on then on gives StayTurnedOn, off
        /// then on gives TurnedOn, and on then off gives TurnedOff. Only off then off falls through
        /// to the dialog check.
        /// </summary>
        public override ExecutionActionResult Execute()
        {
            initExecutor();

            bool turnedOn = executor.IsTurnedOn();
            executor.Execute();
            if (executor.IsTurnedOn())
                if (turnedOn) return ExecutionActionResult.StayTurnedOn;

            if (executor.IsTurnedOn() && !turnedOn) return ExecutionActionResult.TurnedOn;
            if (!executor.IsTurnedOn() && turnedOn) return ExecutionActionResult.TurnedOff;

            // For example, a control whose name contains "Dialog" that stayed off reports
            // DialogBoxOpen; any other control that stayed off reports Nothing.
            if (ControlName != null && ControlName.Contains("Dialog")) return ExecutionActionResult.DialogBoxOpen;

            return ExecutionActionResult.Nothing;
         }

        public void Highlight(bool asChild = false)
        {
            initExecutor();

            executor.Highlight();
        }

        public bool IsParentTabAvailable()
        {
            initExecutor();

            return executor.IsParentTabAvailable();
        }

        public override bool IsEnabled()
        {
            initExecutor();

            return executor.IsEnabled();
        }

        public bool IsVisible()
        {
            initExecutor();

            return executor.IsVisible();
        }

        /// <summary>
        /// For example, Description "Insert table" with ParentTabName "Insert" and no ContextObject
        /// gives "Insert table (Insert)"; with ContextObject "Table" and ParentTabSetName "Table
        /// Tools" and tab "Layout" it gives "Insert table (Table Tools - Layout)".
        /// </summary>
        public override string GetPresentation()
        {
            string result = Description;

            if (ContextObject == null || ContextObject == ParentTabName)
                result += String.Format(" ({0})", ParentTabName);
            else
                result += String.Format(" ({0} - {1})", ParentTabSetName, ParentTabName);

            return result;
        }

        public override string GetShortPresentation()
        {
            // Differs from GetPresentation only in passing Description through SliceWords with a
            // count of 3 before the tab suffix is appended.
            string result = Zallenia.Morphology.SimpleTokenizer.SliceWords(Description, 3);

            if (ContextObject == null || ContextObject == ParentTabName)
                result += String.Format(" ({0})", ParentTabName);
            else
                result += String.Format(" ({0} - {1})", ParentTabSetName, ParentTabName);

            return result;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null control.
        /// </summary>
        internal static RibbonCommand FromRibbon(RibbonTab parentTab, RibbonGroup parentGroup, RibbonControl control)
        {
            if (control == null) throw new ArgumentNullException();

            // Caption
            string caption = control.Name.Replace("&", ""); 
            // For example, a control named "&Save As..." gets the caption "Save As", while Name
            // keeps the raw text.
            if (caption.EndsWith("..."))
                caption = caption.Substring(0, caption.Length - 3);

            // Parent Tab Name and Context

            string parentTabName = parentTab.Name;
            string parentGroupName = parentGroup.Name;
            string parentTabSetName = null;
            string contextObject = null;
            CompatibilityMode compatibility = CompatibilityMode.All;

            // A tab name such as "Layout:Table:Table Tools:Normal" splits into tab "Layout",
            // context "Table", tab set "Table Tools" and mode Normal; a name without a colon keeps
            // everything null and the mode All.
            if (parentTabName.Contains(":"))
            {
                var splited = parentTabName.Split(':');
                parentTabName = splited[0];
                contextObject = splited[1];
                if (splited.Length > 2) parentTabSetName = splited[2];
                // A fourth part that matches none of the three mode names leaves the mode at All.
                if (splited.Length > 3)
                    switch (splited[3])
                    {
                        case "All": compatibility = CompatibilityMode.All; break;
                        case "Normal": compatibility = CompatibilityMode.Normal; break;
                        case "Compatibility": compatibility = CompatibilityMode.Compatibility; break;
                    }
            }

            // Description
            string description = null;

            string fullDescription = control.Description;

            // Only the first non-empty line of a multi-line description becomes Description;
            // FullDescription keeps the whole text.
            if (!String.IsNullOrEmpty(control.Description))
            {
                var descriptionArray = control.Description.Split(new char[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);

                if (descriptionArray.Length > 0)
                    description = descriptionArray[0];
            }

            // Shortcut

            string shortcut = control.KeyboardShortcut;

            // From a shortcut such as "Ctrl+S;Shift+F12" only "Ctrl+S" is kept; a null or empty
            // shortcut is kept unchanged.
            if (!String.IsNullOrEmpty(shortcut))
            {
                var keyboardShortcutParts = shortcut.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

                if (keyboardShortcutParts.Length > 0)
                    shortcut = keyboardShortcutParts[0];
            }

            // A control with no description falls back to its caption, so search always has text
            // to index, and is looked up on the ribbon by its name as the ribbon gives it.
            if (String.IsNullOrEmpty(description))
            {
                description = caption;
                fullDescription = control.Name;
            }

            // ControlId and Level are both set to 0 here, unlike the field default of 1 for Level.
            return new RibbonCommand
                              {
                                  ControlId = 0,
                                  Name = control.Name,
                                  Caption = caption,
                                  Description = description,
                                  FullDescription = fullDescription,
                                  Shortcut = shortcut,
                                  ParentTabName = parentTabName,
                                  ParentTabSetName = parentTabSetName,
                                  ParentGroupName = parentGroupName,
                                  Level = 0,
                                  ContextObject = contextObject,
                                  SupportedMode = compatibility
                              };
        }
    }
}
