/*
 * Adds MinBipValidationRule to ImmediateBinding's per-change, two-way setup, so that each edit is
 * validated by the rule before the source is updated.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class MinBipBinding: ImmediateBinding {

        public MinBipBinding() {
            Initialize();
        }

        public MinBipBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new MinBipValidationRule());
        }
    }

}
