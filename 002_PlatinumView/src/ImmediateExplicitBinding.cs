/*
 * Two-way binding with the same error reporting as ImmediateBinding, except that the source is
 * written only when code calls UpdateSource on the binding expression, never automatically.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;



namespace PlatinumView {

    public class ImmediateExplicitBinding: Binding {

        public ImmediateExplicitBinding() {
            Initialize();
        }

        public ImmediateExplicitBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            Mode = BindingMode.TwoWay;
            ValidatesOnDataErrors = true;
            ValidatesOnExceptions = true;
            UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            NotifyOnValidationError = true;
        }
    }

}
