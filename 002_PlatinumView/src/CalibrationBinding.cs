/*
 * Two-way binding that writes the source only when the control loses focus, and reports errors
 * both from IDataErrorInfo and from exceptions thrown while setting the source, raising
 * Validation.Error on the element.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;



namespace PlatinumView {

    public class CalibrationBinding: Binding {

        public CalibrationBinding() {
            Initialize();
        }

        public CalibrationBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            Mode = BindingMode.TwoWay;
            ValidatesOnDataErrors = true;
            ValidatesOnExceptions = true;
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            NotifyOnValidationError = true;

        }
    }

}
