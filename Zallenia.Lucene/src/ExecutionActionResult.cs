/*
 * Enumerates the outcomes that a command's Execute reports back to its caller.
 */
namespace Zallenia.Lucene
{
    using Zallenia.Morphology;

    public enum ExecutionActionResult { Nothing, StayTurnedOn, TurnedOff, TurnedOn, DialogBoxOpen }
}
