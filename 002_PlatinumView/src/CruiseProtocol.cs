using System;
using System.Collections.Generic;
using System.Linq;
using PlatinumView;

namespace PlatinumView
{
    //support class used for the creation of packets used for the Cruise connexion, for CS500.200
    // Here, small letters are always for the first 8 bytes of the packets
    public static class CruiseProtocol
    {
        /* Packet Header */
        public static LinkedList<byte> getPacketHeader(ushort group, ushort cmd, bool twoWay, bool set, bool query)
        {
            // Byte layout: group, command, flags byte, query byte. Convert.ToByte throws
            // OverflowException if the group or command is above 255.
            LinkedList<byte> cmdLinked = new LinkedList<byte>();
            //group
            cmdLinked.AddLast(Convert.ToByte(group));

            //cmd
            cmdLinked.AddLast(Convert.ToByte(cmd));

            //2-way + set/get + ACK/NAK
            string farLeft = TableTools.getFormatedString(Convert.ToByte(twoWay), 4);
            //will be set or get
            byte right = 0x02;
            //set
            if (set == true) right = 0x01;
            // The high nibble holds the two-way flag and the low nibble holds 1 for set or 2 for
            // get. Example: two-way set gives "0001" + "0001" = 0x11.
            string rightStrg = TableTools.getFormatedString(right, 4);
            string code = farLeft + rightStrg;
            // Parses the 8-character binary string back into one byte. This assumes the formatted
            // strings are exactly 4 characters each.
            byte codeByte = Convert.ToByte(code, 2);
            cmdLinked.AddLast(codeByte);

            //0x10
            if (query == true) cmdLinked.AddLast(0x10);
            //0x20
            else cmdLinked.AddLast(0x20);
            // Only the 4-byte header prefix is returned here. finalizePacket must run afterwards
            // to add size, ID, padding and data.
            return cmdLinked;
        }

        /* End of every Cruise packet generation */
        public static void finalizePacket(ref LinkedList<byte> cmd, ushort id, LinkedList<byte> data)
        {
            //Setting the packet data size
            uint dataSize = Convert.ToUInt32(data.Count());
            // The data size comes right after the 4-byte prefix, so receivers read it at offset 4
            // (see getMessageData). The fill calls must stay in this order.
            TableTools.fill(ref cmd, dataSize);

            //Setting the packet message ID
            TableTools.fill(ref cmd, id);

            //Filling trailing 6-bytes of the header 
            for (int i = 0; i < 6; i++) cmd.AddLast(0x0);

            //Adding the final packet data           
            cmd = new LinkedList<byte>(cmd.Concat(data));
        }

        //Function taking into argument an array of bytes, and returning what should be the ID of the message, following the Cruise protocol. Needed when receiving ACK/NAK messages
        //DO NOT USE IF THE PACKET IS NOT AN ACK/NAK TO UR SENT MESSAGE
        public static ushort getMessageID(LinkedList<byte> original)
        {
            //All right, here we are deducing the corresponding ID of the packet, by obtaining the last two bytes and construct the corresponding in decimal, using Cruise protocol
            byte lastbyte = original.ElementAt(9);
            // The ID is read little-endian from bytes 8 and 9. This only lines up when the size
            // field written before it takes 4 bytes. Example: byte 8 = 0x34 and byte 9 = 0x12 give
            // 0x1234.
            byte previous = original.ElementAt(8);
            // This cannot overflow, because 255 + 255 * 256 = 65535 fits in a ushort.
            ushort id = Convert.ToUInt16(previous + lastbyte * 256);
            return id;
        }

        //From a message, returns the native data at its end
        public static LinkedList<byte> getMessageData(LinkedList<byte> original)
        {
            //Getting the number of bytes of the data
            uint numberBytes = TableTools.getUIntFrom(original, 4);

            // The data starts at offset 16: 4 prefix bytes, 4 size bytes, 2 ID bytes and 6 padding
            // bytes. A size field larger than the real payload makes ElementAt throw.
            LinkedList<byte> toReturn = new LinkedList<byte>();
            //The data is contained from position 16 to 16 + numberBytes - 1;
            for (int i = 0; i < numberBytes; i++)
            {
                // ElementAt walks the linked list from the start on every call, so this loop takes
                // quadratic time on large payloads.
                toReturn.AddLast(original.ElementAt(16 + i));
            }
            return toReturn;

        }

