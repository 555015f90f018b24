/*
 * Holds a set of axis positions together with a text label.
 */
using System.Collections.Generic;

namespace PlatinumView
{
    public class APRPresentation
    {
        public HashSet<AxisPositions> myAPR;
        public string displayName = "";

        public APRPresentation(HashSet<AxisPositions> apr, string display)
        {
            // Keeps the caller's set itself, not a copy.
            myAPR = apr;
            displayName = display; 
        }

    }
}
