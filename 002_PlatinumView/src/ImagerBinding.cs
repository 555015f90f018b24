/*
 * Immediate two-way binding that runs ImagerValidationRule on each value before it is written
 * back, on top of the inherited error reporting.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class ImagerBinding: ImmediateBinding {

        public ImagerBinding() {
            Initialize();
        }

        public ImagerBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new ImagerValidationRule());
        }
    }

}
