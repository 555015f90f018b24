/*
 * Two-way binding that writes each change to its source immediately, and checks the value with
 * ADCAxisValidationRule as well as the inherited error checks.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class AxisADCBinding: ImmediateBinding {

        public AxisADCBinding() {
            Initialize();
        }

        public AxisADCBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new ADCAxisValidationRule());
        }
    }

}
