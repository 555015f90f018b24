/*
 * Immediate two-way binding that validates each value with PercentageValidationRule before writing
 * it, along with the inherited data-error and exception checks.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class PercentageBinding: ImmediateBinding {

        public PercentageBinding() {
            Initialize();
        }

        public PercentageBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new PercentageValidationRule());
        }
    }

}
