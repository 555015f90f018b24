/*
 * Inherits per-change, two-way updating from ImmediateBinding and adds GeneWSValidationRule, which
 * each value must pass before the source is set.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class GeneWSBinding: ImmediateBinding {

        public GeneWSBinding() {
            Initialize();
        }

        public GeneWSBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new GeneWSValidationRule());
        }
    }

}
