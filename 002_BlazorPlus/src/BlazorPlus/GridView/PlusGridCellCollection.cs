/*
 * Holds the cells of one grid row and finds a cell by its column with a linear scan, returning
 * null when no cell belongs to that column.
 */
namespace BlazorPlus
{
    /// <summary>
    /// cell list in the row
    /// </summary>
    public class PlusGridCellCollection : PlusBaseCollection<PlusGridCell>
    {
        public PlusGridCell this[PlusGridColumn column]
        {
            get
            {
                foreach (var cell in _list)
                {
                    if (cell.Column == column)
                        return cell;
                }
                return null;
            }
        }
    }
}
