/*
 * Immediate two-way binding that validates every edit with IPFieldValidationRule, together with
 * the data-error and exception checks inherited from ImmediateBinding.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class IPFieldBinding: ImmediateBinding {

        public IPFieldBinding() {
            Initialize();
        }

        public IPFieldBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new IPFieldValidationRule());
        }
    }

}
