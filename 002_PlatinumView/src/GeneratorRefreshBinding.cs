/*
 * Adds GeneratorRefreshValidationRule to the ImmediateBinding setup, so every change in the target
 * is validated by that rule before being pushed to the source.
 */
using System;
using System.Windows.Controls;


namespace PlatinumView {
    public class GeneratorRefreshBinding: ImmediateBinding {

        public GeneratorRefreshBinding() {
            Initialize();
        }

        public GeneratorRefreshBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new GeneratorRefreshValidationRule());
        }
    }

}
