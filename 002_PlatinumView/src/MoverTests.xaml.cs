/*
 * A WPF page that watches table and generator traffic through event handlers. For each packet it
 * decodes a few values and signals named events so that waiting code can pick up the result.
 * Incoming packets are matched by their first bytes and by code/value records that begin at index
 * 2. Each matching branch overwrites the shared `packet` field, and sometimes a `last*` field,
 * before it calls `Set()`, so a waiter sees the data for the signal it waited on. `packetReceived`
 * does its work under `packetLocker`, and `packetSent` writes `packet` without that lock. After
 * the known patterns are checked, a packet whose leading bytes match a key in
 * `myAutomaticAnswersMap` runs that key's callback.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Media;
    using System.Net.Sockets;
    using System.Windows.Ink;
    using Microsoft.Win32;
    using System.Timers;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Management.Instrumentation;

    /// <summary>
    /// Logique d'interaction pour MoverTests.xaml
    /// </summary>
    public partial class MoverTests : Page
    {
        private PlatinumProcess myTestsProcess = new PlatinumProcess(true);
        public App myApp = (App)Application.Current;
        private TableService myTableService = TableService.Instance;
        private MoverMock mover = MoverMock.Instance;

        private LinkedList<byte> packet;

        /// <summary>
        /// Most recently decoded values from incoming packets. Each stays null until a matching
        /// packet arrives, and each is written before its event is signalled.
        /// </summary>
        private int? lastAnticollisionReceived = null;
        private int? lastAutoejectReceived = null;
        private int? lastMoverStatusReceived = null;
        private int? lastImageFlips = null;
        private int? lastCollimatorFilter = null;
        private string lastForbiddenMovementsHCode2 = null;
        private string lastForbiddenMovementsHCode3 = null;
        private bool? lastTrackingRestriction = null;
        private int? lastCollimatorMode = null;
        /// <summary>
        /// Starts as an empty list, not null, and is replaced by the whole packet each time a
        /// packet with first byte 0x04 arrives.
        /// </summary>
        private LinkedList<byte> lastSetPosition = new LinkedList<byte>();
        private int? lastNumberCutsReceived = null;
        /// <summary>
        /// First bytes listed here stop a packet from being stored as `packet` and from signalling
        /// `specialPacketReceived`; byte 0x37 is always treated as excluded.
        /// </summary>
        private HashSet<int> toExcludeFromSpecialPackets = new HashSet<int>();
        /// <summary>
        /// Each key is a byte prefix stored as ints, and the value is the callback run when an
        /// incoming packet starts with that prefix. `LinkedList` uses reference equality, so a key
        /// can only be found again through the same list instance.
        /// </summary>
        private Dictionary<LinkedList<int>, Refresh> myAutomaticAnswersMap = new Dictionary<LinkedList<int>, Refresh>();
        /// <summary>
        /// Last known state of the 0x01/0x18 record in 0x37 packets; it starts false, so the first
        /// value of 1 counts as a press.
        /// </summary>
        private bool lastMovePressed;

        private SolidColorBrush green, red, white;

        public MoverTests()
        {
            InitializeComponent();
            // `FindResource` throws when the key is absent, so the app resources must define both
            // brush keys before this page is built.
            this.green = (SolidColorBrush)myApp.FindResource("greenColorDynamic");
            this.red = (SolidColorBrush)myApp.FindResource("redErrors");
            this.white = new SolidColorBrush(Colors.White);
        }

        private void popupDisplayQuery(object sender, EventArgs e)
        {
            newPopupDisplayQueryReceived.Set();
        }

        private void popupClosed(object sender, EventArgs e)
        {
            popupClosedReceived.Set();
        }

        private void packetSent(object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            try
            {
                // A packet shorter than three bytes makes `ElementAt` throw
                // `ArgumentOutOfRangeException`, which the catch below logs.
                if (e.myParam.ElementAt(0) == 0x80 && e.myParam.ElementAt(1) == 0x01 && e.myParam.ElementAt(2) == 0x00)
                {
                    this.packet = e.myParam;
                    positionReachedSent.Set();
                }
                // This test does not depend on the one above it: a packet starting with 0x03
                // signals only `getPositionSent`, because a packet that starts with 0x80 cannot
                // also start with 0x03.
                if (e.myParam.ElementAt(0) == 0x03)
                {
                    this.packet = e.myParam;
                    getPositionSent.Set();

                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Unexpected : " + PlatinumTools.getEntireExceptionMessage(exc));
            }
        }

        private void tableConnectionEstablished(object sender, EventArgs e)
        {
            tableConnectionEstablishedReceived.Set();
        }

        private void tableConnectionFailed(object sender, EventArgs e)
        {
            tableConnectionFailureReceived.Set();
        }

        private void generatorPacketReceived(object sender, ObjectEventArgs<string> e)
        {
            try
            {

                // Strings containing "WS?" are excluded, so a string such as "WS1" signals and
                // "WS?" does not.
                if (e.myParam.Contains("WS") && !e.myParam.Contains("WS?"))
                {
                    generatorWSReceived.Set();

                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("Unexpected : " + PlatinumTools.getEntireExceptionMessage(exp));
            }

        }

        private void packetReceived(object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            try
            {
                lock (packetLocker)
                {

                    // Every received packet signals this first, even one that no pattern below
                    // matches.
                    newPacketReceived.Set();

                    // Stores the packet as the current one unless its first byte is excluded or
                    // equals 0x37.
                    if (!this.toExcludeFromSpecialPackets.Contains(e.myParam.ElementAt(0)) && e.myParam.ElementAt(0) != 0x37)
                    {
                        this.packet = e.myParam;
                        specialPacketReceived.Set();
                    }

                    int? val;
                    if (e.myParam.ElementAt(0) == 0x36)
                    {
                        if (containsHCode(e.myParam, 0x01, 0x00, out val))
                        {
                            this.packet = e.myParam;
                            lastMoverStatusReceived = val;
                            statusReceived.Set();
                        }
                    }
                    if (e.myParam.ElementAt(0) == 0x36)
                    {
                        if (containsHCode(e.myParam, 0x01, 0x01, out val))
                        {
                            this.packet = e.myParam;
                            imagerReceived.Set();
                        }
                    }
                    if (e.myParam.ElementAt(0) == 0x36)
                    {

                        // Because `||` stops at the first true operand, the HCode3 value is not
                        // refreshed when HCode2 matches, so both codes are read again below. If
                        // neither code is found, the two overloads set both fields to null.
                        if (containsHCode(e.myParam, 0x01, 0x02, out lastForbiddenMovementsHCode2) || containsHCode(e.myParam, 0x01, 0x03, out lastForbiddenMovementsHCode3))
                        {
                            this.packet = e.myParam;
                            containsHCode(e.myParam, 0x01, 0x02, out lastForbiddenMovementsHCode2);
                            containsHCode(e.myParam, 0x01, 0x03, out lastForbiddenMovementsHCode3);
                            forbiddenMovementsPacketReceived.Set();

                            if (containsHCode(e.myParam, 0x01, 0x02, 0x00, out val))
                            {
                                // `Convert.ToBoolean` on a nullable int gives false for null or 0,
                                // and true for any other value.
                                lastTrackingRestriction = Convert.ToBoolean(val);
                                setTrackingRestriction.Set();
                            }
                        }

                    }
                    if (e.myParam.ElementAt(0) == 0x04)
                    {
                        this.packet = e.myParam;
                        lastSetPosition = e.myParam;
                        setPositionReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x1A)
                    {
                        this.packet = e.myParam;
                        // Both records are optional: a missing code leaves the previous `last*`
                        // value in place, and the event is signalled regardless.
                        if (containsHCode(e.myParam, 0x03, 0x01, out val))
                        {
                            lastAutoejectReceived = val;
                        }
                        if (containsHCode(e.myParam, 0x03, 0x02, out val))
                        {
                            lastNumberCutsReceived = val;
                        }
                        setSFDInfoPacketReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x33 && containsHCode(e.myParam, 0x03, 0x47, out val))
                    {
                        this.packet = e.myParam;
                        lastAnticollisionReceived = val;
                        anticollisionReceived.Set();
                    }


                    // Signals only when all nine listed 0x03-size codes are present with value 0.
                    // The chain short-circuits, so the first missing code or nonzero value ends
                    // the test, and `val` is reused at each step.
                    if (e.myParam.ElementAt(0) == 0x33 && containsHCode(e.myParam, 0x03, 0x1F, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x41, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x30, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x2A, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x13, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x05, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x19, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x0D, out val) && val == 0
                        && containsHCode(e.myParam, 0x03, 0x25, out val) && val == 0)
                    { this.packet = e.myParam; axisExtendedReceived.Set(); }
                    // This is the same nine-code test as above, but it requires every value to be
                    // 1. A packet with mixed values signals neither event.
                    if (e.myParam.ElementAt(0) == 0x33 && containsHCode(e.myParam, 0x03, 0x1F, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x41, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x30, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x2A, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x13, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x05, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x19, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x0D, out val) && val == 1
                        && containsHCode(e.myParam, 0x03, 0x25, out val) && val == 1)
                    { this.packet = e.myParam; axisRepairedReceived.Set(); }

                    if (e.myParam.ElementAt(0) == 0x35 && containsHCode(e.myParam, 0))
                    {
                        this.packet = e.myParam;
                        getMoverStatusReceived.Set();
                    }
                    if (e.myParam.ElementAt(0) == 0x0E)
                    {
                        this.packet = e.myParam;
                        urologyParametersReceived.Set();
                    }
                    if (e.myParam.ElementAt(0) == 0x0B)
                    {
                        this.packet = e.myParam;
                        // The return value is ignored, so a 0x0B packet without code 0x00 still
                        // signals and sets `lastImageFlips` to null.
                        containsHCode(e.myParam, 0x03, 0x00, out val);
                        lastImageFlips = val;
                        imageFlipsReceived.Set();
                    }

                    // One 0x15 packet can carry both 0x1E and 0x23 and signal both events. Every
                    // 0x15 packet also reaches `setCollimatorReceived` below.
                    if (e.myParam.ElementAt(0) == 0x15 && containsHCode(e.myParam, 0x03, 0x1E, out val))
                    {

                        this.packet = e.myParam;
                        lastCollimatorFilter = val;
                        collimatorFilterReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x15 && containsHCode(e.myParam, 0x03, 0x23, out val))
                    {
                        this.packet = e.myParam;
                        lastCollimatorMode = val;
                        collimatorModeReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x03 && containsHCode(e.myParam, 0x12))
                    {
                        this.packet = e.myParam;
                        getAlignmentReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x19)
                    {
                        this.packet = e.myParam;
                        getSFDInfoReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x1D)
                    {
                        this.packet = e.myParam;
                        getDetectorInfoReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x03 && containsHCode(e.myParam, 0x17))
                    {
                        this.packet = e.myParam;
                        getEmergencyButtonReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x03 && containsHCode(e.myParam, 0x1A))
                    {
                        this.packet = e.myParam;
                        getInputsReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x00)
                    {
                        this.packet = e.myParam;
                        tableInformationReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x39)
                    {
                        this.packet = e.myParam;
                        calibrationParametersReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x02)
                    {
                        this.packet = e.myParam;
                        subscriptionQueryReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x80 && e.myParam.ElementAt(1) == 0x01 && e.myParam.ElementAt(2) == 0x26)
                    {
                        this.packet = e.myParam;
                        examResetReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x80 && e.myParam.ElementAt(1) == 0x00 && e.myParam.ElementAt(2) == 0xFF)
                    {
                        this.packet = e.myParam;
                        nackReceived.Set();
                    }

                    if (e.myParam.ElementAt(0) == 0x37 && containsHCode(e.myParam, 0x01, 0x18, out val))
                    {
                        // Edge detection: a press is signalled only on a 0→1 change and a release
                        // only on a 1→0 change. Any other value sets the state back to not pressed
                        // and signals nothing.
                        if (this.lastMovePressed && val == 0) { moveReleased.Set(); }
                        if (!this.lastMovePressed && val == 1) { movePressed.Set(); }
                        this.lastMovePressed = val == 1 ? true : false;
                    }
                    // Only the presence of code 0x04 is tested; its value is ignored.
                    if (e.myParam.ElementAt(0) == 0x38 && containsHCode(e.myParam, 0x01, 0x04, out val))
                    {
                        alignmentReleased.Set();
                    }
                    if (e.myParam.ElementAt(0) == 0x38 && containsHCode(e.myParam, 0x01, 0x01, out val))
                    {
                        // Values other than 0 and 1 signal neither event.
                        if (val == 1) { alignmentQueryEnabled.Set(); }
                        else if (val == 0) { alignmentQueryDisabled.Set(); }
                    }

                    if (e.myParam.ElementAt(0) == 0x15)
                    {
                        this.packet = e.myParam;
                        setCollimatorReceived.Set();
                    }

                    LinkedList<byte> myParamCopy = new LinkedList<byte>(e.myParam);
                    LinkedList<int> keyToUse = null;
                    Refresh myRef;
                    // Prefix match: a key matches when every one of its elements equals the packet
                    // byte at the same index. For example, key {0x33, 0x00} matches packet [0x33,
                    // 0x00, 0x47, 5]. The first matching key met during enumeration is used, and
                    // `keyToUse` is reset to null as soon as one element differs.
                    foreach (LinkedList<int> key in this.myAutomaticAnswersMap.Keys)
                    {
                        keyToUse = key;
                        for (int i = 0; i < key.Count(); i++)
                        {
                            if (key.ElementAt(i) != myParamCopy.ElementAt(i))
                            {
                                keyToUse = null;
                            }
                        }
                        if (keyToUse != null)
                        {
                            break;
                        }
                    }
                    if (keyToUse != null)
                    {
                        this.myAutomaticAnswersMap.TryGetValue(keyToUse, out myRef);
                        // The callback runs while `packetLocker` is still held.
                        myRef();
                    }
                }

            }

            catch (Exception exp)
            {
                Console.WriteLine("Unexpected : " + PlatinumTools.getEntireExceptionMessage(exp));
            }

        }

        /// <summary>
        /// Reads a packet as a two-byte header followed by records, each one code byte and then
        /// `HCodeDataSize` data bytes. The loop therefore checks index 2 and then every (size + 1)
        /// bytes. With size 1 and packet [0x36, x, 0x00, 5, 0x01, 7], it checks 0x00 at index 2 and
        /// 0x01 at index 4. Looking up 0x01 builds `val` from the one byte at index 5.
        /// </summary>
        private static bool containsHCode(LinkedList<byte> list, ushort HCodeDataSize, int hcode, out int? val)
        {
            for (int i = 2; i < list.Count(); i += HCodeDataSize + 1)
            {
                if (list.ElementAt(i) == hcode)
                {
                    // The value is built by `TableTools.toInt32`, starting at the byte after the
                    // code and spanning `HCodeDataSize` bytes.
                    val = TableTools.toInt32(list, Convert.ToUInt32(i + 1), Convert.ToUInt32(HCodeDataSize));
                    return true;
                }
            }
            val = null;
            return false;
        }

        /// <summary>
        /// Gathers the code byte of each record using the same stride as `containsHCode`. With size
        /// 1, [a, b, 0x00, 5, 0x01, 7] gives {0x00, 0x01}.
        /// </summary>
        private static LinkedList<int> getHCodes(LinkedList<byte> list, int HCodeDataSize)
        {
            LinkedList<int> ret = new LinkedList<int>();
            for (int i = 2; i < list.Count(); i += HCodeDataSize + 1)
            {
                ret.AddLast(list.ElementAt(i));
            }
            return ret;
        }

        /// <summary>
        /// Same record scan as the int overload, but it formats only the first data byte after the
        /// code, passing 8 to `TableTools.getFormatedString`, whatever `HCodeDataSize` is.
        /// </summary>
        private static bool containsHCode(LinkedList<byte> list, ushort HCodeDataSize, int hcode, out string val)
        {
            for (int i = 2; i < list.Count(); i += HCodeDataSize + 1)
            {
                if (list.ElementAt(i) == hcode)
                {
                    val = TableTools.getFormatedString(list.ElementAt(i + 1), 8);
                    return true;
                }
            }
            val = null;
            return false;
        }
    }
}
