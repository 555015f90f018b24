/*
 * Static helpers used around the generator code: value conversions between bytes, bools and
 * strings, and XML lookups that read the first element with a given tag and return null instead of
 * throwing.
 */
using System;
using System.Xml;

namespace PlatinumView
{
    public static class GeneratorTools
    {
        /// <summary>
        /// Maps 1, 10 and 100 to 1, 2 and 3; any other input throws.
        /// </summary>
        public static byte getFilmScreensConversion(byte b)
        {
            byte? toReturn = null;

            if (b == 1)
            {
                toReturn = (byte)1;
            }
            else if (b == 10)
            {
                toReturn = (byte)2;
            }
            else if (b == 100)
            {
                toReturn = (byte)3;
            }

            if(toReturn == null)
            {
                throw new Exception("error converting filmScreens!");
            }

            return (byte)toReturn;
        }

        public static byte ToInt(bool b)
        {
            byte toReturn = 0;
            if (b)
            {
                toReturn = 1;
            }
            return toReturn;
        }

        /// <summary>
        /// Each byte becomes the char with the same code, so values above 127 give Latin-1
        /// characters; length must not exceed msg.Length.
        /// </summary>
        public static string toString(byte[] msg, int length)
        {
            String result = "";
            for (int i = 0; i < length; ++i)
            {
                char cint = (char)msg[i];
                result = result + cint;
            }
            return result;
        }

        /// <summary>
        /// Reads the first element with this tag; a missing tag, non-numeric text or a value
        /// outside 0 to 65535 all give null.
        /// </summary>
        public static ushort? getXMLUShortParameter(string balise, XmlDocument xmlDoc)
        {
            ushort? port = null;
            try
            {
                XmlNodeList portDocument = xmlDoc.GetElementsByTagName(balise);
                String sPort = portDocument[0].InnerXml;
                port = Convert.ToUInt16(sPort);
            }
            catch (Exception)
            {
                //Do nothing.
            }
            return port;
        }

        /// <summary>
        /// InnerXml keeps any child markup and entity escapes; an absent tag gives null.
        /// </summary>
        public static String getXMLStringParameter(string balise, XmlDocument xmlDoc)
        {
            String port = null;
            try
            {
                XmlNodeList portDocument = xmlDoc.GetElementsByTagName(balise);
                port = portDocument[0].InnerXml;
            }
            catch (Exception)
            {
                //Do nothing.
            }
            return port;
        }

        /// <summary>
        /// Convert.ToBoolean accepts True or False in any letter case; other text or an absent tag
        /// gives null.
        /// </summary>
        public static bool? getXMLBoolParameter(string balise, XmlDocument xmlDoc)
        {
            bool? port = null;
            try
            {
                XmlNodeList portDocument = xmlDoc.GetElementsByTagName(balise);
                String sPort = portDocument[0].InnerXml;
                port = Convert.ToBoolean(sPort);
            }
            catch (Exception)
            {
                //Do nothing.
            }
            return port;
        }
    }
}
