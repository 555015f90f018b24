/*
 * Derives from ImmediateBinding and adds TomographyValidationRule, which checks each value as it
 * changes, before the binding writes it back.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class TomographyBinding: ImmediateBinding {

        public TomographyBinding() {
            Initialize();
        }

        public TomographyBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new TomographyValidationRule());
        }
    }

}
