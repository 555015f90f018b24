/*
 * Immediate two-way binding that applies TactileLockValidationRule to every edit, and rejected
 * values do not reach the source.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class TactileLockBinding: ImmediateBinding {

        public TactileLockBinding() {
            Initialize();
        }

        public TactileLockBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new TactileLockValidationRule());
        }
    }

}
