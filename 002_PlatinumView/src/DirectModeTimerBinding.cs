/*
 * Extends ImmediateBinding: the base constructor sets up two-way, per-change updates first, and
 * then this class adds DirectModeTimerValidationRule to check each value before it reaches the
 * source.
 */
using System;
using System.Windows.Controls;


namespace PlatinumView {
    public class DirectModeTimerBinding: ImmediateBinding {

        public DirectModeTimerBinding() {
            Initialize();
        }

        public DirectModeTimerBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new DirectModeTimerValidationRule());
        }
    }

}
