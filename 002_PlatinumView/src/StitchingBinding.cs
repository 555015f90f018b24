/*
 * Immediate two-way binding that uses PercentageValidationRule, the same rule as
 * PercentageBinding, to check each value before it is written to the source.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class StitchingBinding: ImmediateBinding {
        public StitchingBinding() {
            Initialize();
        }

        public StitchingBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new PercentageValidationRule());
        }

    }
}
