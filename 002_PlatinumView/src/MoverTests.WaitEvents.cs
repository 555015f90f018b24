/*
 * Declares the static synchronization state for the MoverTests page: a parameterless delegate
 * type, two lock objects and a set of manual-reset events. Every event starts unsignaled. Once
 * set, a manual-reset event stays signaled and releases every waiting thread until it is
 * explicitly reset. A waiter that must see a new occurrence therefore needs the event reset before
 * the action that sets it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Threading;
using System.ServiceProcess;
using System.ServiceModel;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for MoverTests.xaml
    /// </summary>
    public partial class MoverTests : Page
    {
        /// <summary>
        /// A delegate type for any method that takes no arguments and returns nothing, so such a
        /// method can be passed or invoked as a delegate.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Because this object is static, a lock taken on it excludes threads across all instances
        /// of the page, not just within one. It is separate from ExcludeLock, so holding one lock
        /// does not block code that locks the other.
        /// </summary>
        private static object packetLocker = new object();
        private static object ExcludeLock = new object();

        /// <summary>
        /// The false argument makes a wait on this event block until Set is called. After that,
        /// waits return immediately until Reset, because a manual-reset event does not clear itself
        /// when it releases a waiter. The same holds for each event below.
        /// </summary>
        private static ManualResetEvent newPacketReceived = new ManualResetEvent(false);
        private static ManualResetEvent specialPacketReceived = new ManualResetEvent(false);
        private static ManualResetEvent statusReceived = new ManualResetEvent(false);
        private static ManualResetEvent setPositionReceived = new ManualResetEvent(false);
        private static ManualResetEvent forbiddenMovementsPacketReceived = new ManualResetEvent(false);
        private static ManualResetEvent examResetReceived = new ManualResetEvent(false);
        private static ManualResetEvent nackReceived = new ManualResetEvent(false);
        private static ManualResetEvent newPopupDisplayQueryReceived = new ManualResetEvent(false);
        private static ManualResetEvent popupClosedReceived = new ManualResetEvent(false);
        private static ManualResetEvent setSFDInfoPacketReceived = new ManualResetEvent(false);
        private static ManualResetEvent positionReachedSent = new ManualResetEvent(false);
        private static ManualResetEvent movePressed = new ManualResetEvent(false);
        private static ManualResetEvent moveReleased = new ManualResetEvent(false);
        private static ManualResetEvent alignmentReleased = new ManualResetEvent(false);
        private static ManualResetEvent alignmentQueryEnabled = new ManualResetEvent(false);
        private static ManualResetEvent alignmentQueryDisabled = new ManualResetEvent(false);
        private static ManualResetEvent generatorWSReceived = new ManualResetEvent(false);
        private static ManualResetEvent imagerReceived = new ManualResetEvent(false);
        private static ManualResetEvent urologyParametersReceived = new ManualResetEvent(false);
        private static ManualResetEvent setCollimatorReceived = new ManualResetEvent(false);
        private static ManualResetEvent tableConnectionEstablishedReceived = new ManualResetEvent(false);
        private static ManualResetEvent tableConnectionFailureReceived = new ManualResetEvent(false);
        private static ManualResetEvent anticollisionReceived = new ManualResetEvent(false);
        private static ManualResetEvent axisExtendedReceived = new ManualResetEvent(false);
        private static ManualResetEvent axisRepairedReceived = new ManualResetEvent(false);
        private static ManualResetEvent imageFlipsReceived = new ManualResetEvent(false);
        private static ManualResetEvent collimatorFilterReceived = new ManualResetEvent(false);
        private static ManualResetEvent collimatorModeReceived = new ManualResetEvent(false);
        private static ManualResetEvent calibrationParametersReceived = new ManualResetEvent(false);
        private static ManualResetEvent subscriptionQueryReceived = new ManualResetEvent(false);
        private static ManualResetEvent tableInformationReceived = new ManualResetEvent(false);
        private static ManualResetEvent getEmergencyButtonReceived = new ManualResetEvent(false);
        private static ManualResetEvent getAlignmentReceived = new ManualResetEvent(false);
        private static ManualResetEvent getInputsReceived = new ManualResetEvent(false);
        private static ManualResetEvent getMoverStatusReceived = new ManualResetEvent(false);
        private static ManualResetEvent getDetectorInfoReceived = new ManualResetEvent(false);
        private static ManualResetEvent getSFDInfoReceived = new ManualResetEvent(false);
        private static ManualResetEvent setTrackingRestriction = new ManualResetEvent(false);
        /// <summary>
        /// These events are static, so a Set from any thread or page instance is seen by waiters
        /// everywhere. A signal left set persists for later waits until it is reset.
        /// </summary>
        private static ManualResetEvent getPositionSent = new ManualResetEvent(false);

    }
}
