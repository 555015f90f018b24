/*
 * Defines a user control that adds no logic of its own beyond loading its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using PlatinumView.PlatinumNewControls;

namespace PlatinumView.PlatinumNewControls
{
    /// <summary>
    /// Interaction logic for PlatinumToggleButton.xaml
    /// </summary>
    public partial class PlatinumToggleButton : UserControl
    {
        public PlatinumToggleButton()
        {
            InitializeComponent();
        }
    }
}
