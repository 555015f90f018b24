/*
 * Immediate two-way binding that checks every change with S1000SpeedValidationRule before it
 * reaches the source, in addition to the inherited error reporting.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class S1000SpeedBinding: ImmediateBinding {

        public S1000SpeedBinding() {
            Initialize();
        }

        public S1000SpeedBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new S1000SpeedValidationRule());
        }
    }

}
