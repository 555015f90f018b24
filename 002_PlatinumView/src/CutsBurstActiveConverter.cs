/*
 * Computes whether the cuts-burst control is active from six bound values. Cassette availability
 * is derived from the first two values, and DAP availability, imager type 0 and a burst count
 * above one form the outer gate. Inside it the cassette must be available, and the exposure mode
 * must be neither BURST nor DIGITAL_SUBTRACTED_ANGIOGRAPHY. Any exception is logged and gives
 * false.
 */
namespace PlatinumView
{
    using System;


    using System.Windows.Data;

    public class CutsBurstActiveConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool cutsBurstActive = false;
            try
            {
                bool cassetteInsertedAndAvailable = false;
                // we don't have a CassetteIn
                object cassetteKey = values[0];
                // A null key means available; otherwise the key's text must equal the text of
                // values[1].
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
                bool dapAvailable = Boolean.Parse(values[2].ToString());
                ushort imagerType = System.Convert.ToUInt16(values[3].ToString());
                // For example, bursts of 1 keep the control off and bursts of 2 allow it.
                ushort bursts = System.Convert.ToUInt16(values[4]);
                // Converted without ToString(), so a null mode becomes 0 instead of throwing,
                // while values[3] goes through ToString() and throws on null.
                int exposureMode = System.Convert.ToInt32(values[5]);
               

                // Example: bursts 3 with imager type 0 and DAP available passes this gate; imager
                // type 2 fails it whatever the burst count.
                if (dapAvailable && imagerType == 0 && bursts > 1)
                {
                    if (cassetteInsertedAndAvailable && exposureMode!= (int)PlatinumEnums.ExposureModeEnum.BURST && exposureMode != (int)PlatinumEnums.ExposureModeEnum.DIGITAL_SUBTRACTED_ANGIOGRAPHY)
                    {
                        cutsBurstActive= true;
                    }

                }


            }
            catch (Exception ex)
            {
                Console.WriteLine("CutsBurstActiveConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
            }
            return cutsBurstActive;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
