/*
 * Gathers Office commands in two steps. It walks the ribbon into a list of RibbonCommand objects,
 * hands that list to a ControlsScanner, and returns the scanner's Id-keyed result. The scanner is
 * created in the constructor and exposed through GetScanner, so callers can subscribe to its
 * progress before Extract runs.
 */
using System.Collections.Generic;
using Microsoft.Office.Core;
using Zallenia.CrossProduct;
using Zallenia.Lucene.Controls;
using Zallenia.OfficeRibbon;

namespace Zallenia.Lucene
{
    internal class CommandDataExtractor
    {
        private readonly OfficeApplication _application;

        private ControlsScanner scanner;
        public ControlsScanner GetScanner()
        {
            return scanner;
        } 

        public CommandDataExtractor(OfficeApplication application)
        {
            _application = application;
            scanner = new ControlsScanner(_application);
        }

        /// <summary>
        /// RibbonsList is assigned before Scan is called, and the dictionary that Scan returns is
        /// passed back unchanged.
        /// </summary>
        public IDictionary<int, CommandBase> Extract()
        {
            scanner.RibbonsList = extractRibbon();

            return scanner.Scan();
        }
        
        /// <summary>
        /// Adds one RibbonCommand per control and one per sub-control, each with its tab and group,
        /// in tab, group and control order. The tab whose name equals the fixed string is
        /// remembered and activated after the walk. Any failure in that activation is swallowed,
        /// including the case where no such tab exists.
        /// </summary>
        private List<RibbonCommand> extractRibbon()
        {
            var ribbonList = new List<RibbonCommand>();
            var ribbon = new Ribbon();
            var tabs = ribbon.GetTabs();
            RibbonTab devTab = null;
            foreach (var tab in tabs)
            {
                if (tab.Name == "Zallenia Developer")
                    devTab = tab;
                var groups = ribbon.GetGroupsForTab(tab);
                foreach (var group in groups)
                {
                    var controls = ribbon.GetControlsForGroup(group);
                    foreach (var control in controls)
                    {

                        ribbonList.Add(RibbonCommand.FromRibbon(tab, group, control));
                        var subControls = ribbon.GetSubControlsForControl(control);
                        foreach (var subControl in subControls)
                        {
                            ribbonList.Add(RibbonCommand.FromRibbon(tab, group, subControl));
                        }

                    }
                }
            }

            try
            {
                devTab.Activate();
            }
            catch { }
            
            return ribbonList;

        }
        
        
        
    }
}
