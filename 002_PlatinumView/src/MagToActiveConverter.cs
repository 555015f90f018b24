/*
 * Decides whether magnification is active from bound values at indices 0 to 3 and 5 to 8. Cassette
 * availability comes from a null key or a text match between the first two values. The control
 * then needs DAP available, the system not busy and the cassette available, and it is cleared if
 * cuts mode is off, testing mode is on, mag mode is already active, or fewer than two exposure
 * modes exist. Exceptions are logged and clear the flag.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows;

    public class MagToActiveConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            bool magActive = true;
            try
            {

                bool cassetteInsertedAndAvailable = false;

                // we don't have a CassetteIn
                object cassetteKey = values[0];
                // A null key means available; otherwise availability needs values[0] and values[1]
                // to have equal text.
                if (cassetteKey != null)
                {
                    string cassetteKeyString = values[0].ToString();
                    string noCassetteInString = values[1].ToString();

                    if (cassetteKeyString.Equals(noCassetteInString))
                    {
                        cassetteInsertedAndAvailable = true;
                    }
                }
                else
                {
                    cassetteInsertedAndAvailable = true;
                }

                // The binding must supply at least nine values; a shorter array throws at the
                // first index it lacks, and the result is false.
                bool dapAvailable = Boolean.Parse(values[2].ToString());
                bool cutsMode = Boolean.Parse(values[3].ToString());
                bool magModeActive = Boolean.Parse(values[5].ToString());
                bool testingMode = Boolean.Parse(values[6].ToString());
                HashSet<string> exposureModes = (HashSet<string>)values[7];
                bool systemBusy = Boolean.Parse(values[8].ToString());
                

                // Example: DAP available, not busy, cassette available, cuts mode on, testing off,
                // mag off and two exposure modes leave the result true.
                if (dapAvailable && !systemBusy && cassetteInsertedAndAvailable != false)
                {
                    // The checks run in order and the first match clears the flag; with cuts mode
                    // off the later checks are skipped.
                    if (!cutsMode || testingMode)
                    {
                        magActive = false;
                    }
                    else if (magModeActive)
                    {
                        // An already active mag mode turns the control off, so it cannot be
                        // activated a second time.
                        magActive = false;
                    }
                    else if (exposureModes == null || exposureModes.Count() <= 1)
                    {
                        magActive = false;
                    }
                }
                else
                {
                    magActive = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("MAGToActiveCOnverter : " + PlatinumTools.getEntireExceptionMessage(ex));
                magActive = false;
            }
            // Starts as true, but any exception leaves magnification inactive.
            return magActive;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
