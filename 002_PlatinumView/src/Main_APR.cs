/*
 * Enables mode selection on the APR selection page only while the frame shows that page (copy at
 * 1) and the table is ready; otherwise disables it.
 */
using System.Windows.Controls;
using System.ComponentModel;

namespace PlatinumView
{
    public partial class Main : INotifyPropertyChanged
    {
        public void setCorrectAPRSelectionEnabled()
        {
            if (APRFrameStatusCopy != 1 || tableReady == false)
            {
                myAPRSelectionPage.setModeSelectionEnabled(false);
            }
            else
            {
                myAPRSelectionPage.setModeSelectionEnabled(true);
            }
        }
    }
}
