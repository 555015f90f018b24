using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    public partial class APRSelectionPage : Page, IOptionsGetter
    {
    }

    /// <summary>
    /// A page that hands out the display options chosen on it (APRSelectionPage.getParameters).
    /// </summary>
    public interface IOptionsGetter
    {
        SelectionOptions getParameters();
    }

    /// <summary>
    /// Display options of an exam: logical mirroring of the image and the row of the chosen window format.
    /// </summary>
    public class SelectionOptions
    {
        public bool logicalMirror;
        public int rowId;

        public SelectionOptions(bool logicalMirror, int rowId)
        {
            this.logicalMirror = logicalMirror;
            this.rowId = rowId;
        }
    }
}
