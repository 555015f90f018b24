/*
 * Helpers for a test page that checks mover and generator traffic. Packets are held as byte lists:
 * two leading bytes, then repeated groups, each a code byte followed by its data bytes, and the
 * containsHCode overloads search those groups. The load and unload handlers attach and detach the
 * same set of event handlers on the mover, popup manager, generator simulator and table service.
 * The connect helpers block the calling thread for a fixed wait and then assert the new link
 * state. The base arrays give error and warning packets in that same grouped layout.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
namespace PlatinumView
{
    public partial class MoverTests : Page
    {
        /////////////////////////////////////////////
        //  Attributes
        /////////////////////////////////////////////
        #region Attributes
        #endregion



        /////////////////////////////////////////////
        //  Private functions
        /////////////////////////////////////////////
        #region Private functions
        private static bool containsHCode(LinkedList<byte> list, UInt16 HCodeDataSize, int hcode, UInt16 bitPosition, out int? val)
        {
            // Starts past the two leading bytes and steps one code byte plus HCodeDataSize data
            // bytes, so only code positions are compared. With HCodeDataSize 3 on a getErrorBase
            // packet, i visits 2, 6, 10 and so on up to 26.
            for (int i = 2; i < list.Count(); i = i + HCodeDataSize + 1)
            {
                if (list.ElementAt(i) == hcode)
                {
                    // On a match, the byte right after the code is formatted to 8 characters. The
                    // single character at bitPosition is read and converted to an int.
                    string formatedString = TableTools.getFormatedString(list.ElementAt(i + 1), 8);
                    val = Convert.ToInt32(Convert.ToString(formatedString.ElementAt((int)bitPosition)));
                    return true;
                }
            }
            // When no group matches, val is null and the result is false.
            val = null;
            return false;
        }

        /// <summary>
        /// Same group-by-group scan as above, but it only reports whether the code is present.
        /// </summary>
        private static bool containsHCode(LinkedList<byte> list, UInt16 HCodeDataSize, int hcode)
        {
            for (int i = 2; i < list.Count(); i = i + HCodeDataSize + 1)
            {
                if (list.ElementAt(i) == hcode)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Steps one byte at a time from index 2, so a data byte equal to hcode also counts as a
        /// match.
        /// </summary>
        private static bool containsHCode(LinkedList<byte> list, int hcode)
        {
            for (int i = 2; i < list.Count(); i++)
            {
                if (list.ElementAt(i) == hcode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handlers are attached before mover.connect(), so packets raised by the connection reach
        /// packetReceived and packetSent.
        /// </summary>
        private void pageLoaded(object s, RoutedEventArgs z)
        {
            mover.NewPacketReceivedEvent += packetReceived;
            mover.NewPacketSentEvent += packetSent;
            mover.connect();

            PopupWindowsManager.Instance.DisplayQuery += popupDisplayQuery;
            PopupWindowsManager.Instance.CloseDone += popupClosed;
            GeneratorSimulator.Instance.NewPacketReceivedEvent += generatorPacketReceived;

            TableService.Instance.SocketConnexionEstablished += tableConnectionEstablished;
            TableService.Instance.SocketConnexionFailed += tableConnectionFailed;
        }

        /// <summary>
        /// Detaches exactly the handlers attached in pageLoaded. It does not disconnect the mover.
        /// </summary>
        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            mover.NewPacketReceivedEvent -= packetReceived;
            mover.NewPacketSentEvent -= packetSent;
            PopupWindowsManager.Instance.DisplayQuery -= popupDisplayQuery;
            PopupWindowsManager.Instance.CloseDone -= popupClosed;
            GeneratorSimulator.Instance.NewPacketReceivedEvent -= generatorPacketReceived;

            TableService.Instance.SocketConnexionEstablished -= tableConnectionEstablished;
            TableService.Instance.SocketConnexionFailed -= tableConnectionFailed;
        }

        /// <summary>
        /// Acts only when the current state differs from the one requested; otherwise it returns at
        /// once without asserting.
        /// </summary>
        private void connectToMover(bool connect)
        {
            if (connect)
            {
                if (myTableService.isHardwareConnectionInitiated() == false)
                {
                    myTableService.openCommunications();
                    // Blocks for 6 seconds to give the hardware link time to change before the
                    // state is asserted.
                    Thread.Sleep(6000);
                    Assert.IsTrue(myTableService.isHardwareConnectionInitiated());
                    Console.WriteLine("Connected to the mover!");
                }
            }
            else
            {
                if (myTableService.isHardwareConnectionInitiated())
                {
                    myTableService.closeCommunications();
                    Thread.Sleep(6000);
                    Assert.IsFalse(myTableService.isHardwareConnectionInitiated());
                    Console.WriteLine("Disconnected from the mover!");
                }
            }
        }

        private void connectToGenerator(bool connect)
        {
            if (connect)
            {
                if (GeneratorService.Instance.isConnected() == false)
                {
                    GeneratorService.Instance.StartSimulation();
                    // Waits one generator refresh period plus 500 ms. A GeneRefreshTime of "1000"
                    // gives a 1500 ms wait.
                    Thread.Sleep(Convert.ToInt32(myApp.settings.GeneRefreshTime) + 500);
                    Assert.IsTrue(GeneratorService.Instance.isConnected());
                    Console.WriteLine("Connected to the generator!");
                }
            }
            else
            {
                if (GeneratorService.Instance.isConnected())
                {
                    GeneratorService.Instance.StopSimulation();
                    Thread.Sleep(500);
                    Assert.IsFalse(GeneratorService.Instance.isConnected());
                    Console.WriteLine("Disconnected from the generator!");
                }
            }
        }

        /// <summary>
        /// Returns a new array on each call, so callers can change it without affecting later
        /// calls. It holds a two-byte header, then seven 4-byte groups with codes 0 to 6 and zeroed
        /// data.
        /// </summary>
        private static byte[] getErrorBase()
        {
            return new byte[]
             { 
                         60, 28,	// INSTRUCTION 
                         0,	0,	0,	0,	// POSITION_A : "0"
                         1,	0,	0,	0,	// POSITION_A : "1"
                         2,	0,	0,	0,	// POSITION_A : "2"
                         3,	0,	0,	0,	// POSITION_A : "3"
                         4,	0,	0,	0,	// POSITION_A : "4"
                         5,	0,	0,	0,	// POSITION_A : "5"
                         6,	0,	0,	0	// POSITION_A : "6"
                        };
        }

        /// <summary>
        /// Same layout as getErrorBase; only the first header byte differs.
        /// </summary>
        private static byte[] getWarningBase()
        {
            return new byte[]
             { 
                         61, 28,	// INSTRUCTION 
                         0,	0,	0,	0,	// POSITION_A : "0"
                         1,	0,	0,	0,	// POSITION_A : "1"
                         2,	0,	0,	0,	// POSITION_A : "2"
                         3,	0,	0,	0,	// POSITION_A : "3"
                         4,	0,	0,	0,	// POSITION_A : "4"
                         5,	0,	0,	0,	// POSITION_A : "5"
                         6,	0,	0,	0	// POSITION_A : "6"
                        };
        }
        #endregion
    }
}
