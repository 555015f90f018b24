/*
 * Immediate two-way binding that adds FPSValidationRule, so each edit is checked by that rule
 * before it is written to the source.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class FPSBinding: ImmediateBinding {

        public FPSBinding() {
            Initialize();
        }

        public FPSBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new FPSValidationRule());
        }
    }

}