        //Gets the packet of data associated to a BELVEVEX acknowledge answer to a message
        public static LinkedList<byte> getAck(ushort group, ushort command, ushort id)
        {
            //The data part of an acknolwledgement packet is always 0
            LinkedList<byte> header = getPacketHeader(group, command, true, true, false);
            // An ack always carries exactly one data byte, 0, and the same ID as the message it
            // answers.
            LinkedList<byte> data = new LinkedList<byte>();
            data.AddLast(0x00);
            finalizePacket(ref header, id, data);
            return header;
        }

        //Returns the failure string corresponding to the code in argument, from the BELVEVEX message
        public static string getFailureTranslation(byte code)
        {
            // Pads the code to 8 binary digits so that Substring always sees a fixed width.
            string word = Convert.ToString(code, 2);
            while (word.Count() < 8)
            {
                word = "0" + word;
            }
            // Takes bits 3 to 0 of the code, counting from bit 7 on the left, and drops the top
            // four bits. Example: 0x8F becomes "10001111", then "1111", which
            // is 15 and gives the generic message.
            string rn = word.Substring(4, 4);
            byte condition = Convert.ToByte(rn, 2);

            switch (condition)
            {
                //ROI too large
                case 0x2:
                    return "ROI is too large";
                //Tom/Dyn exposure conditions
                case 0x4:
                    return "Workstation received incorrect refresh during exposure";
                //Dyn exposure conditions
                case 0x3:
                    return "Workstation received incorrect FPS / sensor area / binning size combination";
                //geniric invalid parameter
                case 0x1:
                    return "Workstation received invalid parameters";
                //irradiation not ready
                case 0x0:
                    return "Workstation is not ready";
                //generic error
                default:
                    return "Workstation encountered an error";
            }
        }

        //Returns the status code corresponding to the given value, in bits; as translated in the enumeration in constants
        public static byte getStatusCode(byte status)
        {
            switch (status)
            {
                case 0x0:
                    return StatusCodes.Success;
                case 0x40:
                    return StatusCodes.Warning;
                default:
                    //All other cases, really different tests are not currently implemented.
                    if (status >= 0x80) return StatusCodes.GenericFailure;
                    // Values from 0x01 to 0x7F other than 0x40 are reported as Unknown. Any value
                    // of 0x80 or more is reported as a generic failure.
                    return StatusCodes.Unknown;
            }
        }

