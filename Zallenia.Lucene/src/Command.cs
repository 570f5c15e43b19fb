/*
 * Defines the shared data of indexed Office items. CommandBase holds the ids, names and texts
 * common to groups and commands. Command adds the shortcut, the control identity and the bound
 * Office application, which each subclass uses in its Execute and presentation members. The
 * XmlInclude attributes let XmlSerializer read and write the listed subclasses where a Command is
 * expected.
 */
using System.Xml.Serialization;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Zallenia.CrossProduct;

namespace Zallenia.Lucene
{
    public abstract class CommandBase
    {
        /// <summary>
        /// Marks an id that was never set; ControlId and ParentControlId start with this value.
        /// </summary>
        public const int InvalidId = -1;

        public int Id;
        public int ControlId;
        public int ParentControlId;
        public string Name;

        public string Caption;
        public string Description;

        /// <summary>
        /// Points back to the owning group and is left out of XML, so after deserialization it
        /// stays null unless CommandGroup.AddItem sets it.
        /// </summary>
        [XmlIgnore]
        public CommandBase Parent;

        protected CommandBase()
        {
            ControlId = InvalidId;
            ParentControlId = InvalidId;
            Name = string.Empty;
            Caption = string.Empty;
            Description = string.Empty;
        }
    }

    [XmlInclude(typeof(NonIndexableCommand))]
    [XmlInclude(typeof(ApplicationCommand))]
    [XmlInclude(typeof(RibbonCommand))]
    public abstract class Command : CommandBase
    {
        public string Shortcut;

        /// <summary>
        /// Not written to XML because it is internal; CommandData.BindApp fills it for indexable
        /// commands.
        /// </summary>
        internal OfficeApplication Application;

        public string ControlName;
        public string ControlType;
        public string ParentControlName;
        
        [XmlIgnore]
        public Command ParentCommand;

        public abstract ExecutionActionResult Execute();
        public abstract string GetPresentation();
        public abstract string GetShortPresentation();

        public Command()
        {
            Shortcut = string.Empty;
            ControlName = string.Empty;
            ControlType = string.Empty;
            ParentControlName = null;
        }

        /// <summary>
        /// Asks Office whether the control named ControlName is enabled; any exception, including
        /// one caused by an unbound Application, reports false.
        /// </summary>
        public virtual bool IsEnabled()
        {
            try
            {
                return Application.CommandBars.GetEnabledMso(ControlName);
            }
            catch
            {
                return false;
            }
        }

        public override string ToString()
        {
            return base.ToString() +
                "\nShortcut: " + Shortcut;
        }
    }
}
