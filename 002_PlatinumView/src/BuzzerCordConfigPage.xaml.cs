/*
 * Holds three plain settings: whether buzzing continues, a buzz duration and an interval duration.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PlatinumView
{
    public class BuzzerSettings
    {
        public bool continueToBuzz;
        public int buzzDuration;
        public int buzzIntervalDuration;
    }

}