        //Common group, where all constants reside
        public static class Groups
        {
            public const ushort Init = 0x1;
            public const ushort ExaminationConditions = 0x2;
            public const ushort ExposureConditions = 0x3;
            public const ushort ExposureInformationDuringExposure = 0x4;
            public const ushort ExposureInformationAfterExposure = 0x5;
            public const ushort ExclusiveControl = 0x6;
            public const ushort ImageSend = 0x7;
            public const ushort CalibrationQualityControl = 0x8;
            public const ushort OverwrapInformation = 0x9;
            public const ushort ShutdownInformation = 0xa;
        }
        //group 1
        public static class Init
        {
            public const ushort GetPlatinumViewRevision = 0x1;
            public const ushort SetCanonWorkstationRevision = 0x2;
            public const ushort GetStatus = 0x3;
        }
        //group 2
        public static class ExaminationConditions
        {
            public const ushort ExamStarted = 0x1;
            public const ushort ExamEnded = 0x2;
            public const ushort ExamInformation = 0x3;
        }
        //group 3
        public static class ExposureConditions
        {
            public const ushort SetDynamicExposureConditions = 0x1;
            public const ushort SetTomosynthesisConditions = 0x2;
            public const ushort SetStaticExposureConditions = 0x3;
            public const ushort SetNullExposureConditions = 0x4;
            public const ushort SetStitchingTomographyConditions = 0x9;
            /// <summary>
            /// Unlike the hex constants around it, this one and the next are written in decimal: 10
            /// is 0xA and 11 is 0xB.
            /// </summary>
            public const ushort SetCollimatorInformation = 10; //parameters in cm
            public const ushort SetDoseMode = 11;
            public const ushort DynamicExposureConditionsChanged = 0x5;
            public const ushort TomosynthesisConditionsChanged = 0x6;
            public const ushort StaticExposureConditionsChanged = 0x7;
            public const ushort StitchingTomographyConditionsChanged = 0x8;
        }
        //group 4
        public static class ExposureInformationDuringExposure
        {
            public const ushort DynamicExposureInformation = 0x1;
            public const ushort TomosynthesisInformation = 0x2;
        }
        //group 5
        public static class ExposureInformationAfterExposure
        {
            public const ushort PostDynamicExposureInformation = 0x1;
            public const ushort PostTomosynthesisInformation = 0x2;
            public const ushort PostStaticExposureInformation = 0x3;
            public const ushort PostStitchingTomographyInformation = 0x4;
        }
        //group 6
        public static class ExclusiveControl
        {
            public const ushort SetLockUnlock = 0x1;
        }
        //Lock commands, contained in group 6
        public static class LockCommands
        {
            /// <summary>
            /// Most enumerated option values sit in the high nibble, in steps of 0x10, leaving the
            /// low nibble at zero.
            /// </summary>
            public const ushort locked = 0x0;
            public const ushort unlocked = 0x10;
        }
        //group 7
        public static class ImageSend
        {
            public const ushort StaticImageAcquisition = 0x1;
        }
        //group 8
        public static class CalibrationQualityControl
        {
            public const ushort CalibrationStarted = 0x1;
            public const ushort CalibrationEnded = 0x2;
        }
        //group 9
        public static class OverwrapInformation
        {
            public const ushort SetOverwrapInformation = 0x1;
            public const ushort SetOverwrapVisibility = 0x2;
        }
        //Overwrap visibility codes, enumerated in overwrap SetVisibility command
        public static class OverwrapVisibility
        {
            public const ushort hideBoth = 0x0;
            public const ushort displayUI1 = 0x1;
            public const ushort displayUI2 = 0x2;
            public const ushort displayBoth = 0x3;
        }
        //group 10
        public static class ShutdownInformation
        {
            public const ushort ShutdownStarted = 0x1;
        }

        //Code used to acknowledge a failure ack from workstation
        public static class FailureCodes
        {
            public const byte NotReady = 0;
            public const byte InvalidParameter = 1;
            public const byte ADC_ROI_tooLarge = 2;
            public const byte illegalCombination = 3;
            public const byte D_Ready_Timeout = 4;
            //used for a condition 0xF, representing a generic failure of the system
            public const byte Generic = 15;
        }

        //The close interface status code; as defined in enumeration Nack Reason Code.
        //Several bytes have swapped values for simplicity's sake
        //They also represent the different status codes
        public static class StatusCodes
        {
            //success
            public const byte Success = 0;

            //generic failures
            public const byte GenericFailure = 0x8F;

            //warning from workstation
            public const byte Warning = 0x40;

            //unknown; codes not currently handled by AEC
            public const byte Unknown = 0xFF;
        }

        //Used in exposure conditions terminology.
        //Define how the AECs want the workstation to behave concerning ADC
        public static class ADC_type
        {
            public const ushort on = 0x0;
            public const ushort off = 0x10;
        }

        //at the aec-workstation level, determines the person size
        public static class BodySize
        {
            public const byte VeryLarge = 0x0;
            public const byte Large = 0x10;
            public const byte Middle = 0x20;
            public const byte Small = 0x30;
            public const byte VerySmall = 0x40;
            public const byte Pediatric = 0x50;
            public const byte InvalidValue = 0xF0;
        }

        //at the aec-workstation level, determines the patient sex, and values will be used in the near future
        public static class PatientSex
        {
            public const byte Male = 0x0;
            public const byte Female = 0x10;
            public const byte Unknown = 0x20;
        }

        //at the aec-workstation level, determines the Position, to apply grid or not
        public static class PositionType
        {
            public const byte Stand = 0x0;
            public const byte Table = 0x10;
            public const byte Cassette = 0x20;
            public const byte Universal = 0x30;
        }

