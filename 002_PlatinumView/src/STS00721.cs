using System;
using System.Runtime.InteropServices;

namespace PlatinumView
{
    /// <summary>
    /// Inputs of the Synthesy joysticks board as filled by readInputStatus: the 16 buttons
    /// (active low) and the raw ADC value of each axis (0..1023).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class InputTDC
    {
        public ushort buts_Dinp;
        public uint J1x_TableLong;
        public uint J1y_TableLat;
        public uint J2x_TableLongTilt;
        public uint J2y_TableHeight;
        public uint J3x_ArmLong;
        public uint J3y_Sid;
        public uint J3z_Oblique;
        public uint J4_X;
        public uint J4_Y;
    }

    /// <summary>
    /// Outputs of the Synthesy joysticks board written by writeOutputStatus
    /// (uc_Dout3: bit 0 buzzer, bit 1 amplifier).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class OutputTDC
    {
        public byte uc_Dout1;
        public byte uc_Dout2;
        public byte uc_Dout3;

        public OutputTDC()
        {
        }

        public OutputTDC(OutputTDC toCopy)
        {
            uc_Dout1 = toCopy.uc_Dout1;
            uc_Dout2 = toCopy.uc_Dout2;
            uc_Dout3 = toCopy.uc_Dout3;
        }
    }

    /// <summary>
    /// Firmware information of the Synthesy joysticks board, filled by readFirmwareInformation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class InformationTDC
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string version;
    }

    /// <summary>
    /// Entry points of the Synthesy joysticks board driver (STS00721.dll, Windows only).
    /// </summary>
    public static class STS00721
    {
        [DllImport("STS00721.dll")]
        public static extern ushort InitDll();
        [DllImport("STS00721.dll")]
        public static extern int openCOM(int comPort);
        [DllImport("STS00721.dll")]
        public static extern int clearCOM();
        [DllImport("STS00721.dll")]
        public static extern int closeCOM();
        [DllImport("STS00721.dll")]
        public static extern int readInputStatus(IntPtr inputs);
        [DllImport("STS00721.dll")]
        public static extern int writeOutputStatus(IntPtr outputs);
        [DllImport("STS00721.dll")]
        public static extern int readFirmwareInformation(IntPtr information);
    }

    /// <summary>
    /// Same entry points in the test build of the driver (STS00721_Test.dll), used by the parasite test.
    /// </summary>
    public static class STS00721_Test
    {
        [DllImport("STS00721_Test.dll")]
        public static extern ushort InitDll();
        [DllImport("STS00721_Test.dll")]
        public static extern int openCOM(int comPort);
        [DllImport("STS00721_Test.dll")]
        public static extern int clearCOM();
        [DllImport("STS00721_Test.dll")]
        public static extern int closeCOM();
        [DllImport("STS00721_Test.dll")]
        public static extern int readInputStatus(IntPtr inputs);
        [DllImport("STS00721_Test.dll")]
        public static extern int readFirmwareInformation(IntPtr information);
    }
}
