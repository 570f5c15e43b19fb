/*
 * Names five kinds of duplicate; None, the first, is the enum's default value.
 */
namespace Zallenia.Lucene.Processor
{
    public enum DuplicateType { None, ApplicationApplication, RibbonApplication, RibbonRibbonNoRemove, RibbonRibbonRemove }
}
