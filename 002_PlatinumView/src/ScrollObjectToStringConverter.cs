/*
 * Turns a bound ScrollObject into display text by unwrapping its myObject and choosing a text
 * field from that object's runtime type. Track and APRPresentation give displayName, Procedure and
 * Protocol give myTraduction, and TotalAPR gives its gene's myTraduction. Null input or any
 * exception gives null, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
    public class ScrollObjectToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // A value of another type makes so null, so reading myObject throws and the
                    // catch returns null instead of text.
                    ScrollObject so = value as ScrollObject;
                    Object dataContext = so.myObject;
                    Track track = dataContext as Track;
                    if (track != null)
                        return track.displayName;
                    APRPresentation apr = dataContext as APRPresentation;
                    if (apr != null)
                        return apr.displayName;
                    Procedure procedure = dataContext as Procedure;
                    if (procedure != null)
                        return procedure.myTraduction;
                    Protocol protocol = dataContext as Protocol;
                    if (protocol != null)
                        return protocol.myTraduction;
                    TotalAPR totalAPR = dataContext as TotalAPR;
                    if (totalAPR != null)
                        return totalAPR.gene.myTraduction;
                    // A ScrollObject whose payload is none of the handled types gives empty text,
                    // which is distinct from the null returned on null input or on an error.
                    return "";
                }
                catch (Exception e)
                {
                    Console.WriteLine("ScrollObjectToStringConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                    return null;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
