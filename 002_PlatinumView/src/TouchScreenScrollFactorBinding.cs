/*
 * Immediate two-way binding that runs TouchScreenScrollFactorValidationRule on each change, so
 * that only values the rule accepts are written to the source property.
 */
using System;
using System.Windows.Controls;


namespace PlatinumView {
    public class TouchScreenScrollFactorBinding: ImmediateBinding {

        public TouchScreenScrollFactorBinding() {
            Initialize();
        }

        public TouchScreenScrollFactorBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new TouchScreenScrollFactorValidationRule());
        }
    }

}
