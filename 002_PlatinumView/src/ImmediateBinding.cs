/*
 * Two-way binding that writes each change in the target property straight to the source, reports
 * IDataErrorInfo and exception errors, and raises Validation.Error; most bindings in this document
 * derive from it.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;



namespace PlatinumView {

    public class ImmediateBinding: Binding {

        public ImmediateBinding() {
            Initialize();
        }

        public ImmediateBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            Mode = BindingMode.TwoWay;
            ValidatesOnDataErrors = true;
            ValidatesOnExceptions = true;
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            NotifyOnValidationError = true;

        }
    }

}
