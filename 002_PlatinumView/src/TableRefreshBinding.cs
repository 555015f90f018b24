/*
 * Builds on ImmediateBinding by adding TableRefreshValidationRule, so that each change in the
 * target is validated before it updates the source.
 */
using System;
using System.Windows.Controls;



namespace PlatinumView {
    public class TableRefreshBinding: ImmediateBinding {

        public TableRefreshBinding() {
            Initialize();
        }

        public TableRefreshBinding(String path) : base(path) {
            Initialize();
        }

        private void Initialize() {
            ValidationRules.Add(new TableRefreshValidationRule());
        }
    }

}
