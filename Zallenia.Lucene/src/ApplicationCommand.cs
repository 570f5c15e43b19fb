/*
 * Runs an Office command through its command-bar control, or through CommandBars.ExecuteMso by
 * control name when that control is missing or fails. It also builds the caption text shown for
 * the command, adding a fixed suffix for backstage commands.
 */
using Zallenia.Morphology;
using Microsoft.Office.Core;

namespace Zallenia.Lucene
{
    public class ApplicationCommand : Command
    {
        private CommandBarControl _control;
        public bool IsBackstage;

        /// <summary>
        /// The control found by ControlId is cached in _control the first time the lookup succeeds,
        /// so later runs skip the lookup, and a failed lookup is retried on the next call. A null
        /// control, or an exception from the control's Execute, sends the call to ExecuteMso with
        /// ControlName instead.
        /// </summary>
        public override ExecutionActionResult Execute()
        {
            var isFallback = false;

            if (_control == null && Application != null)
                _control = Application.FindControl(ControlId);

            if (_control == null)
                isFallback = true;
            else
            {
                try
                {
                    _control.Execute();
                }
                catch
                {
                    isFallback = true;
                }
            }
            
            if (isFallback)
                Application.CommandBars.ExecuteMso(ControlName);

            return ExecutionActionResult.Nothing;
        }

        public override string GetPresentation()
        {
            var caption = Description;
            return IsBackstage ? string.Format("{0} (_fileMenu)", caption) : caption;
        }

        public override string GetShortPresentation()
        {
            // Works like GetPresentation, but the description is first cut by
            // SimpleTokenizer.SliceWords with a limit of 3.
            var caption = SimpleTokenizer.SliceWords(Description, 3);
            return IsBackstage ? string.Format("{0} (_fileMenu)", caption) : caption;
        }
    }
}
