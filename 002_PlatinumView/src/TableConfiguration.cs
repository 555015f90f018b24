/*
 * Holds one table configuration: display fields, mode flags and optional axis values, where null
 * means unset. Two configurations are equal only when both ids are non-null and match.
 */
using System;
using System.Windows;

namespace PlatinumView
{
    public class TableConfiguration
    {
        public string resourceIcon;
        public string englishName;
        public string id;
        public bool directMode;
        public bool isPositionVisible;

        /// <summary>
        /// This overload does not override object.Equals, so collections and == still compare
        /// references.
        /// </summary>
        public bool Equals(TableConfiguration copy)
        {
            if (copy == null || copy.id==null || id==null)
            {
                return false;
            }

            return id.Equals(copy.id);
        }

        public double? lifterValue = null;
        public double? tiltingValue = null;
        public double? tube = null;
        public double? focal = null;
        public double? sid = null;
        public double? panelHF = null;
        public double? panelIO = null;
        public double? transversalCollimator = null;
        public double? longitudinalCollimator = null;
        public double? column = null;
        public int? colfilter = null;
    }
}
