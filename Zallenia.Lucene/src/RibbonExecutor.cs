/*
 * Runs or highlights one Office ribbon control described by tab, group, name, type and full
 * description. Button-like controls go through CommandBars.ExecuteMso. Others are found on screen:
 * doAfterRefresh activates ParentTab, finds the group by name and the control by description,
 * caches both, and retries the lookup once if the action fails. With a ParentCommand, container
 * controls delegate to it. ParentTab must be set before any screen lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;

using Zallenia.CrossProduct;
using Zallenia.OfficeRibbon;
using Zallenia.Lucene.Properties;
using Zallenia.Lucene.Utilities;

namespace Zallenia.Lucene
{
	class RibbonExecutor
	{
		public OfficeApplication Application { get; set; }

		public string ParentTabName { get; set; }
		public string ParentTabSetName { get; set; }
		public string ParentGroupName { get; set; }
		public string ContextObject { get; set; }

		public string ControlName { get; set; }
		public string ControlType { get; set; }

		public Command ParentCommand { get; set; }

		public string Label { get; set; }
		public string FullDescription { get; set; }

		public RibbonTab ParentTab
		{
			get { return _parentTab; }
			set { _parentTab = value; }
		}

		/// <summary>
		/// Cached matches that later calls reuse; controlLocation is rebuilt on each
		/// doAfterRefresh.
		/// </summary>
		public RibbonControl _control;
		Location controlLocation;
		RibbonTab _parentTab;
		RibbonGroup _parentGroup;

		#region refresh?
		/// <summary>
		/// Case-insensitive name match; unnamed groups are skipped, and with no match the previous
		/// _parentGroup stays.
		/// </summary>
		private void refreshGroupLink(Ribbon ribbonController)
		{
			IEnumerable<RibbonGroup> groups = ribbonController.GetGroupsForTab(_parentTab);

			foreach (RibbonGroup group in groups)
			{
				if (group.Name != null)
				{
					if (group.Name.ToLower() == ParentGroupName.ToLower())
					{
						_parentGroup = group;
						break;
					}
				}
			}
		}

		private void refreshControlLink(Ribbon ribbonController)
		{
			refreshGroupLink(ribbonController);
			if (_parentGroup == null)
				return;

			_parentGroup.Activate();

			IEnumerable<RibbonControl> controls = ribbonController.GetControlsForGroup(_parentGroup);

			// Each control is checked with its sub-controls; only visible ones match, and an empty
			// description falls back to Name.
			foreach (RibbonControl control in controls)
			{
				List<RibbonControl> possibleControls = new List<RibbonControl>();
				possibleControls.Add(control);
				possibleControls.AddRange(ribbonController.GetSubControlsForControl(control));

				foreach (RibbonControl possibleControl in possibleControls)
				{
					if (possibleControl.IsVisible)
					{
						string currentDescription = possibleControl.Description;

						if (string.IsNullOrEmpty(currentDescription))
							currentDescription = possibleControl.Name;

						if (currentDescription.ToLower() == FullDescription.ToLower())
						{
							_control = possibleControl;

							// A colon-ending label keeps searching, so the last match wins;
							// otherwise the first match ends the search.
							if (Label.EndsWith(":"))
								continue;

							return;
						}
					}
				}
			}
		}

		private void doAfterRefresh(Action action)
		{
			if (_parentTab == null)
				throw new Exception("Parent tab unavailable");

			_parentTab.Activate();
			Ribbon ribbonController = new Ribbon();
			controlLocation = new Location();

			if (_parentGroup == null || _control == null)
			{
				refreshControlLink(ribbonController);

				// The group was found but no control matched, so the group itself becomes the
				// target.
				if (_parentGroup != null && _control == null)
					_control = new RibbonControl(_parentGroup.Component);
			}

			try
			{
				if (action != null)
					action();
			}
			catch
			{

				// One retry after a fresh lookup; if it fails too, the message names the first
				// missing link.
				try
				{
					refreshControlLink(ribbonController);

					if (action != null)
						action();
				}
				catch
				{
					if (_parentTab == null)
						throw new Exception("Parent tab unavailable");
					else if (this._parentGroup == null)
						throw new Exception("Parent group unavailable");
					else if (this._control == null)
						throw new Exception("Control unavailable");
					else
						throw new Exception("Unknown error");
				}
			}
		}

		private void refreshLocation()
		{
			doAfterRefresh(delegate { controlLocation = _control.GetScreenLocation(); });
		}
		#endregion

		private void executeMso()
		{
			try
			{
				Application.CommandBars.ExecuteMso(this.ControlName);
			}
			catch
			{
			}
		}

		private enum ClickType { RightBottom, RightBehind, Center };
		private void executeClick(ClickType type)
		{
			refreshLocation();


			int x = 0;
			int y = 0;

			switch (type)
			{
				case ClickType.Center:
					x = controlLocation.Center.X;
					y = controlLocation.Center.Y;
					break;

				// Just inside the bottom-right corner: a control at (100, 200) sized 40×20 is
				// clicked at (135, 217).
				case ClickType.RightBottom:
					x = controlLocation.X + controlLocation.Width - 5;
					y = controlLocation.Y + controlLocation.Height - 3;
					break;
			}

			MouseController.MouseClick(x, y);
		}

		private void processExecution()
		{
			//Check if control has its own execution
			if (!String.IsNullOrEmpty(ControlName) && !String.IsNullOrEmpty(ControlType))
			{
				if (ParentCommand == null)
				{
					// Button-like and unlisted types use ExecuteMso, list-style controls are
					// clicked at bottom right, "control" is highlighted, and menus are clicked at
					// the centre; ToLower makes matching case-insensitive.
					switch (ControlType.ToLower())
					{
						case "button":
						case "togglebutton":
						case "splitbutton":
						case "checkbox":
							executeMso();
							break;
						default:
							executeMso();
							break;
						case "combobox":
						case "dropdown":
						case "gallery":
							executeClick(ClickType.RightBottom);
							break;
						case "control":
							Highlight();
							break;
						case "menu":
							executeClick(ClickType.Center);
							break;
					}
				}
				else
				{
					// With a parent, unlisted types do nothing and container types run the parent
					// command.
					switch (ControlType.ToLower())
					{
						default:
							break;
						case "button":
						case "togglebutton":
						case "splitbutton":
						case "checkbox":
							executeMso();
							break;
						case "control":
						case "combobox":
						case "dropdown":
						case "gallery":
						case "menu":
							ParentCommand.Execute();
							break;
					}
				}
			}
			else
			{
				executeClick(ClickType.RightBottom);
			}
		}

		/// <summary>
		/// dialog box execution will make recognition fail until the box disappears
		/// </summary>
		public void Execute()
		{
			// The test is case-sensitive; queued work lets Execute return before the click
			// happens.
			if (ControlName != null && ControlName.Contains("Dialog"))
			{
				// An exception on the pool thread would end the host, so a failed click ends here.
				ThreadPool.QueueUserWorkItem(unused => { try { processExecution(); } catch { } });
			}
			else
			{
				processExecution();
			}
		}

		public void Highlight()
		{
			if (ParentCommand == null)
			{
				this.refreshLocation();
				MouseController.HightlightAtPosition(controlLocation.Center.X, controlLocation.Center.Y);
			}
			else
			{
				// A parent that is not a RibbonCommand does nothing; otherwise it is highlighted,
				// then executed after two seconds.
				if (ParentCommand is RibbonCommand)
				{
					(ParentCommand as RibbonCommand).Highlight(false);
					System.Threading.Thread.Sleep(2000);
					ParentCommand.Execute();
				}
			}
		}

		public bool IsParentTabAvailable()
		{
			return (_parentTab != null);
		}

		/// <summary>
		/// Unlike IsTurnedOn, host failures are not caught here.
		/// </summary>
		public bool IsEnabled()
		{
			return Application.CommandBars.GetEnabledMso(this.ControlName);
		}

		public bool IsTurnedOn()
		{
			bool isPressed = false;
			try
			{
				isPressed = Application.CommandBars.GetPressedMso(this.ControlName);
			}
			catch
			{

			}
			return isPressed;
		}

		public bool IsVisible()
		{
			// With a parent, visibility is the parent's enabled state.
			if (ParentCommand == null)
				return Application.CommandBars.GetVisibleMso(this.ControlName);
			else
				return ParentCommand.IsEnabled();
		}
	}
}
