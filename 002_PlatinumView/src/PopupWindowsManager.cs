using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Shows the ErrorWindow popups one at a time: a popup asked for while another one is displayed
    /// waits in a queue, and a popup equal (ErrorWindow.Equals) to the displayed or a queued one is
    /// dropped. ErrorWindow.windowClosed calls displayNextPopup when a popup closes.
    /// </summary>
    public class PopupWindowsManager
    {
        private static PopupWindowsManager instance;
        private static readonly object instanceLock = new object();

        public delegate void DisplayQueryHandler(object sender, EventArgs e);
        // Raised each time a popup is shown
        public event DisplayQueryHandler DisplayQuery;
        // Raised each time the displayed popup has closed
        public event EventHandler CloseDone;

        private readonly LinkedList<ErrorWindow> waitingPopups = new LinkedList<ErrorWindow>();

        public ErrorWindow currentlyDisplayed { get; private set; }

        private PopupWindowsManager()
        {
        }

        public static PopupWindowsManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new PopupWindowsManager();
                    }
                    return instance;
                }
            }
        }

        public void displayWindow(ErrorWindow popup)
        {
            lock (waitingPopups)
            {
                if (currentlyDisplayed != null && currentlyDisplayed.Equals(popup))
                {
                    return;
                }
                foreach (ErrorWindow waiting in waitingPopups)
                {
                    if (waiting.Equals(popup))
                    {
                        return;
                    }
                }
                if (currentlyDisplayed != null)
                {
                    waitingPopups.AddLast(popup);
                    return;
                }
                currentlyDisplayed = popup;
            }
            show(popup);
        }

        /// <summary>
        /// Closes the popup if it is displayed, or takes it out of the queue; does nothing otherwise.
        /// </summary>
        public void tryClosePopup(ErrorWindow popup)
        {
            lock (waitingPopups)
            {
                if (waitingPopups.Remove(popup) || popup != currentlyDisplayed)
                {
                    return;
                }
            }
            popup.Close();
        }

        /// <summary>
        /// Called when the displayed popup has closed: gives the main window back (display()
        /// disables it for the non-modal kinds) and shows the next queued popup once the closed
        /// one has sent its result.
        /// </summary>
        public void displayNextPopup()
        {
            ErrorWindow closed;
            ErrorWindow next = null;
            lock (waitingPopups)
            {
                closed = currentlyDisplayed;
                currentlyDisplayed = null;
                if (waitingPopups.Count > 0)
                {
                    next = waitingPopups.First.Value;
                    waitingPopups.RemoveFirst();
                    currentlyDisplayed = next;
                }
            }
            if (closed != null && (closed.popupKind == ErrorWindow.PopupKinds.NonModal || closed.popupKind == 6) && Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.IsEnabled = true;
            }
            if (CloseDone != null)
            {
                CloseDone(this, EventArgs.Empty);
            }
            if (next != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => show(next)));
            }
        }

        private void show(ErrorWindow popup)
        {
            if (DisplayQuery != null)
            {
                DisplayQuery(this, EventArgs.Empty);
            }
            popup.display();
        }
    }
}
