/*
 * Immediate two-way binding that also checks each value with JoysticksPollingValidationRule; a
 * value the rule rejects is not written to the source.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class JoysticksPollingBinding: ImmediateBinding {

        public JoysticksPollingBinding() {
            Initialize();
        }

        public JoysticksPollingBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new JoysticksPollingValidationRule());
        }
    }

}
