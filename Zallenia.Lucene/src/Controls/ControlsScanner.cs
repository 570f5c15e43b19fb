/*
 * Builds the command table for one host application. It reads an embedded tab-separated controls
 * table through ControlsDB and matches each labelled row against RibbonsList, which the caller
 * must set before Scan. A row whose ParentControl names the most recently bound ribbon command
 * becomes a child that copies that command's tab, group and context. Otherwise tryBindRibbon looks
 * for an unused ribbon entry on the same tab with matching text. Failing that, the row becomes a
 * copy of an already used matching entry, and failing that, an ApplicationCommand. Ids run from 0
 * in scan order, and isCommandIgnored wraps tabs, groups, labels and non-Backstage application
 * commands in NonIndexableCommand.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace Zallenia.Lucene.Controls
{
	public class ControlsScanner
	{
		public List<RibbonCommand> RibbonsList { get; set; }

		/// <summary>
		/// Maps a control name to a replacement description, loaded once from an embedded file;
		/// only child commands read it.
		/// </summary>
		private Dictionary<string, string> externalDescriptions = new Dictionary<string, string>();
		/// <summary>
		/// Ribbon entries that matched the current control but were already taken; tryBindRibbon
		/// fills it and it is cleared after each produced command.
		/// </summary>
		private List<RibbonCommand> duplicates = new List<RibbonCommand>();
		/// <summary>
		/// Indices into RibbonsList already bound, so each entry binds at most one control; the
		/// list is not reset between Scan calls.
		/// </summary>
		private List<int> usedRibbonControlIndexList = new List<int>();
		/// <summary>
		/// Only its last element is read: it is the command whose location later child rows
		/// inherit.
		/// </summary>
		private List<RibbonCommand> listRibbonForChild = new List<RibbonCommand>();

		public event EventHandler<ScannerProgressEventArgs> ProgressReport;

		private CrossProduct.OfficeApplication application;

		private ControlsDB controlsDB;

		public ControlsScanner(CrossProduct.OfficeApplication app)
		{
			application = app;

			controlsDB = new ControlsDB();
			controlsDB.LoadDB(app);

			loadExternalDescriptions();
		}

		/// <summary>
		/// Returns commands keyed by Id, which counts 0, 1, 2... over produced commands in table
		/// order; rows with a null Label are skipped and take no id.
		/// </summary>
		public Dictionary<int, CommandBase> Scan()
		{
			if (RibbonsList == null)
				throw new Exception("RibbonsList null value");

			Dictionary<int, CommandBase> commands = new Dictionary<int, CommandBase>();

			int counter = 0;
			int progress = 0;

			// A blank entry, so Last() never runs on an empty list.
			listRibbonForChild.Add(new RibbonCommand());

			foreach (Control control in controlsDB)
			{

				Command comm = null;
				// Inside the branch below Label is non-null, so this is never null there; "Paste
				// text\nMore" is cut to "Paste text".
				string controlDescription = control.Supertip ?? control.Screentip ?? control.Label;

				if (control.Label != null)
				{
					if (controlDescription.Contains('\n'))
					{
						controlDescription = controlDescription.Substring(0, controlDescription.IndexOf('\n'));
					}

					// Children are not pushed onto listRibbonForChild, so consecutive children all
					// attach to the same bound command.
					if ((control.ParentControl == listRibbonForChild.Last().ControlName))
					{
						RibbonCommand ribCom = new RibbonCommand();
						ribCom.ParentTabName = listRibbonForChild.Last().ParentTabName;
						ribCom.ParentGroupName = listRibbonForChild.Last().ParentGroupName;
						ribCom.ContextObject = listRibbonForChild.Last().ContextObject;
						ribCom.ParentTabSetName = listRibbonForChild.Last().ParentTabSetName;
						ribCom.SupportedMode = listRibbonForChild.Last().SupportedMode;

						ribCom.ControlName = control.ControlName;
						ribCom.ControlType = control.ControlType;
						ribCom.ControlId = control.ID;
						ribCom.Caption = control.Screentip;
						ribCom.Description = controlDescription;

						//generate hierarchy parameters

						if (control.SecondaryParentControl != "None")
						{
							// Level is 2 with only ParentControl, 3 with a secondary parent, 4
							// with a tertiary one; ParentControlName is the deepest named parent.
							if (control.TertiaryParentControl != "None")
							{
								ribCom.ParentControlName = control.TertiaryParentControl;
								ribCom.Level = 4;
							}
							else
							{
								ribCom.ParentControlName = control.SecondaryParentControl;
								ribCom.Level = 3;
							}
						}
						else
						{
							ribCom.ParentControlName = control.ParentControl;
							ribCom.Level = 2;
						}

						if (externalDescriptions.ContainsKey(ribCom.ControlName))
							ribCom.Description = externalDescriptions[ribCom.ControlName];

						comm = ribCom;
						comm.Id = counter++;
						commands[comm.Id] = comm;

						duplicates.Clear();

						progress++;
						// Reports every tenth command against controlsDB.Count, which includes
						// rows skipped for a null Label, so reports may never reach 100.
						if (progress % 10 == 0)
						{
							fireProgressReport(progress, controlsDB.Count);
						}
					}
					else
					{
						comm = tryBindRibbon(control, controlDescription);
						if (comm == null)
						{
							// A match exists but is taken: copy the first duplicate's location and
							// shortcut, and push it so its children can attach.
							if (duplicates.Count != 0)
							{
								RibbonCommand ribCom = new RibbonCommand();

								ribCom.Shortcut = duplicates[0].Shortcut;
								ribCom.FullDescription = duplicates[0].FullDescription;
								ribCom.ParentTabName = duplicates[0].ParentTabName;
								ribCom.ParentGroupName = duplicates[0].ParentGroupName;
								ribCom.ContextObject = duplicates[0].ContextObject;
								ribCom.ParentTabSetName = duplicates[0].ParentTabSetName;
								ribCom.SupportedMode = duplicates[0].SupportedMode;

								ribCom.ControlName = control.ControlName;
								ribCom.ControlType = control.ControlType;
								ribCom.ControlId = control.ID;
								ribCom.Description = controlDescription;
								ribCom.Caption = control.Screentip;

								comm = ribCom;
								listRibbonForChild.Add(ribCom);
							}
							else
							{
								// No ribbon match at all; isCommandIgnored keeps this indexable
								// only on the Backstage tab set.
								comm = new ApplicationCommand()
								{
									Name = null,
									ControlId = control.ID,
									ControlName = control.ControlName,
									ControlType = control.ControlType,
									Caption = control.Label,
									Description = controlDescription,
									IsBackstage = control.TabSetName == "Backstage"
								};
							}
						}

						if (isCommandIgnored(comm, control))
						{
							comm = new NonIndexableCommand(comm);
						}
						comm.Id = counter++;
						commands[comm.Id] = comm;

						duplicates.Clear();

						progress++;
						if (progress % 10 == 0)
						{
							fireProgressReport(progress, controlsDB.Count);
						}
					}
				}
			}
			return commands;
		}


		/// <summary>
		/// Scans RibbonsList in order and returns the first unused entry on the control's localized
		/// tab and tab set whose text matches. Matching but used entries go to duplicates. Returns
		/// null if nothing unused matches.
		/// </summary>
		private RibbonCommand tryBindRibbon(Control control, string controlDescription)
		{
			int i;
			for (i = 0; i < RibbonsList.Count; i++)
			{
				string[] descriptionLines = RibbonsList[i].FullDescription.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

				string longRibDescription = RibbonsList[i].FullDescription;
				// RemoveEmptyEntries counts only non-blank lines; for three lines the last is
				// dropped, so "A\nB\n\nC" gives "A\nB" after Substring and TrimEnd.
				if (descriptionLines.Length == 3)
				{
					int lastEndl = longRibDescription.LastIndexOf('\n');
					longRibDescription = longRibDescription.Substring(0, lastEndl).TrimEnd(new char[] { '\n' });
				}

				if (control.LocalizedTabName == RibbonsList[i].ParentTabName)
				{
					// && binds tighter than ||: the tab sets match, or the control is on a core
					// tab and the entry has no tab set.
					if (control.LocalizedTabSetName == RibbonsList[i].ParentTabSetName || control.TabSetName.Contains("Core Tab") && RibbonsList[i].ParentTabSetName == null)
					{
						// The text must equal the short description, the shortened full
						// description, any single line, or the whole full description.
						if (controlDescription != RibbonsList[i].Description && controlDescription != longRibDescription)
						{
							if (!(descriptionLines.Any(token => token == controlDescription))
								&& controlDescription != RibbonsList[i].FullDescription)//fullDescription comparison needed in some cases (Mac)
							{
								continue;
							}
						}

						// Marking the index used keeps later controls with the same text from
						// claiming this entry.
						if (!usedRibbonControlIndexList.Contains(i))
						{
							RibbonCommand ribCom = new RibbonCommand();

							ribCom.Caption = control.Screentip;

							ribCom.Shortcut = RibbonsList[i].Shortcut;
							ribCom.FullDescription = RibbonsList[i].FullDescription;

							ribCom.ParentTabName = RibbonsList[i].ParentTabName;
							ribCom.ParentGroupName = RibbonsList[i].ParentGroupName;
							ribCom.ContextObject = RibbonsList[i].ContextObject;
							ribCom.ParentTabSetName = RibbonsList[i].ParentTabSetName;
							ribCom.SupportedMode = RibbonsList[i].SupportedMode;

							ribCom.ControlName = control.ControlName;
							ribCom.ControlType = control.ControlType;
							ribCom.ControlId = control.ID;

							ribCom.Description = controlDescription;

							usedRibbonControlIndexList.Add(i);
							listRibbonForChild.Add(ribCom);
							return ribCom;
						}
						else
						{
							duplicates.Add(RibbonsList[i]);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Ignored are tab, tabSet, labelControl and group types, and ApplicationCommands outside
		/// Backstage.
		/// </summary>
		private bool isCommandIgnored(Command command, Control controlDB)
		{
			if (command.ControlType == "tab" || command.ControlType == "tabSet" || command.ControlType == "labelControl" || command.ControlType == "group")
				return true;

			if (command is ApplicationCommand)
				if (controlDB.TabSetName != "Backstage")
					return true;

			return false;
		}

		/// <summary>
		/// Keeps lines with exactly two non-empty fields; a repeated control name makes
		/// Dictionary.Add throw.
		/// </summary>
		private void loadExternalDescriptions()
		{
			Stream stream = getExternalDescriptionsStream();
			using (StreamReader reader = new StreamReader(stream))
			{
				while (!reader.EndOfStream)
				{
					string[] tokens = reader.ReadLine().Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (tokens.Length == 2)
					{
						externalDescriptions.Add(tokens[0], tokens[1]);
					}
				}
			}
		}
		private Stream getExternalDescriptionsStream()
		{
			Assembly assembly = Assembly.GetAssembly(typeof(ControlsDB));

			string locale = "ru_RU";

			// The locale is fixed; if no resource has this name GetManifestResourceStream returns
			// null and the StreamReader constructor throws.
			return assembly.GetManifestResourceStream(string.Format("Zallenia.Lucene.Controls.DBs.ExternalDescriptions.{0}.{1}.txt",
				locale,
				application.ProductName));
		}


		/// <summary>
		/// Copying the handler first stops an unsubscribe between check and call from invoking
		/// null. The result is floored: 30 of 120 gives 25.
		/// </summary>
		protected void fireProgressReport(int current, int total)
		{
			var handle = ProgressReport;
			if (handle != null)
			{
				handle(this, new ScannerProgressEventArgs((int)Math.Floor((float)current / total * 100)));
			}
		}
	}

	//==== helper classes ====//

	public class ScannerProgressEventArgs : EventArgs
	{
		public int Progress { get; private set; }

		public ScannerProgressEventArgs(int progress)
		{
			Progress = progress;
		}
	}

	//==== parsing tabular controls DB == Excel, Word, PowerPoint ====//
	class ControlsDB : IEnumerable<Control>
	{

		private List<Control> controls = new List<Control>();
		/// <summary>
		/// These map a tab or tab-set control name to its label, giving rows the localized names
		/// that RibbonsList entries carry.
		/// </summary>
		private IDictionary<string, string> tabNames = new Dictionary<string, string>();
		private IDictionary<string, string> tabSetNames = new Dictionary<string, string>();

		/// <summary>
		/// getControlDBStream sets this; the tip and label getters read it, so the stream must be
		/// opened before rows are parsed.
		/// </summary>
		private CrossProduct.OfficeApplication officeApp;

		/// <summary>
		/// Needs exactly nine non-empty fields: 0–3 name, type, tab set, tab; 5–7 parents; 8
		/// numeric id. A blank column drops the row, and a non-numeric id makes Int32.Parse throw.
		/// </summary>
		public void LoadDB(CrossProduct.OfficeApplication app)
		{
			Stream stream = getControlDBStream(app);
			using (StreamReader reader = new StreamReader(stream))
			{
				while (!reader.EndOfStream)
				{
					string[] tokens = reader.ReadLine().Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (tokens.Length == 9)
					{
						Control control = new Control()
						{
							ControlName = tokens[0],
							ControlType = tokens[1],
							ID = Int32.Parse(tokens[8]),
							TabSetName = tokens[2],
							TabName = tokens[3],
							Supertip = getSupertip(tokens[0]),
							Screentip = getScreentip(tokens[0]),
							Label = getLabel(tokens[0]),
							Visible = isVisible(tokens[0]),

							ParentControl = tokens[5],
							SecondaryParentControl = tokens[6],
							TertiaryParentControl = tokens[7]
						};
						controls.Add(control);
						if (control.ControlType == "tab")
						{
							tabNames.Add(control.ControlName, control.Label);
						}
						if (control.ControlType == "tabSet")
						{
							tabSetNames.Add(control.ControlName, control.Label);
						}
					}
				}
			}
			// A second pass, so a tab row may come after the rows that use it; unknown names leave
			// the localized name null.
			foreach (Control control in controls)
			{
				if (control.TabName != null)
				{
					if (tabNames.ContainsKey(control.TabName))
						control.LocalizedTabName = tabNames[control.TabName];
				}
				if (control.TabSetName != null)
				{
					if (tabSetNames.ContainsKey(control.TabSetName))
						control.LocalizedTabSetName = tabSetNames[control.TabSetName];
				}
			}
		}

		public string GetTabName(string tabControlName)
		{
			try
			{
				return tabNames[tabControlName];
			}
			catch
			{
				return null;
			}
		}

		public string GetTabSetName(string tabSetControlName)
		{
			try
			{
				return tabSetNames[tabSetControlName];
			}
			catch
			{
				return null;
			}
		}


		private Stream getControlDBStream(CrossProduct.OfficeApplication app)
		{
			Assembly assembly = Assembly.GetAssembly(typeof(ControlsDB));
			officeApp = app;

			var dbFileName = string.Format("Zallenia.Lucene.Controls.DBs._{0}.{1}Controls.txt",
				app.ProductVersionByYear,
				app.ProductName);
			return assembly.GetManifestResourceStream(dbFileName);
		}

		/// <summary>
		/// A failing CommandBars call, or a null tip reaching cutEndingDots, yields null.
		/// </summary>
		private string getScreentip(string controlName)
		{
			try
			{
				string msg = officeApp.CommandBars.GetScreentipMso(controlName);
				return cutEndingDots(msg);
			}
			catch
			{
				return null;
			}
		}
		private string getSupertip(string controlName)
		{
			try
			{
				string msg = officeApp.CommandBars.GetSupertipMso(controlName);
				return cutEndingDots(msg);
			}
			catch
			{
				return null;
			}
		}
		private string getLabel(string controlName)
		{
			try
			{
				return officeApp.CommandBars.GetLabelMso(controlName);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Removes one trailing ellipsis: "Save As..." becomes "Save As".
		/// </summary>
		private string cutEndingDots(string str)
		{
			if (str.EndsWith("..."))
			{
				str = str.Substring(0, str.Length - 3);
			}
			return str;
		}
		private bool isVisible(string controlName)
		{
			try
			{
				return officeApp.CommandBars.GetVisibleMso(controlName);
			}
			catch
			{
				return false;
			}
		}

		public int Count
		{
			get { return controls.Count; }
		}
		public IEnumerator<Control> GetEnumerator()
		{
			return controls.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
