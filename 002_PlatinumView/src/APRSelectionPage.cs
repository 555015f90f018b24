using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    public partial class APRSelectionPage : Page, IOptionsGetter
    {
    }
}