        //How the image will be stored on the workstation
        public static class SaveMode
        {
            public const byte Temp = 0x0;
            public const byte Database = 0x10;
        }

        //Grid information on the workstation
        public static class GridInformation
        {
            public const byte NoGrid = 0x0;
            public const byte Grid1 = 0x10;
            public const byte Grid2 = 0x20;
            public const byte Grid3 = 0x30;
            public const byte Grid4 = 0x40;
            public const byte Grid5 = 0x50;
            public const byte Grid6 = 0x60;
            public const byte Grid7 = 0x70;
            public const byte Grid8 = 0x80;
            public const byte Grid9 = 0x90;
            public const byte Grid10 = 0xA0;
            public const byte Grid11 = 0xB0;
            public const byte Grid12 = 0xC0;
            public const byte Grid13 = 0xD0;
            public const byte Grid14 = 0xE0;
            public const byte Error = 0xF0;
        }

        //The four uses of the Rt05 detector (two uses in one)
        //ADC region of interest
        public static class ADC_ROI
        {
            public const byte inch_14 = 0x10;
            public const byte inch_12 = 0x20;
            public const byte inch_10 = 0x30;
            public const byte inch_8 = 0x40;
            public const byte inch_6 = 0x50;
            public const byte inch_4 = 0x60;
            public const byte inch_2 = 0x70;
            public const byte inch_1 = 0x80;
            public const byte Auto = 0xF0;
        }

        //The radiation setting
        public static class RadiationSetting
        {
            public const ushort lowDose = 0x0;
            public const ushort highDose = 0x10;
        }

        //Tube dose modes
        public static class DoseMode
        {
            public const byte Low = 0x0;
            public const byte Middle = 0x10;
            public const byte High = 0x20;
            public const byte VeryHigh = 0x30;
        }

        //Sensor area of the Rt05 detector
        public static class SensorArea
        {
            public const byte Full = 0x0;
            public const byte inch_14 = 0x10;
            public const byte inch_12 = 0x20;
            public const byte inch_9 = 0x30;
        }

        //binning of the Rt05 detector
        public static class BinningSize
        {
            public const byte _1x1 = 0x0;
            public const byte _2x2 = 0x10;
        }

        //rotation of the Rt05 detector to apply to pictures
        public static class DetectorRotateAngle
        {
            public const ushort degrees0 = 0x0;
            public const ushort degrees90 = 0x10;
        }

        //Trigger channel, in direct relation with the workstation
        public static class TriggerChannels
        {
            public const byte Static = 0x1;
            public const byte Fluoroscopy = 0x3;
            public const byte Cine = 0x4;
        }

        //State of system, for GetStatus answer
        public static class SystemStates
        {
            public const byte Ready = 0x0;
            public const byte Busy = 0x10;
            public const byte Stopped = 0x20;
        }

        //Sizes of the XD fields
        public static class DataSizes
        {
            /// <summary>
            /// Byte widths of each field type on the wire. The string sizes are four times their
            /// nominal character counts.
            /// </summary>
            public const int XD_STRING_16 = 64;
            public const int XD_STRING_64 = 256;
            public const int XD_STRING_256 = 1024;
            public const int XD_STRING_1024 = 4096;
            public const int XD_DATE = 8;
            public const int XD_BYTE = 1;
            public const int XD_DECIMAL = 4; //sign.value or sign+value
            public const int XD_SDECIMAL = 4; //sign+value
            public const int XD_SHORT = 2;
            public const int XD_SSHORT = 2; //+ - (2000)
            public const int XD_INT = 4;
            public const int XD_SINT = 4; //+ - (2000)
            public const int XD_LONG = 8;
        }

        // Stiching commands used in command 0x20 in WS on BELVEVEX exam. There is command changed from 0x01 to 0x20.
        public static class StitchingCommands
        {
            /// <summary>
            /// These values are above 255, so they cannot pass through the single-byte
            /// Convert.ToByte used for commands in getPacketHeader.
            /// </summary>
            public const ushort currentStep = 0x7D1;
            public const ushort nextStep = 0x7D2;
            public const ushort restartExam = 0x7DB;
            public const ushort cancelExam = 0x7E5;
        }
    }
}
