/*
 * Derives from ImmediateBinding, whose constructor runs first, and adds ADCJoysticksValidationRule
 * so that each change is checked before it updates the source.
 */
using System;
using System.Windows.Controls;


namespace PlatinumView {
    public class JoysticksADCBinding: ImmediateBinding {

        public JoysticksADCBinding() {
            Initialize();
        }

        public JoysticksADCBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new ADCJoysticksValidationRule());
        }
    }

}
