/*
 * Cleans and measures a CommandData set by comparing every pair of commands with a single
 * duplicate rule. ProcessDuplicates drops the marked duplicates, gives the remaining items new
 * negative keys and replaces Commands with a new instance built from them. ProcessStaticstics only
 * counts commands and records duplicate pairs in the two statistics objects, which SaveStatistic
 * writes out. SaveStatistic depends on ProcessStaticstics having run, since both statistics start
 * as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zallenia.Lucene.Processor
{
    public class CommandProcessor
    {
        private CommandStatistic _commandStatistic;
        private DuplicatesStatistic _duplicatesStatistic;

        /// <summary>
        /// Working dictionary that ProcessDuplicates fills between prepareNewIndex and
        /// refreshCommandData.
        /// </summary>
        private IDictionary<int, CommandBase> newIndex;

        public CommandStatistic CommandStatistic
        {
            get { return _commandStatistic; }
        }

        public DuplicatesStatistic DuplicatesStatistic
        {
            get { return _duplicatesStatistic; }
        }

        public CommandData Commands { get; private set; }
        
        /// <summary>
        /// Next key for a kept item. Keys count down -10, -11, -12 and are never reset, so a second
        /// ProcessDuplicates run continues from where the first stopped.
        /// </summary>
        private int nextId = -10;

        public CommandProcessor(CommandData commandData)
        {
            Commands = commandData;
        }

        /// <summary>
        /// Compares each command not yet marked (id1) with every other command (id2) and marks one
        /// side of a duplicate pair. ApplicationApplication and RibbonRibbonRemove mark id2.
        /// RibbonApplication marks whichever side is the ApplicationCommand, so the ribbon command
        /// stays. RibbonRibbonNoRemove marks nothing. Items that are not Command, such as groups,
        /// are never compared but are carried into the new index.
        /// </summary>
        public void ProcessDuplicates()
        {
            var markedIds = new List<int>();

            foreach (var id1 in Commands.IDs)
            {
                if (markedIds.Contains(id1) || (!(Commands[id1] is Command)))
                    continue;

                foreach (var id2 in Commands.IDs)
                {
                    if (!(Commands[id2] is Command) || id1 == id2) continue;

                    var result = checkIsDuplicate(Commands[id1] as Command, Commands[id2] as Command);
                    
                    switch (result)
                    {
                            
                        case DuplicateType.ApplicationApplication:
                            markedIds.Add(id2);
                            break;
                        case DuplicateType.RibbonApplication:
                            if (Commands[id1] is ApplicationCommand)
                                markedIds.Add(id1);
                            else
                                markedIds.Add(id2);
                            break;
                        case DuplicateType.RibbonRibbonRemove:
                            markedIds.Add(id2);
                            break;
                    }
                }
            }

            // Kept items get new keys in the order of Commands.IDs, but each item's Id field stays
            // unchanged. CommandData.FromIndex builds its command index from that Id field.
            prepareNewIndex();
            foreach (var id in Commands.IDs)
            {
                if (!markedIds.Contains(id))
                    pushToIndex(Commands[id]);
            }

            refreshCommandData();
        }


        /// <summary>
        /// Totals cover only indexable commands, since enumerating Commands walks the command
        /// index, and a FunctionCommand counts as an ApplicationCommand. In the pair scan, every
        /// non-None result marks id2, so each pair is recorded once from the first side reached.
        /// RibbonRibbonRemove pairs are marked but not recorded.
        /// </summary>
        public void ProcessStaticstics()
        {
            _commandStatistic = new CommandStatistic();
            _duplicatesStatistic = new DuplicatesStatistic();

            foreach (var command in Commands)
            {
                _commandStatistic.TotalCommandsCount += 1;
                if (command is ApplicationCommand)
                    _commandStatistic.ApplicationCommandsCount += 1;
                if (command is RibbonCommand)
                    _commandStatistic.RibbonCommandsCount += 1;
            }

            var markedIds = new List<int>();

            foreach (var id1 in Commands.IDs)
            {
                if (markedIds.Contains(id1) || (!(Commands[id1] is Command)))
                    continue;
                foreach (var id2 in Commands.IDs)
                {
                    if (!(Commands[id2] is Command) || id1 == id2) continue;
                    
                    
                    var result = checkIsDuplicate(Commands[id1] as Command, Commands[id2] as Command);
                    

                    if (result == DuplicateType.None)
                        continue;

                    // Marked before the switch, so id2 is later skipped when it comes up as an
                    // outer command.
                    markedIds.Add(id2);

                    switch (result)
                    {
                        case DuplicateType.ApplicationApplication:
                             _duplicatesStatistic.ApplicationApplicationDuplicatesCount += 1;
                            _duplicatesStatistic.ApplicationApplicationDuplicates.Add(Commands[id2]);
                            _duplicatesStatistic.ApplicationApplicationDuplicates.Add(Commands[id1]);
                            break;
                        case DuplicateType.RibbonApplication:
                            _duplicatesStatistic.RibbonApplicationDuplicatesCount += 1;
                            _duplicatesStatistic.RibbonApplicationDuplicates.Add(Commands[id2]);
                            _duplicatesStatistic.RibbonApplicationDuplicates.Add(Commands[id1]);
                            break;
                        case DuplicateType.RibbonRibbonNoRemove:
                            _duplicatesStatistic.RibbonRibbonDuplicatesCount += 1;
                            _duplicatesStatistic.RibbonRibbonDuplicates.Add(Commands[id2]);
                            _duplicatesStatistic.RibbonRibbonDuplicates.Add(Commands[id1]);
                            break;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Overwrites the file with UTF-8 text: the command statistic XML, a blank line, then the
        /// duplicates XML.
        /// </summary>
        public void SaveStatistic(string fileName)
        {
            using (var streamWriter = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                CommandStatistic.Save(streamWriter);
                streamWriter.WriteLine();
                DuplicatesStatistic.Save(streamWriter);
            }
        }


        private void prepareNewIndex()
        {
            newIndex = new Dictionary<int, CommandBase>();
        }

        private void pushToIndex(CommandBase command)
        {
            newIndex[nextId--] = command;
        }

        /// <summary>
        /// Walks each group's Items from the end, so a removal does not shift the indices still to
        /// be visited. Then it rebuilds Commands from newIndex with the same language. The new
        /// CommandData has no searcher and no bound application until ProcessSearchIndexation and
        /// BindApp are called on it.
        /// </summary>
        private void refreshCommandData()
        {
            foreach (var id in newIndex)
            {
                // Group items are kept only when they are still in the new, renumbered index.
                var group = id.Value as CommandGroup;
                if (group != null)
                {
                    for (int i = group.Items.Count - 1; i >= 0; i--)
                        if (!newIndex.Values.Contains(group.Items[i]))
                            group.Items.Remove(group.Items[i]);
                }
            }

            Commands = CommandData.FromIndex(newIndex, Commands.Language);
        }

        /// <summary>
        /// Ribbon pairs on the same tab with an equal, non-null Shortcut are removable when the
        /// first is a splitButton and the second a gallery, or when their ControlIds match.
        /// Otherwise the descriptions must be equal, and the caption text before the first '...'
        /// must match; an empty leading part matches anything. For example, "Save As..." and "Save
        /// As" both give "Save As".
        /// </summary>
        private DuplicateType checkIsDuplicate(Command command, Command potentialDuplicate)
        {
            var captionWords = command.Caption.Split(new[] { "..." }, StringSplitOptions.None);
            var duplicateWords = potentialDuplicate.Caption.Split(new[] { "..." }, StringSplitOptions.None);

            if (command is NonIndexableCommand || potentialDuplicate is NonIndexableCommand)
                return DuplicateType.None;

            if (command is RibbonCommand &&
                    potentialDuplicate is RibbonCommand &&
                    (command as RibbonCommand).ParentTabName == (potentialDuplicate as RibbonCommand).ParentTabName &&
                    (command as RibbonCommand).Shortcut == (potentialDuplicate as RibbonCommand).Shortcut &&
                    (command as RibbonCommand).Shortcut != null)
            {
                if (command.ControlType == "splitButton" && potentialDuplicate.ControlType == "gallery")
                    return DuplicateType.RibbonRibbonRemove;
                if (command.ControlId == potentialDuplicate.ControlId)
                    return DuplicateType.RibbonRibbonRemove;
            }
            
            if (command.Description != potentialDuplicate.Description)
                return DuplicateType.None;

            // From here the pair of classes decides the result, and a FunctionCommand counts as an
            // ApplicationCommand. Two ribbon commands are removable only when their tab and
            // ContextObject match and the first is a splitButton, so the result can differ with
            // the argument order.
            if (captionWords[0] == duplicateWords[0] || captionWords[0] == "" || duplicateWords[0] == "")
            {
                if (command is ApplicationCommand)
                {
                    if (!(potentialDuplicate is ApplicationCommand))
                        return DuplicateType.RibbonApplication;
                    return DuplicateType.ApplicationApplication;
                }

                if (command is RibbonCommand)
                {
                    if (potentialDuplicate is ApplicationCommand)
                        return DuplicateType.RibbonApplication;
                    if (potentialDuplicate is RibbonCommand)
                    {
                        if ((command as RibbonCommand).ParentTabName == ((potentialDuplicate as RibbonCommand).ParentTabName) &&
                            (command as RibbonCommand).ContextObject == ((potentialDuplicate as RibbonCommand).ContextObject) 
                            && command.ControlType == "splitButton")
                            return DuplicateType.RibbonRibbonRemove;
                        else
                            return DuplicateType.RibbonRibbonNoRemove;
                    }
                }
            }
            return DuplicateType.None;
        }
    }
}
