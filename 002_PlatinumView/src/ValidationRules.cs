/*
 * WPF binding validation rules that report invalid input as a ValidationResult with no error
 * content. One rule requires non-empty text. The others convert the value with Convert.ToInt32 and
 * check it against an inclusive range, an upper bound or a lower bound, and any conversion
 * exception also makes the result invalid. Each named subclass only fixes the bounds of the range
 * rule or the lower-bound rule through its constructor.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace PlatinumView
{
    class StringNotNullValidationRule : ValidationRule
    {
        public StringNotNullValidationRule()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            try
            {
                // Convert.ToString turns null into an empty string, so both null and empty text
                // fail. Whitespace-only text passes, since only emptiness is tested.
                string valueToValidate = Convert.ToString(value);
                if (string.IsNullOrEmpty(valueToValidate))
                {
                    result = new ValidationResult(false, null);

                }
            }
            catch (Exception)
            {
                result = new ValidationResult(false, null);
            }

            return result;
        }
    }

    /// <summary>
    /// Accepts integers from MinimumValue to MaximumValue inclusive. With the parameterless
    /// constructor both bounds stay -1, so -1 is the only value that passes.
    /// </summary>
    class CustomValidationRule : ValidationRule
    {
        private int _minimumValue = 0 - 1;
        public int MinimumValue
        {
            get { return _minimumValue; }
            set { _minimumValue = value; }
        }

        private int _maximumValue = -1;
        public int MaximumValue
        {
            get { return _maximumValue; }
            set { _maximumValue = value; }
        }

        public CustomValidationRule()
        {
        }

        /// <summary>
        /// The bounds are not checked against each other: if min is greater than max, no value can
        /// pass.
        /// </summary>
        public CustomValidationRule(int min, int max)
        {
            MaximumValue = max;
            MinimumValue = min;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            try
            {
                // Convert.ToInt32 parses strings with the current culture, not the cultureInfo
                // argument. Non-numeric, empty, decimal or out-of-Int32 text throws and becomes
                // invalid, while null converts to 0. Example with the 0 to 100 rule: "101" fails,
                // "abc" fails, and null passes as 0.
                int valueToValidate = Convert.ToInt32(value);
                // Both ends are inclusive: with 10 to 4090, the values 10 and 4090 pass and 9
                // fails.
                if (valueToValidate < MinimumValue || valueToValidate > MaximumValue)
                {
                    result = new ValidationResult(false, null);
                    return result;
                }
            }
            catch (Exception)
            {
                result = new ValidationResult(false, null);
            }

            return result;
        }

    }

    /// <summary>
    /// Checks only the upper bound, inclusive; any integer up to MaximumValue passes, however
    /// negative. The only constructor takes the bound.
    /// </summary>
    class InfValidationRule : ValidationRule
    {
        private int _maximumValue = -1;
        public int MaximumValue
        {
            get { return _maximumValue; }
            set { _maximumValue = value; }
        }

        public InfValidationRule(int max)
        {
            MaximumValue = max;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            try
            {
                int valueToValidate = Convert.ToInt32(value);
                if (valueToValidate > MaximumValue)
                {
                    result = new ValidationResult(false, null);
                    return result;
                }
            }
            catch (Exception)
            {
                result = new ValidationResult(false, null);
            }

            return result;
        }

    }

    /// <summary>
    /// Checks only the lower bound, inclusive; any integer from MinimumValue up to Int32.MaxValue
    /// passes.
    /// </summary>
    class SupValidationRule : ValidationRule
    {
        private int _minimumValue = -1;
        public int MinimumValue
        {
            get { return _minimumValue; }
            set { _minimumValue = value; }
        }

        public SupValidationRule(int min)
        {
            MinimumValue = min;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            try
            {
                int valueToValidate = Convert.ToInt32(value);
                if (valueToValidate < MinimumValue)
                {
                    result = new ValidationResult(false, null);
                    return result;

                }
            }
            catch (Exception)
            {
                result = new ValidationResult(false, null);
            }

            return result;
        }
    }

    /// <summary>
    /// Passes 0 to 1023 inclusive; like the other fixed-range rules below, the value is converted
    /// and checked by the base Validate.
    /// </summary>
    class ADCJoysticksValidationRule : CustomValidationRule
    {
        public ADCJoysticksValidationRule() : base(0, 1023) { }
    }

    class ADCAxisValidationRule : CustomValidationRule
    {
        public ADCAxisValidationRule() : base(10, 4090) { }
    }

    class S1000SpeedValidationRule : CustomValidationRule
    {
        public S1000SpeedValidationRule() : base(0, 126) { }
    }

    class PercentageValidationRule : CustomValidationRule
    {
        public PercentageValidationRule() : base(0, 100) { }
    }

    class JoysticksPollingValidationRule : CustomValidationRule
    {
        public JoysticksPollingValidationRule() : base(10, 100) { }
    }

    class ImagerValidationRule : CustomValidationRule
    {
        public ImagerValidationRule() : base(100, 500) { }
    }

    class TomographyValidationRule : CustomValidationRule
    {
        public TomographyValidationRule() : base(0, 500) { }
    }

    class IPFieldValidationRule : CustomValidationRule
    {
        public IPFieldValidationRule() : base(0, 255) { }
    }

    class GeneWSValidationRule : CustomValidationRule
    {
        public GeneWSValidationRule() : base(1, 6) { }
    }

    class GeneratorRefreshValidationRule : CustomValidationRule
    {
        public GeneratorRefreshValidationRule() : base(500, 5000) { }
    }

    class MinBipValidationRule : CustomValidationRule
    {
        public MinBipValidationRule() : base(100, 500) { }
    }

    /// <summary>
    /// Passes 3 and any larger integer, with no upper limit.
    /// </summary>
    class TactileLockValidationRule : SupValidationRule
    {
        public TactileLockValidationRule() : base(3) { }
    }

    class DirectModeTimerValidationRule : SupValidationRule
    {
        public DirectModeTimerValidationRule() : base(1) { }
    }

    class TouchScreenScrollFactorValidationRule : CustomValidationRule
    {
        public TouchScreenScrollFactorValidationRule() : base(100, 300) { }
    }

    /// <summary>
    /// UInt16.MaxValue widens to int, so this rule passes 1 to 65535 inclusive.
    /// </summary>
    class FPSValidationRule : CustomValidationRule
    {
        /// <summary>
        /// DesiredFramerate is a UInt16 setting that becomes Timeline.DesiredFrameRate, which must
        /// be above 0.
        /// </summary>
        public FPSValidationRule() : base(1, UInt16.MaxValue) { }
    }

    class TableRefreshValidationRule : CustomValidationRule
    {
        /// <summary>
        /// TableRefresh is a UInt16 period in ms for the mover's position events; 0 would be the
        /// unsubscribe value.
        /// </summary>
        public TableRefreshValidationRule() : base(1, UInt16.MaxValue) { }
    }
}
