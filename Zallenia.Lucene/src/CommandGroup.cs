/*
 * Represents a named group of commands that can contain further groups, serialized as a list of
 * mixed Command and CommandGroup elements. CommandData.Save builds one as the XML root, and
 * FromCommandBar builds one from an Office command bar.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Office.Core;

namespace Zallenia.Lucene
{
    [XmlInclude(typeof(Command))]
    public sealed class CommandGroup : CommandBase
    {
        [XmlArrayItem(Type = typeof(Command))]
        [XmlArrayItem(Type = typeof(CommandGroup))]
        public readonly List<CommandBase> Items;

        internal CommandGroup()
        {
            Items = new List<CommandBase>();
        }

        /// <summary>
        /// The caption is the bar's local name with every '&amp;' removed, and the description
        /// falls back to that caption when the ContextualTooltip entry is null or empty.
        /// ParentControlId is set only when the bar's parent is itself a CommandBar; any exception
        /// leaves it at InvalidId.
        /// </summary>
        internal static CommandGroup FromCommandBar(CommandBar bar)
        {
            var caption = bar.NameLocal.Replace("&", "");
            var description = bar["ContextualTooltip"];
            if (string.IsNullOrEmpty(description))
                description = caption;
            var commandGroup = new CommandGroup
                {
                    ControlId = bar.Id,
                    Caption = caption,
                    Name = bar.Name,
                    Description = description,
                };
            try
            {
                if (bar.Parent is CommandBar)
                    commandGroup.ParentControlId = bar.Parent.Id;
            }
            catch
            {
            }
            return commandGroup;
        }

        /// <summary>
        /// Links the item to this group and overwrites its ParentControlId with this group's
        /// ControlId.
        /// </summary>
        public void AddItem(CommandBase item)
        {
            item.Parent = this;
            item.ParentControlId = ControlId;
            Items.Add(item);
        }
    }
}
