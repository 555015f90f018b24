namespace PlatinumView
{
    /// <summary>
    /// a dose value with dose rate unit and dose rate value
    /// </summary>
    public class DoseValue
    {
        /// <summary>
        /// dose unit
        /// </summary>
        public Unit doseUnit;
        /// <summary>
        /// time unit of the dose
        /// </summary>
        public Unit timeUnit;
        /// <summary>
        /// area unit of the dose
        /// </summary>
        public Unit areaUnit;
        /// <summary>
        /// value of the dose
        /// </summary>
        public double value;

        /// <summary>
        /// DoseValue constructor
        /// </summary>
        /// <param name="dose">dose Unit</param>
        /// <param name="time">time Unit</param>
        /// <param name="area">area Unit</param>
        /// <param name="val">value (in dose Unit)</param>
        public DoseValue(Unit dose, Unit time, Unit area, double val)
        {
            // The units are stored as given, with no null check, unlike UnitValue.
            doseUnit = dose;
            timeUnit = time;
            areaUnit = area;
            value = val;
        }
    }
}
