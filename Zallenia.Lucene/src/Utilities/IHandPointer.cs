/*
 * Moves a hand pointer to screen coordinates and shows or hides it.
 */
namespace Zallenia.Lucene.Utilities
{
    public interface IHandPointer
    {
        void PointToScreenCoordinates(int x, int y);
        void ShowNormal();
        void HideNormal();
    }
}
