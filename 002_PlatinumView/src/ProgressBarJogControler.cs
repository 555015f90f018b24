/*
 * A wrap panel holding an AxisPosition, which XAML content sets as Axis through ContentProperty,
 * plus an axisFaded flag. Both are plain CLR properties: setting them raises no change
 * notification and starts no layout pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace PlatinumView
{
    [ContentProperty("Axis")]
    public class ProgressBarJogControler : WrapPanel
    {

        private bool _axisFaded;
        public bool axisFaded
        {
            get { return this._axisFaded; }
            set
            {
                if (this._axisFaded != value)
                {
                    this._axisFaded = value;
                }
            }
        }

        public AxisPosition _axis;
        public AxisPosition Axis
        {
            get { 
                return this._axis; 
            }
            set { 
                this._axis = value; 
            }
        }
    }
}
