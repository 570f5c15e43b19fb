/*
 * Loads spreadsheet function commands from tab-separated text, numbering them from 100000 upward,
 * and flags each as SingleChoice when its Function text occurs in no other command.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace Zallenia.Lucene
{
	public class ExcelFunctions
	{
		public IEnumerable<Command> Commands
		{
			get { return commands.Cast<Command>(); }
		}
		private readonly int ID_START = 100000;
		private List<FunctionCommand> commands = new List<FunctionCommand>();

		public void Load(TextReader reader)
		{
			string line = null;
			int commandIdSeed = ID_START;
			while ((line = reader.ReadLine()) != null)
			{
				var tokens = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
				// Only lines with exactly two non-empty fields count; ids advance just for those.
				if (tokens.Length == 2)
				{
					FunctionCommand command = new FunctionCommand(tokens[0], tokens[1]);
					command.Id = commandIdSeed++;
					commands.Add(command);
				}
			}
			foreach (FunctionCommand command in commands)
			{
				// With SUM and SUMIF, SUM is contained in SUMIF, so SUM gets false and SUMIF true.
				command.SingleChoice = !commands.Any(anyCommand => anyCommand != command && anyCommand.Function.Contains(command.Function));
			}
		}
	}
}
