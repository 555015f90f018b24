using NAudio.Mixer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml;

namespace PlatinumView
{
    /// <summary>
    /// Mover status codes (BELVEVEXProtocol.GetMoverStatus) that getMoverStatusAnswer maps to
    /// answers. The names do not tell what the codes mean: 3 is calibration, 4 radio.
    /// </summary>
    public enum MotorStatus : ushort
    {
        TO_ZERO_POINT = 0,
        FREE = 1,
        WAIT_JOY = 3,
        STOPPING = 4,
        BRAKING = 5,
        TO_POS = 6,
        TO_VEL = 7,
        MOVE_JOYSTICK = 8,
        STOPPING_REVERSE_LIMIT = 9,
        STOPPING_FORWARD_LIMIT = 10
    }

    /// <summary>
    /// Helpers for encoding, decoding and formatting table packets. Multi-byte writers and readers
    /// differ in byte order, so check each one before pairing a writer with a reader.
    /// </summary>
    public static class TableTools
    {
        /// <summary>
        /// Polls the active UDP listeners every 100 ms until none matches ip and port. After 3 s it
        /// logs and returns anyway, so callers cannot assume the port is free when this returns.
        /// </summary>
        public static void waitForSocketReleased(String ip, UInt16? port)
        {
            try
            {
                var isRunning = true;
                DateTime startTime = DateTime.Now;
                while (isRunning)
                {
                     IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                     IPEndPoint[] points = ipGlobalProperties.GetActiveUdpListeners();
            

                    isRunning = false;
                    foreach (IPEndPoint pt in points)
                    {
                        // A null port converts to 0, so a null port only matches a listener on
                        // port 0. The address is compared as text, so ip must be written exactly
                        // as IPAddress.ToString() writes it.
                        if (!pt.Address.ToString().Equals(ip) || pt.Port != Convert.ToInt32(port))
                            continue;
                        isRunning = true;
                        break;
                    }
                    if (isRunning) {
                        if (DateTime.Now.Subtract(startTime).TotalSeconds > 3)
                        {
                            Logs.Instance.addLogEntry("Unable to release IPEndoint after 3s! - " + ip + ":" + port, 1);
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged and never rethrown, so callers always carry on as if
                // the wait ended.
                Logs.Instance.addLogEntry("Unable to release IPEndoint - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }
        /// <summary>
        /// Retourne le paramètre XML balise sous forme de UInt16. Retourne null si le paramètre n'a pas été trouvé, ou que sa valeur est indéfinie
        /// </summary>
        /// <param name="balise"></param>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public static UInt16? getXMLUShortParameter(String balise, XmlDocument xmlDoc)
        {
            // Stays null when the tag is absent, the value is empty or not numeric, or the value
            // falls outside 0..65535.
            UInt16? toReturn = null;
            try
            {
                var elements = xmlDoc.GetElementsByTagName(balise);
                // Only the first element with this tag is read. InnerXml keeps any child markup,
                // and that markup then makes the conversion fail.
                String toParse = elements[0].InnerXml;
                toReturn = Convert.ToUInt16(toParse);
                
            }
            catch (Exception)
            {
                //Pas de soucis, ce paramètre est peut-être juste nouveau
            }
            return toReturn;


        }
        /// <summary>
        /// Writes nbBytes bytes of data in two's complement, most significant byte first, starting
        /// at startIndex. For example, -5 on 2 bytes writes FF FB. msg must have room for
        /// startIndex + nbBytes bytes.
        /// </summary>
        public static void fill(ref byte[] msg, int startIndex, int data, UInt16 nbBytes)
        {
            int i = startIndex;
            foreach (byte b in toSignedBytes(data, nbBytes))
            {
                msg[i] = b;
                i++;
            }
        }
        /// <summary>
        /// Remplit la liste de 4 octets donnés par data
        /// </summary>
        /// <param name="list"></param>
        /// <param name="data"></param>
        public static void fill(ref LinkedList<byte> list, UInt32 data)
        {
            // Appends the value least significant byte first. For example, 0x12345678 appends 78
            // 56 34 12, which is the order getUIntFrom reads back.
            var binary = Convert.ToString(data, 2);
            while (binary.Count() < 32)
                binary = "0" + binary;
            var converte = binary.Substring(24, 8);
            list.AddLast(Convert.ToByte(converte, 2));
            converte = binary.Substring(16, 8);
            list.AddLast(Convert.ToByte(converte, 2));
            converte = binary.Substring(8, 8);
            list.AddLast(Convert.ToByte(converte, 2));
            converte = binary.Substring(0, 8);

            list.AddLast(Convert.ToByte(converte, 2));
        }
        /// <summary>
        /// Remplit la liste de deux octets donnés par data
        /// </summary>
        /// <param name="list"></param>
        /// <param name="data"></param>
        public static void fill(ref LinkedList<byte> list, UInt16 data)
        {
            // Appends the low byte and then the high byte. For example, 0x1234 appends 34 12,
            // which matches getUShortFrom.
            var binary = Convert.ToString(data, 2);
            while (binary.Count() < 16)
                binary = "0" + binary;
            var converte = binary.Substring(8, 8);
            list.AddLast(Convert.ToByte(converte, 2));
            converte = binary.Substring(0, 8);

            list.AddLast(Convert.ToByte(converte, 2));

        }







        /// <summary>
        /// Retourne un entier sur 4 octets de la liste par rapport à l'index du premier octet
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static UInt32 getUIntFrom(LinkedList<byte> data, int startIndex)
        {
            byte b1 = data.ElementAt<byte>(startIndex);
            byte b2 = data.ElementAt<byte>(startIndex + 1);
            byte b3 = data.ElementAt<byte>(startIndex + 2);
            byte b4 = data.ElementAt<byte>(startIndex + 3);

            // Reads little endian, so bytes 78 56 34 12 give 0x12345678. The list must hold at
            // least startIndex + 4 bytes.
            UInt32 toReturn = Convert.ToUInt32(b1 + b2 * Math.Pow(2, 8) + b3 * Math.Pow(2, 16) + b4 * Math.Pow(2, 24));
            return toReturn;
        }
        /// <summary>
        /// Retourne un entier sur 2 octets de la liste par rapport à l'index du premier octet
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static UInt16 getUShortFrom(LinkedList<byte> data, int startIndex)
        {

            byte b1 = data.ElementAt<byte>(startIndex);
            byte b2 = data.ElementAt<byte>(startIndex + 1);

            // Reads little endian, so bytes 34 12 give 0x1234.
            UInt16 toReturn = Convert.ToUInt16(b1 + b2 * Math.Pow(2, 8));
            return toReturn;
        }
        /// <summary>
        /// Convertit un ensemble d'octet à partir d'un endex en string de longueur fixe
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="stringLength"></param>
        /// <returns></returns>
        public static String getFrom(LinkedList<byte> data, int startIndex, int stringLength)
        {

            String stringReturn = "";
            bool isEmptyString = true;
            // Zero bytes are skipped rather than ending the string, so zeros inside the field are
            // dropped as well. If every byte is zero, the result is null instead of an empty
            // string.
            for (int i = 0; i < stringLength; i++)
            {
                byte q1 = data.ElementAt<byte>(startIndex + i);
                if (q1 != 0)
                {
                    isEmptyString = false;
                    stringReturn += Convert.ToChar(q1);
                }
            }
            if (isEmptyString)
                stringReturn = null;

            return stringReturn;


        }
        /// <summary>
        /// Convertit un ensemble d'octets a partir d'un index en string, jusqu'à trouver un octet qui contient le ';'
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static String getCommaEndedStringFrom(LinkedList<byte> data, int startIndex)
        {

            String stringReturn = "";
            // The ';' itself is not included. If no ';' follows startIndex, every remaining byte
            // is returned.
            for (int i = startIndex; i < data.Count<byte>(); i++)
            {
                byte q1 = data.ElementAt<byte>(i);
                char c = Convert.ToChar(q1);
                if (c == ';')
                    return stringReturn;

                stringReturn += c;

            }
            return stringReturn;
        }


        public static EndPoint getEndPointFrom(String ip, UInt16? port)
        {
            // A null port becomes port 0. IPAddress.Parse throws on text that is not an address.
            IPEndPoint toReturn = new IPEndPoint(IPAddress.Parse(ip), Convert.ToInt32(port));

            return toReturn;
        }


        /// <summary>
        /// Packet layout: byte 0 must be 0x37, and byte 1 gives the number of bytes that follow.
        /// Those bytes are read as (axis, value) pairs.
        /// </summary>
        public static Boolean areJoysticksReleased(byte[] jogCommand)
        {
            Boolean toReturn = true;
            if (jogCommand[0] != 0x37) throw new Exception("Not a joystick packet!");
            int count = jogCommand[1];
            for (int i = 2; i < count + 2; i++)
            {
                ushort axe = jogCommand[i];
                // The loop counter advances twice per pass, once here and once in the for header,
                // so each pass consumes one pair.
                i++;
                // Axis 0x17 counts as released when its value is 0x1F. Every other axis counts as
                // released only when its value is 0x00.
                if (axe == 0x17)
                {

                    if (jogCommand[i] != 0x1F)
                        return false;
                }
                else
                {
                    if (jogCommand[i] != 0x00)
                        return false;

                }

            }

            return toReturn;
        }
        /// <summary>
        /// Converti une commande contenant les informations de contrôle du mouvement, en string pour affichage en mode debug
        /// </summary>
        /// <param name="toConvert"></param>
        /// <returns></returns>
        public static String ToDataString(byte[] toConvert)
        {


            // The array must hold at least 7 bytes. Bytes 4 to 6 are printed from highest index to
            // lowest.
            String toReturn = "V" + toConvert[2] + "R" + toConvert[3] + " - " + toConvert[6] + "_" + toConvert[5] + "_" + toConvert[4];
            return toReturn;
        }
        /// <summary>
        /// Converti un ensemble d'bytes en une longue string ou les bytes ont été traduits en double, et collés entre eux
        /// </summary>
        /// <param name="toConvert"></param>
        /// <returns></returns>
        public static String ToAssembledBinaryString(byte[] toConvert)
        {

            String toReturn = "";
            for (int i = 0; i < toConvert.Count(); i++)
            {
                String converted = Convert.ToString(toConvert[i], 2);
                // Each byte is left-padded to 8 bits so byte boundaries stay at fixed 8-character
                // offsets.
                while (converted.Count() < 8)
                    converted = "0" + converted;
                toReturn += converted;
            }

            return toReturn;
        }
        public static String ToBinaryString(byte toConvert)
        {
            String toReturn = Convert.ToString(toConvert, 2);

            while (toReturn.Count() < 8)
                toReturn = "0" + toReturn;
            return toReturn;
        }


        /// <summary>
        /// Retourne la réponse statut associé au motor en statut donné en paramètre
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static int getMoverStatusAnswer(ushort? status)
        {
            // A missing status and any status not listed below both answer 01.
            if (!status.HasValue)
                return 01;

            MotorStatus toParse = (MotorStatus)status.Value;
            switch (toParse)
            {
                case MotorStatus.BRAKING: return 08;
                case MotorStatus.STOPPING: return 03;
                case MotorStatus.TO_POS: return 09;
                case MotorStatus.TO_VEL: return 10;
                // TO_ZERO_POINT and FREE share answer 13, so a reader of the answer cannot tell
                // them apart.
                case MotorStatus.TO_ZERO_POINT: return 13;
                case MotorStatus.WAIT_JOY: return 30;
                case MotorStatus.FREE: return 13;
                case MotorStatus.MOVE_JOYSTICK: return 20;
                case MotorStatus.STOPPING_REVERSE_LIMIT: return 68;
                case MotorStatus.STOPPING_FORWARD_LIMIT: return 73;
            }
            return 01;

        }
        /// <summary>
        /// Retourne le paramètre XML balise sous forme de string. Retourne null si le paramètre n'a pas été trouvé, ou que sa valeur est indéfinie
        /// </summary>
        /// <param name="balise"></param>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public static String getXMLStringParameter(String balise, XmlDocument xmlDoc)
        {
            String toReturn = null;

            try
            {
                var elements = xmlDoc.GetElementsByTagName(balise);
                toReturn = elements[0].InnerXml;
                
            }
            catch (Exception)
            {
                //Pas de soucis, ce paramètre est peut-être juste nouveau
            }
            return toReturn;


        }

        /// <summary>
        /// Retourne le paramètre XML balise sous forme de booléen. Retourne null si le paramètre n'a pas été trouvé, ou que sa valeur est indéfinie
        /// </summary>
        /// <param name="balise"></param>
        /// <param name="xmlDocument"></param>
        /// <returns></returns>
        public static Boolean? getXMLBoolParameter(String balise, XmlDocument xmlDoc)
        {
            Boolean? toReturn = null;
            try
            {
                var elements = xmlDoc.GetElementsByTagName(balise);
                String toParse = elements[0].InnerXml;
                // Convert.ToBoolean accepts only "True" or "False", ignoring case. Anything else
                // leaves the result null.
                toReturn = Convert.ToBoolean(toParse);
                
            }
            catch (Exception)
            {
                //Pas de soucis, ce paramètre est peut-être juste nouveau
            }
            return toReturn;


        }
        /// <summary>
        /// Retourn l'inversion I-0 d'un string binaire de 8 bits. 
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static String binaryInversion(String original)
        {
            String toReturn = "";
            String current = "";
            for (int i = 0; i < original.Length; i++)
            {
                current = original.Substring(i, 1);
                // Only "0" becomes "1"; any other character becomes "0". The input is therefore
                // expected to contain only binary digits.
                if (current.Equals("0"))
                {
                    current = "1";
                }
                else
                {
                    current = "0";
                }
                toReturn += current;
            }
            return toReturn;

        }
        /// <summary>
        /// Retourne la valeur numérique d'un booléen (True = 0; False ='1')
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static byte ToInt(Boolean b) {

            // This mapping is inverted: true gives 0 and false gives 1.
            return b ? (byte)0 : (byte)1;
        }

        public static double getSIDValue(double focale, double incidence)
        {


            // incidence is in radians. For example, focale 1000 with incidence π/3 has cosine 0.5
            // and gives 2000; incidence 0 gives 1000.
            double cosine = Math.Cos(incidence);
            double sid = focale / cosine;
            // Math.Round uses banker's rounding by default, so an exact .5 rounds to the even
            // integer.
            sid = Math.Round(sid);
            // Abs keeps the result positive when the cosine is negative (angles beyond π/2).
            double index = Math.Abs(sid);
            return index;

        }
        /// <summary>
        /// Converti un tableau de bytes en String
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static String toString(byte[] msg, int length)
        {
            String st = "";

            // Each byte is followed by '-', so {1,2} gives "1-2-". A null msg gives an empty
            // string, and length must not exceed msg.Length.
            if (msg != null)
                for (int i = 0; i < length; i++)
                {
                    int b = msg[i];
                    st += b.ToString();
                    st += "-";
                }

            return st;
        }
        /// <summary>
        /// Converti une string en tableau de bytes
        /// </summary>
        /// <param name="toconvert"></param>
        /// <returns></returns>
        public static byte[] toBytes(String toconvert)
        {
            var c = new byte[toconvert.Count()];
            for (int i = 0; i < toconvert.Count(); i++)
            {
                // Each character becomes its code. A character above 255 makes Convert.ToByte
                // throw.
                c[i] = Convert.ToByte(toconvert[i]);
            }
            return c;

        }
        /// <summary>
        /// Convertit une string binaire récupérée sous forme de byte récupéré dans une position FLOTTANTE en sbyte
        /// </summary>
        /// <param name="binaryString"></param>
        /// <returns></returns>
        public static sbyte toParsedSignedByte(String binaryString)
        {
            // After padding to 8 bits, a leading 1 is read as the sign bit. For example,
            // "11111111" gives -1 and "101" gives 5.
            if (binaryString.Count() <= 8)
            {
                while (binaryString.Count() < 8)
                    binaryString = "0" + binaryString;
                return Convert.ToSByte(binaryString, 2);
            }
            throw new Exception("Unable to convert " + binaryString + " on 1 byte!");
        }

        /// <summary>
        /// Convertit une string binaire récupérée sous forme de byte récupéré dans une position FLOTTANTE en byte
        /// </summary>
        /// <param name="binaryString"></param>
        /// <returns></returns>
        public static byte toParsedByte(String binaryString)
        {
            if (binaryString.Count() <= 8)
            {
                while (binaryString.Count() < 8)
                    binaryString = "0" + binaryString;
                return Convert.ToByte(binaryString, 2);
            }
            throw new Exception("Unable to convert " + binaryString + " on 1 byte!");
        }


        /// <summary>
        /// Converti un int en liste de bytes sur 3 octets pour le répertoire de position
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static byte[] toSignedBytes(Int32 val)
        {


            // Position values use 3 bytes, so they must lie between -8388608 and 8388607.
            return toSignedBytes(val, 3);

        }

        /// <summary>
        /// Converti un entier en chaine bytes sur le nombre d'octets donnés en complément à 2
        /// </summary>
        /// <param name="val"></param>
        /// <param name="nbBytes"></param>
        /// <returns></returns>
        public static byte[] toSignedBytes(Int32 val, UInt16 nbBytes)
        {

            byte[] toReturn = new byte[nbBytes];

            String binaryString = "";
            if (val < 0)
            {
                // For negatives, |val| - 1 is padded to nbBytes*8-1 bits, inverted, and prefixed
                // with the sign bit 1. For example, -5 on 1 byte: 4 becomes "0000100", inverted to
                // "1111011", giving "11111011" = 0xFB.
                int com = -val;

                com = com - 1;
                binaryString = Convert.ToString(com, 2);

                while (binaryString.Length < nbBytes * 8 - 1)
                    binaryString = "0" + binaryString;
                String binaryString2 = binaryInversion(binaryString);

                binaryString = "1" + binaryString2;

            }
            else
            {
                binaryString = Convert.ToString(val, 2);

                while (binaryString.Length < nbBytes * 8)
                    binaryString = "0" + binaryString;

            }
            // Bytes are taken most significant first.
            for (int i = 0; i < nbBytes; i++)
            {
                toReturn[i] = Convert.ToByte(binaryString.Substring(i * 8, 8), 2);
            }
            return toReturn;


        }

        /// <summary>
        /// Converti un entier en un octet signé pour le tableau first/last autofocus
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static byte toSignedByte(Int32 val)
        {

            if (val < 0)
            {
                if (val < -128)
                    throw new Exception("Unable to convert " + val + "to signed byte");

                // Convert.ToString gives the 32-bit two's-complement form of a negative, and the
                // low 8 bits are kept. For example, -1 gives 255 and -128 gives 128.
                String binaryString = Convert.ToString(val, 2);

                binaryString = binaryString.Substring(binaryString.Length - 8, 8);
                sbyte q = (Convert.ToSByte(binaryString, 2));
                String t = Convert.ToString((short)q, 2);

                String t2 = t.Substring(t.Length - 8, 8);
                return Convert.ToByte(t2, 2);
            }
            // Accepted range is -128..127. Positive values are returned unchanged.
            if (val > 127)
                throw new Exception("Unable to convert " + val + "to byte");

            return Convert.ToByte(val);


        }


        /// <summary>
        /// Revert un entier transmis en byte sur le réseau en entier pour Java
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static int revertTwosComplement(uint original, ushort nbTotalBytes)
        {
            int bits = nbTotalBytes * 8;
            String res = Convert.ToString(original, 2);

            while (res.Length < bits)
                res = "0" + res;

            // The top bit of the nbTotalBytes*8-bit field is the sign. For example, 0xFB on 1
            // byte: the low 7 bits "1111011" invert to 4, plus 1 gives 5, so the result is -5.
            String firstBit = res.Substring(0, 1);
            int val = 0;
            if (firstBit.Equals("1"))
            {

                String modified = res.Substring(1);
                String inverted = binaryInversion(modified);
                val = Convert.ToInt32(inverted, 2);
                val = val + 1;
                val = Convert.ToInt32((-val));
            }
            else
            {
                val = Convert.ToInt32(original);
            }

            return val;
        }

        public static Int32 toInt32(String data)
        {
            Int32 toReturn = 0;
            uint intValue = Convert.ToUInt32(data, 2);
            // The bit count must be a multiple of 8. For example, "11111110" gives -2.
            toReturn = revertTwosComplement(intValue, Convert.ToUInt16(data.Length / 8));
            return toReturn;
        }
        public static int getImageFlipsData(ImageFlips flips)
        {
            // Bit 0 carries the horizontal flip and bit 1 the vertical flip.
            if (flips.horizontalInversion && flips.verticalInversion)
                return 3;
            if (flips.horizontalInversion && !flips.verticalInversion)
                return 1;
            if (!flips.horizontalInversion && flips.verticalInversion)
                return 2;

            return 0;
        }
        /// <summary>
        /// Retourne la première adresse physique de la machine
        /// </summary>
        /// <returns></returns>
        public static PhysicalAddress GetMacAddress()
        {
            // Returns the first interface that is up, in the order the system lists them. If none
            // is up, returns null.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    return nic.GetPhysicalAddress();
                }
            }
            return null;
        }


        /// <summary>
        /// Convertit une certaine quantité de bytes d'une liste de bytes en entier 32bits signé depuis un index sous forme de string
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="startIndex"></param>
        /// <param name="nbBytes"></param>
        /// <returns></returns>
        public static Int32 toInt32(LinkedList<byte> packet, uint startIndex, uint nbBytes, bool bigEndian)
        {
            byte[] nbBuild = new byte[nbBytes];
            // With bigEndian set, the first packet byte ends up last, in the least significant
            // place of the buffer. Otherwise the first packet byte stays most significant when
            // toInt32(byte[]) reads the buffer.
            if (bigEndian)
            {
                for (int i = Convert.ToInt32(nbBytes )- 1; i >= 0; i--)
                {
                    nbBuild[i] = packet.ElementAt<byte>(Convert.ToInt32(startIndex));
                    startIndex++;
                }
            }
            else
            {
                for (int i = 0; i < nbBytes; i++)
                {
                    nbBuild[i] = packet.ElementAt<byte>(Convert.ToInt32(startIndex));
                    startIndex++;
                }
            }
            return toInt32(nbBuild);
        }
        /// <summary>
        /// Convertit une certaine quantité de bytes d'une liste de bytes en entier 32bits signé depuis un index sous forme de string
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="startIndex"></param>
        /// <param name="nbBytes"></param>
        /// <returns></returns>
        public static Int32 toInt32(LinkedList<byte> packet, uint startIndex, uint nbBytes)
        {
            return toInt32(packet, startIndex, nbBytes, false);

        }

        /// <summary>
        /// Convertit une certaine quantité de bytes d'un tableau de bytes en entier 32bits signé depuis un index sous forme de string
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="startIndex"></param>
        /// <param name="nbBytes"></param>
        /// <returns></returns>
        public static Int32 toInt32(byte[] packet, uint startIndex, uint nbBytes)
        {
            byte[] nbBuild = new byte[nbBytes];
            // The byte order is kept, so packet[startIndex] is the most significant byte.
            for (int i = 0; i < nbBytes; i++)
            {
                nbBuild[i] = packet[Convert.ToInt32(startIndex)];
                startIndex++;
            }

            return toInt32(nbBuild);
        }

        /// <summary>
        /// Convertit un tableau de bytes en entier 32bits signé
        /// </summary>
        /// <param name="bval"></param>
        /// <returns></returns>
        public static Int32 toInt32(byte[] bval)
        {
            Int32 toReturn;
            int startAt = 0;
            var intCount = Convert.ToUInt16(bval.Count());
            String int32Packet = "";


            // Concatenates the bytes most significant first, then reads the sign from the top bit
            // of the whole width. For example, {FF, FE} gives -2 and {00, FE} gives 254. At most 4
            // bytes fit.
            for (int i = startAt; i < intCount; i++)
            {
                var binaryString = Convert.ToString(bval[i], 2);
                while (binaryString.Length < 8)
                    binaryString = "0" + binaryString;
                int32Packet += binaryString;

            }
            uint intValue = Convert.ToUInt32(int32Packet, 2);
            toReturn = revertTwosComplement(intValue, intCount);
            return toReturn;
        }

        /// <summary>
        /// Retourne un byte en tableau en binaire
        /// </summary>
        /// <param name="b"></param>
        /// <param name="stringLength"></param>
        /// <returns></returns>
        public static String getFormatedString(byte b, ushort stringLength)
        {
            // Left-pads to stringLength. A longer binary form is returned unchanged, never cut.
            String toReturn = Convert.ToString(b, 2) as String;

            while (toReturn.Count() < stringLength)
                toReturn = "0" + toReturn;

            return toReturn;
        }


    }
}
