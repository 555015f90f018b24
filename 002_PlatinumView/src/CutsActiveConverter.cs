/*
 * Computes whether the cuts control is active from nine bound values. Cassette availability comes
 * from a null key or a text comparison of the first two values, and the rest are parsed as
 * booleans or numbers. Nested conditions then require DAP availability, no cassette change, imager
 * type 0, cuts mode on, an available cassette, no testing mode, no exposure in progress and a mode
 * other than BURST. Any exception is logged and leaves the result false.
 */
namespace PlatinumView
{
    using System;


    using System.Windows.Data;

    public class CutsActiveConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool cutsActive = false;
            try
            {
                bool cassetteInsertedAndAvailable = false;
                // we don't have a CassetteIn
                object cassetteKey = values[0];
                // A null key counts as available; a non-null key counts only when its text equals
                // that of values[1].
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

                // Only values[5] is converted without ToString(), so a null there becomes 0, while
                // a null in any other parsed entry throws.
                bool dapAvailable = Boolean.Parse(values[2].ToString());
                // A null throws here, and the converter then returns false.
                ushort imagerType = System.Convert.ToUInt16(values[3].ToString());
                bool cutsMode = Boolean.Parse(values[4].ToString());
                // Holds the ExposureModeEnum value.
                int exposureMode = System.Convert.ToInt32(values[5]);
                bool cassetteInChanging = Boolean.Parse(values[6].ToString());
                bool testingMode = Boolean.Parse(values[7].ToString());
                bool exposureInProgress = Boolean.Parse(values[8].ToString());
                
                
                

                // Outer gate: imagerType must be exactly 0, so imager type 1 keeps cuts inactive
                // whatever the other flags say.
                if (dapAvailable && !cassetteInChanging && imagerType == 0)
                {
                    if (cutsMode)
                    {
                    
                        // Example: cuts mode on, cassette available, no test, no exposure and mode
                        // BURST gives false; the same with any other mode gives true.
                        if (cassetteInsertedAndAvailable && !testingMode && !exposureInProgress && exposureMode!=(int)PlatinumEnums.ExposureModeEnum.BURST)
                        {
                            cutsActive = true;
						}
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("CutsActiveConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
            }
            return cutsActive;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
