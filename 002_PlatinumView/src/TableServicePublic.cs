namespace PlatinumView
{
    using System;

    public partial class TableService
    {
        // Backing fields of the events below
        private tablePositionReachedHandler aqs;
        private tableAlignedHandler aqt;
        private APRSentToTableHandler aqu;
        private EmergencyButtonStateHandler aqv;
        private ServiceKeyHandler aqw;
        private LoadingAPRHandler aqx;
        private DirectModeInputActivatedHandler aqy;
        private radReleasedHandler aqz;
        private MicroPressedHandler ara;
        private socketConnexionFailedHandler arb;
        private BELVEVEXSocketConnexionFailedHandler arc;
        private socketConnexionEstablishedHandler ard;
        private BELVEVEXSocketConnexionEstablishedHandler are;
        private TableErrorHandler arf;
        private UnresettableErrorHandler arh;
        private TableWarningHandler ari;
        private MoverStatusReceivedHandler arj;
        private ImagerTypeReceivedHandler ark;
        private InformationPacketReceivedHandler arl;
        private SocketIsOpeningHandler arm;
        private BELVEVEXSocketIsOpeningHandler arn;
        private ImageFlipChangedHandler aro;
        private CollimatorAutoModeHandler arp;
        private CollimatorAutoKeyModeHandler arq;
        private CollimatorFilterChangedHandler arr;
        private MovePressedEventHandler ars;
        private GridStatusEventHandler art;
        private TomographyEndedHandler aru;
        private TomographyExamStartedHandler arv;
        private TomographyNewExamAvailableHandler arw;
        /// <summary>
        /// Lock-free accessor pattern, repeated for every event below: build a new invocation list
        /// from a snapshot, then publish it with an atomic compare-and-swap. Subscribers may attach
        /// from any thread without taking a lock, and code raising the event sees either the old
        /// list or the new one, never a half-built one.
        /// </summary>
        public event tablePositionReachedHandler TablePositionReached
        {
            add
            {
                tablePositionReachedHandler handler;
                // The field is read once before the loop, and every later read comes from
                // CompareExchange's return value. This keeps the comparison against exactly the
                // list the new value was built from.
                tablePositionReachedHandler aqs = this.aqs;
                do
                {
                    // Each pass starts from the latest observed list. Delegate.Combine never
                    // changes its inputs; it builds a new invocation list, so the snapshot stays
                    // valid while the new list is built.
                    handler = aqs;
                    // If value is null, Combine returns the snapshot unchanged and the exchange
                    // becomes a no-op. Adding the same handler twice puts it in the list twice,
                    // and it is then invoked twice per notice.
                    tablePositionReachedHandler handler3 = (tablePositionReachedHandler) Delegate.Combine(handler, value);
                    // CompareExchange writes the combined list only if the field still holds the
                    // snapshot taken into handler, and it returns whatever the field held. If
                    // another thread subscribed or unsubscribed in between, the returned value
                    // differs and the loop retries from that newer list, so no concurrent change
                    // is lost.
                    aqs = System.Threading.Interlocked.CompareExchange<tablePositionReachedHandler>(ref this.aqs, handler3, handler);
                }
                while (aqs != handler);
            }
            // Unsubscribe must pass the same delegate target and method used to subscribe. A new
            // lambda with equal body does not match, and the handler would stay attached.
            remove
            {
                tablePositionReachedHandler handler;
                tablePositionReachedHandler aqs = this.aqs;
                do
                {
                    handler = aqs;
                    // Delegate.Remove takes out only the last occurrence of value. If a handler
                    // was added twice, one removal leaves one copy subscribed. Removing a handler
                    // that was never added returns the snapshot unchanged. Removing the only
                    // handler yields null, so the field is null whenever there are no subscribers.
                    tablePositionReachedHandler handler3 = (tablePositionReachedHandler) Delegate.Remove(handler, value);
                    // Same retry rule as in add. Removal is published only if no other change
                    // happened since the snapshot, otherwise it is recomputed against the newer
                    // list.
                    aqs = System.Threading.Interlocked.CompareExchange<tablePositionReachedHandler>(ref this.aqs, handler3, handler);
                }
                while (aqs != handler);
            }
        }

        /// <summary>
        /// Backing list for alignment notices. Accessors follow the same compare-and-swap rule as
        /// TablePositionReached, including null when empty and per-occurrence removal.
        /// </summary>
        public event tableAlignedHandler TableAligned
        {
            add
            {
                tableAlignedHandler handler;
                tableAlignedHandler aqt = this.aqt;
                do
                {
                    handler = aqt;
                    tableAlignedHandler handler3 = (tableAlignedHandler) Delegate.Combine(handler, value);
                    aqt = System.Threading.Interlocked.CompareExchange<tableAlignedHandler>(ref this.aqt, handler3, handler);
                }
                while (aqt != handler);
            }
            remove
            {
                tableAlignedHandler handler;
                tableAlignedHandler aqt = this.aqt;
                do
                {
                    handler = aqt;
                    tableAlignedHandler handler3 = (tableAlignedHandler) Delegate.Remove(handler, value);
                    aqt = System.Threading.Interlocked.CompareExchange<tableAlignedHandler>(ref this.aqt, handler3, handler);
                }
                while (aqt != handler);
            }
        }

        /// <summary>
        /// Same lock-free subscription scheme. Each event here has its own field, so a retry on one
        /// never disturbs another event's list.
        /// </summary>
        public event APRSentToTableHandler APRSentToTable
        {
            add
            {
                APRSentToTableHandler handler;
                APRSentToTableHandler aqu = this.aqu;
                do
                {
                    handler = aqu;
                    APRSentToTableHandler handler3 = (APRSentToTableHandler) Delegate.Combine(handler, value);
                    aqu = System.Threading.Interlocked.CompareExchange<APRSentToTableHandler>(ref this.aqu, handler3, handler);
                }
                while (aqu != handler);
            }
            remove
            {
                APRSentToTableHandler handler;
                APRSentToTableHandler aqu = this.aqu;
                do
                {
                    handler = aqu;
                    APRSentToTableHandler handler3 = (APRSentToTableHandler) Delegate.Remove(handler, value);
                    aqu = System.Threading.Interlocked.CompareExchange<APRSentToTableHandler>(ref this.aqu, handler3, handler);
                }
                while (aqu != handler);
            }
        }

        /// <summary>
        /// Same scheme. Handlers attached from the UI thread and from link threads can race safely
        /// here, because the loop retries until its exchange wins.
        /// </summary>
        public event EmergencyButtonStateHandler EmergencyButtonState
        {
            add
            {
                EmergencyButtonStateHandler handler;
                EmergencyButtonStateHandler aqv = this.aqv;
                do
                {
                    handler = aqv;
                    EmergencyButtonStateHandler handler3 = (EmergencyButtonStateHandler) Delegate.Combine(handler, value);
                    aqv = System.Threading.Interlocked.CompareExchange<EmergencyButtonStateHandler>(ref this.aqv, handler3, handler);
                }
                while (aqv != handler);
            }
            remove
            {
                EmergencyButtonStateHandler handler;
                EmergencyButtonStateHandler aqv = this.aqv;
                do
                {
                    handler = aqv;
                    EmergencyButtonStateHandler handler3 = (EmergencyButtonStateHandler) Delegate.Remove(handler, value);
                    aqv = System.Threading.Interlocked.CompareExchange<EmergencyButtonStateHandler>(ref this.aqv, handler3, handler);
                }
                while (aqv != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors. Duplicate subscriptions are kept, so a caller that
        /// attaches twice receives each key notice twice.
        /// </summary>
        public event ServiceKeyHandler ServiceKey
        {
            add
            {
                ServiceKeyHandler handler;
                ServiceKeyHandler aqw = this.aqw;
                do
                {
                    handler = aqw;
                    ServiceKeyHandler handler3 = (ServiceKeyHandler) Delegate.Combine(handler, value);
                    aqw = System.Threading.Interlocked.CompareExchange<ServiceKeyHandler>(ref this.aqw, handler3, handler);
                }
                while (aqw != handler);
            }
            remove
            {
                ServiceKeyHandler handler;
                ServiceKeyHandler aqw = this.aqw;
                do
                {
                    handler = aqw;
                    ServiceKeyHandler handler3 = (ServiceKeyHandler) Delegate.Remove(handler, value);
                    aqw = System.Threading.Interlocked.CompareExchange<ServiceKeyHandler>(ref this.aqw, handler3, handler);
                }
                while (aqw != handler);
            }
        }

        /// <summary>
        /// Same scheme. The field becomes null after the last handler is removed, so anything
        /// raising this event has to tolerate null.
        /// </summary>
        public event LoadingAPRHandler LoadingAPR
        {
            add
            {
                LoadingAPRHandler handler;
                LoadingAPRHandler aqx = this.aqx;
                do
                {
                    handler = aqx;
                    LoadingAPRHandler handler3 = (LoadingAPRHandler) Delegate.Combine(handler, value);
                    aqx = System.Threading.Interlocked.CompareExchange<LoadingAPRHandler>(ref this.aqx, handler3, handler);
                }
                while (aqx != handler);
            }
            remove
            {
                LoadingAPRHandler handler;
                LoadingAPRHandler aqx = this.aqx;
                do
                {
                    handler = aqx;
                    LoadingAPRHandler handler3 = (LoadingAPRHandler) Delegate.Remove(handler, value);
                    aqx = System.Threading.Interlocked.CompareExchange<LoadingAPRHandler>(ref this.aqx, handler3, handler);
                }
                while (aqx != handler);
            }
        }

        /// <summary>
        /// Same lock-free add and remove. A null value passed to either accessor leaves the list as
        /// it is.
        /// </summary>
        public event DirectModeInputActivatedHandler DirectModeInputActivated
        {
            add
            {
                DirectModeInputActivatedHandler handler;
                DirectModeInputActivatedHandler aqy = this.aqy;
                do
                {
                    handler = aqy;
                    DirectModeInputActivatedHandler handler3 = (DirectModeInputActivatedHandler) Delegate.Combine(handler, value);
                    aqy = System.Threading.Interlocked.CompareExchange<DirectModeInputActivatedHandler>(ref this.aqy, handler3, handler);
                }
                while (aqy != handler);
            }
            remove
            {
                DirectModeInputActivatedHandler handler;
                DirectModeInputActivatedHandler aqy = this.aqy;
                do
                {
                    handler = aqy;
                    DirectModeInputActivatedHandler handler3 = (DirectModeInputActivatedHandler) Delegate.Remove(handler, value);
                    aqy = System.Threading.Interlocked.CompareExchange<DirectModeInputActivatedHandler>(ref this.aqy, handler3, handler);
                }
                while (aqy != handler);
            }
        }

        /// <summary>
        /// Same scheme. Removal affects only the most recently added matching entry.
        /// </summary>
        public event radReleasedHandler RadReleased
        {
            add
            {
                radReleasedHandler handler;
                radReleasedHandler aqz = this.aqz;
                do
                {
                    handler = aqz;
                    radReleasedHandler handler3 = (radReleasedHandler) Delegate.Combine(handler, value);
                    aqz = System.Threading.Interlocked.CompareExchange<radReleasedHandler>(ref this.aqz, handler3, handler);
                }
                while (aqz != handler);
            }
            remove
            {
                radReleasedHandler handler;
                radReleasedHandler aqz = this.aqz;
                do
                {
                    handler = aqz;
                    radReleasedHandler handler3 = (radReleasedHandler) Delegate.Remove(handler, value);
                    aqz = System.Threading.Interlocked.CompareExchange<radReleasedHandler>(ref this.aqz, handler3, handler);
                }
                while (aqz != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors as the events above.
        /// </summary>
        public event MicroPressedHandler MicroPressed
        {
            add
            {
                MicroPressedHandler handler;
                MicroPressedHandler ara = this.ara;
                do
                {
                    handler = ara;
                    MicroPressedHandler handler3 = (MicroPressedHandler) Delegate.Combine(handler, value);
                    ara = System.Threading.Interlocked.CompareExchange<MicroPressedHandler>(ref this.ara, handler3, handler);
                }
                while (ara != handler);
            }
            remove
            {
                MicroPressedHandler handler;
                MicroPressedHandler ara = this.ara;
                do
                {
                    handler = ara;
                    MicroPressedHandler handler3 = (MicroPressedHandler) Delegate.Remove(handler, value);
                    ara = System.Threading.Interlocked.CompareExchange<MicroPressedHandler>(ref this.ara, handler3, handler);
                }
                while (ara != handler);
            }
        }

        /// <summary>
        /// Same scheme. Subscribing and unsubscribing never block, so these accessors can be used
        /// while connection handling is running on another thread.
        /// </summary>
        public event socketConnexionFailedHandler SocketConnexionFailed
        {
            add
            {
                socketConnexionFailedHandler handler;
                socketConnexionFailedHandler arb = this.arb;
                do
                {
                    handler = arb;
                    socketConnexionFailedHandler handler3 = (socketConnexionFailedHandler) Delegate.Combine(handler, value);
                    arb = System.Threading.Interlocked.CompareExchange<socketConnexionFailedHandler>(ref this.arb, handler3, handler);
                }
                while (arb != handler);
            }
            remove
            {
                socketConnexionFailedHandler handler;
                socketConnexionFailedHandler arb = this.arb;
                do
                {
                    handler = arb;
                    socketConnexionFailedHandler handler3 = (socketConnexionFailedHandler) Delegate.Remove(handler, value);
                    arb = System.Threading.Interlocked.CompareExchange<socketConnexionFailedHandler>(ref this.arb, handler3, handler);
                }
                while (arb != handler);
            }
        }

        /// <summary>
        /// Same lock-free accessors, kept on a field separate from SocketConnexionFailed so the two
        /// lists change independently.
        /// </summary>
        public event BELVEVEXSocketConnexionFailedHandler BELVEVEXSocketConnexionFailedEvent
        {
            add
            {
                BELVEVEXSocketConnexionFailedHandler handler;
                BELVEVEXSocketConnexionFailedHandler arc = this.arc;
                do
                {
                    handler = arc;
                    BELVEVEXSocketConnexionFailedHandler handler3 = (BELVEVEXSocketConnexionFailedHandler) Delegate.Combine(handler, value);
                    arc = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionFailedHandler>(ref this.arc, handler3, handler);
                }
                while (arc != handler);
            }
            remove
            {
                BELVEVEXSocketConnexionFailedHandler handler;
                BELVEVEXSocketConnexionFailedHandler arc = this.arc;
                do
                {
                    handler = arc;
                    BELVEVEXSocketConnexionFailedHandler handler3 = (BELVEVEXSocketConnexionFailedHandler) Delegate.Remove(handler, value);
                    arc = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionFailedHandler>(ref this.arc, handler3, handler);
                }
                while (arc != handler);
            }
        }

        /// <summary>
        /// Same scheme. Each successful exchange replaces the whole list with a new instance, and
        /// earlier snapshots are never modified.
        /// </summary>
        public event socketConnexionEstablishedHandler SocketConnexionEstablished
        {
            add
            {
                socketConnexionEstablishedHandler handler;
                socketConnexionEstablishedHandler ard = this.ard;
                do
                {
                    handler = ard;
                    socketConnexionEstablishedHandler handler3 = (socketConnexionEstablishedHandler) Delegate.Combine(handler, value);
                    ard = System.Threading.Interlocked.CompareExchange<socketConnexionEstablishedHandler>(ref this.ard, handler3, handler);
                }
                while (ard != handler);
            }
            remove
            {
                socketConnexionEstablishedHandler handler;
                socketConnexionEstablishedHandler ard = this.ard;
                do
                {
                    handler = ard;
                    socketConnexionEstablishedHandler handler3 = (socketConnexionEstablishedHandler) Delegate.Remove(handler, value);
                    ard = System.Threading.Interlocked.CompareExchange<socketConnexionEstablishedHandler>(ref this.ard, handler3, handler);
                }
                while (ard != handler);
            }
        }

        /// <summary>
        /// Same accessors, separate from SocketConnexionEstablished, so subscribing to one does not
        /// subscribe to the other.
        /// </summary>
        public event BELVEVEXSocketConnexionEstablishedHandler BELVEVEXSocketConnexionEstablished
        {
            add
            {
                BELVEVEXSocketConnexionEstablishedHandler handler;
                BELVEVEXSocketConnexionEstablishedHandler are = this.are;
                do
                {
                    handler = are;
                    BELVEVEXSocketConnexionEstablishedHandler handler3 = (BELVEVEXSocketConnexionEstablishedHandler) Delegate.Combine(handler, value);
                    are = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionEstablishedHandler>(ref this.are, handler3, handler);
                }
                while (are != handler);
            }
            remove
            {
                BELVEVEXSocketConnexionEstablishedHandler handler;
                BELVEVEXSocketConnexionEstablishedHandler are = this.are;
                do
                {
                    handler = are;
                    BELVEVEXSocketConnexionEstablishedHandler handler3 = (BELVEVEXSocketConnexionEstablishedHandler) Delegate.Remove(handler, value);
                    are = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionEstablishedHandler>(ref this.are, handler3, handler);
                }
                while (are != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors. A handler added twice must also be removed twice before
        /// it stops receiving error notices.
        /// </summary>
        public event TableErrorHandler TableError
        {
            add
            {
                TableErrorHandler handler;
                TableErrorHandler arf = this.arf;
                do
                {
                    handler = arf;
                    TableErrorHandler handler3 = (TableErrorHandler) Delegate.Combine(handler, value);
                    arf = System.Threading.Interlocked.CompareExchange<TableErrorHandler>(ref this.arf, handler3, handler);
                }
                while (arf != handler);
            }
            remove
            {
                TableErrorHandler handler;
                TableErrorHandler arf = this.arf;
                do
                {
                    handler = arf;
                    TableErrorHandler handler3 = (TableErrorHandler) Delegate.Remove(handler, value);
                    arf = System.Threading.Interlocked.CompareExchange<TableErrorHandler>(ref this.arf, handler3, handler);
                }
                while (arf != handler);
            }
        }

        /// <summary>
        /// Same scheme, with its own field separate from TableError.
        /// </summary>
        public event UnresettableErrorHandler UnresettableError
        {
            add
            {
                UnresettableErrorHandler handler;
                UnresettableErrorHandler arh = this.arh;
                do
                {
                    handler = arh;
                    UnresettableErrorHandler handler3 = (UnresettableErrorHandler) Delegate.Combine(handler, value);
                    arh = System.Threading.Interlocked.CompareExchange<UnresettableErrorHandler>(ref this.arh, handler3, handler);
                }
                while (arh != handler);
            }
            remove
            {
                UnresettableErrorHandler handler;
                UnresettableErrorHandler arh = this.arh;
                do
                {
                    handler = arh;
                    UnresettableErrorHandler handler3 = (UnresettableErrorHandler) Delegate.Remove(handler, value);
                    arh = System.Threading.Interlocked.CompareExchange<UnresettableErrorHandler>(ref this.arh, handler3, handler);
                }
                while (arh != handler);
            }
        }

        /// <summary>
        /// Same lock-free accessors as the events above.
        /// </summary>
        public event TableWarningHandler TableWarning
        {
            add
            {
                TableWarningHandler handler;
                TableWarningHandler ari = this.ari;
                do
                {
                    handler = ari;
                    TableWarningHandler handler3 = (TableWarningHandler) Delegate.Combine(handler, value);
                    ari = System.Threading.Interlocked.CompareExchange<TableWarningHandler>(ref this.ari, handler3, handler);
                }
                while (ari != handler);
            }
            remove
            {
                TableWarningHandler handler;
                TableWarningHandler ari = this.ari;
                do
                {
                    handler = ari;
                    TableWarningHandler handler3 = (TableWarningHandler) Delegate.Remove(handler, value);
                    ari = System.Threading.Interlocked.CompareExchange<TableWarningHandler>(ref this.ari, handler3, handler);
                }
                while (ari != handler);
            }
        }

        /// <summary>
        /// Same scheme. The list is null while nobody listens.
        /// </summary>
        public event MoverStatusReceivedHandler MoverStatusReceived
        {
            add
            {
                MoverStatusReceivedHandler handler;
                MoverStatusReceivedHandler arj = this.arj;
                do
                {
                    handler = arj;
                    MoverStatusReceivedHandler handler3 = (MoverStatusReceivedHandler) Delegate.Combine(handler, value);
                    arj = System.Threading.Interlocked.CompareExchange<MoverStatusReceivedHandler>(ref this.arj, handler3, handler);
                }
                while (arj != handler);
            }
            remove
            {
                MoverStatusReceivedHandler handler;
                MoverStatusReceivedHandler arj = this.arj;
                do
                {
                    handler = arj;
                    MoverStatusReceivedHandler handler3 = (MoverStatusReceivedHandler) Delegate.Remove(handler, value);
                    arj = System.Threading.Interlocked.CompareExchange<MoverStatusReceivedHandler>(ref this.arj, handler3, handler);
                }
                while (arj != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap add and remove.
        /// </summary>
        public event ImagerTypeReceivedHandler ImagerTypeReceived
        {
            add
            {
                ImagerTypeReceivedHandler handler;
                ImagerTypeReceivedHandler ark = this.ark;
                do
                {
                    handler = ark;
                    ImagerTypeReceivedHandler handler3 = (ImagerTypeReceivedHandler) Delegate.Combine(handler, value);
                    ark = System.Threading.Interlocked.CompareExchange<ImagerTypeReceivedHandler>(ref this.ark, handler3, handler);
                }
                while (ark != handler);
            }
            remove
            {
                ImagerTypeReceivedHandler handler;
                ImagerTypeReceivedHandler ark = this.ark;
                do
                {
                    handler = ark;
                    ImagerTypeReceivedHandler handler3 = (ImagerTypeReceivedHandler) Delegate.Remove(handler, value);
                    ark = System.Threading.Interlocked.CompareExchange<ImagerTypeReceivedHandler>(ref this.ark, handler3, handler);
                }
                while (ark != handler);
            }
        }

        /// <summary>
        /// Same scheme. The retry loop ends as soon as the exchange sees the snapshot still in
        /// place; with no contention that takes one pass.
        /// </summary>
        public event InformationPacketReceivedHandler InformationPacketReceived
        {
            add
            {
                InformationPacketReceivedHandler handler;
                InformationPacketReceivedHandler arl = this.arl;
                do
                {
                    handler = arl;
                    InformationPacketReceivedHandler handler3 = (InformationPacketReceivedHandler) Delegate.Combine(handler, value);
                    arl = System.Threading.Interlocked.CompareExchange<InformationPacketReceivedHandler>(ref this.arl, handler3, handler);
                }
                while (arl != handler);
            }
            remove
            {
                InformationPacketReceivedHandler handler;
                InformationPacketReceivedHandler arl = this.arl;
                do
                {
                    handler = arl;
                    InformationPacketReceivedHandler handler3 = (InformationPacketReceivedHandler) Delegate.Remove(handler, value);
                    arl = System.Threading.Interlocked.CompareExchange<InformationPacketReceivedHandler>(ref this.arl, handler3, handler);
                }
                while (arl != handler);
            }
        }

        /// <summary>
        /// Same lock-free accessors, separate from BELVEVEXSocketIsOpening.
        /// </summary>
        public event SocketIsOpeningHandler SocketIsOpening
        {
            add
            {
                SocketIsOpeningHandler handler;
                SocketIsOpeningHandler arm = this.arm;
                do
                {
                    handler = arm;
                    SocketIsOpeningHandler handler3 = (SocketIsOpeningHandler) Delegate.Combine(handler, value);
                    arm = System.Threading.Interlocked.CompareExchange<SocketIsOpeningHandler>(ref this.arm, handler3, handler);
                }
                while (arm != handler);
            }
            remove
            {
                SocketIsOpeningHandler handler;
                SocketIsOpeningHandler arm = this.arm;
                do
                {
                    handler = arm;
                    SocketIsOpeningHandler handler3 = (SocketIsOpeningHandler) Delegate.Remove(handler, value);
                    arm = System.Threading.Interlocked.CompareExchange<SocketIsOpeningHandler>(ref this.arm, handler3, handler);
                }
                while (arm != handler);
            }
        }

        /// <summary>
        /// Same scheme, on its own field.
        /// </summary>
        public event BELVEVEXSocketIsOpeningHandler BELVEVEXSocketIsOpening
        {
            add
            {
                BELVEVEXSocketIsOpeningHandler handler;
                BELVEVEXSocketIsOpeningHandler arn = this.arn;
                do
                {
                    handler = arn;
                    BELVEVEXSocketIsOpeningHandler handler3 = (BELVEVEXSocketIsOpeningHandler) Delegate.Combine(handler, value);
                    arn = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketIsOpeningHandler>(ref this.arn, handler3, handler);
                }
                while (arn != handler);
            }
            remove
            {
                BELVEVEXSocketIsOpeningHandler handler;
                BELVEVEXSocketIsOpeningHandler arn = this.arn;
                do
                {
                    handler = arn;
                    BELVEVEXSocketIsOpeningHandler handler3 = (BELVEVEXSocketIsOpeningHandler) Delegate.Remove(handler, value);
                    arn = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketIsOpeningHandler>(ref this.arn, handler3, handler);
                }
                while (arn != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors as the events above.
        /// </summary>
        public event ImageFlipChangedHandler ImageFlipChanged
        {
            add
            {
                ImageFlipChangedHandler handler;
                ImageFlipChangedHandler aro = this.aro;
                do
                {
                    handler = aro;
                    ImageFlipChangedHandler handler3 = (ImageFlipChangedHandler) Delegate.Combine(handler, value);
                    aro = System.Threading.Interlocked.CompareExchange<ImageFlipChangedHandler>(ref this.aro, handler3, handler);
                }
                while (aro != handler);
            }
            remove
            {
                ImageFlipChangedHandler handler;
                ImageFlipChangedHandler aro = this.aro;
                do
                {
                    handler = aro;
                    ImageFlipChangedHandler handler3 = (ImageFlipChangedHandler) Delegate.Remove(handler, value);
                    aro = System.Threading.Interlocked.CompareExchange<ImageFlipChangedHandler>(ref this.aro, handler3, handler);
                }
                while (aro != handler);
            }
        }

        /// <summary>
        /// Same scheme. Removing a handler that is not attached leaves the list unchanged.
        /// </summary>
        public event CollimatorAutoModeHandler CollimatorAutoMode
        {
            add
            {
                CollimatorAutoModeHandler handler;
                CollimatorAutoModeHandler arp = this.arp;
                do
                {
                    handler = arp;
                    CollimatorAutoModeHandler handler3 = (CollimatorAutoModeHandler) Delegate.Combine(handler, value);
                    arp = System.Threading.Interlocked.CompareExchange<CollimatorAutoModeHandler>(ref this.arp, handler3, handler);
                }
                while (arp != handler);
            }
            remove
            {
                CollimatorAutoModeHandler handler;
                CollimatorAutoModeHandler arp = this.arp;
                do
                {
                    handler = arp;
                    CollimatorAutoModeHandler handler3 = (CollimatorAutoModeHandler) Delegate.Remove(handler, value);
                    arp = System.Threading.Interlocked.CompareExchange<CollimatorAutoModeHandler>(ref this.arp, handler3, handler);
                }
                while (arp != handler);
            }
        }

        /// <summary>
        /// Same lock-free accessors, separate from CollimatorAutoMode.
        /// </summary>
        public event CollimatorAutoKeyModeHandler CollimatorAutoKeyMode
        {
            add
            {
                CollimatorAutoKeyModeHandler handler;
                CollimatorAutoKeyModeHandler arq = this.arq;
                do
                {
                    handler = arq;
                    CollimatorAutoKeyModeHandler handler3 = (CollimatorAutoKeyModeHandler) Delegate.Combine(handler, value);
                    arq = System.Threading.Interlocked.CompareExchange<CollimatorAutoKeyModeHandler>(ref this.arq, handler3, handler);
                }
                while (arq != handler);
            }
            remove
            {
                CollimatorAutoKeyModeHandler handler;
                CollimatorAutoKeyModeHandler arq = this.arq;
                do
                {
                    handler = arq;
                    CollimatorAutoKeyModeHandler handler3 = (CollimatorAutoKeyModeHandler) Delegate.Remove(handler, value);
                    arq = System.Threading.Interlocked.CompareExchange<CollimatorAutoKeyModeHandler>(ref this.arq, handler3, handler);
                }
                while (arq != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap add and remove.
        /// </summary>
        public event CollimatorFilterChangedHandler CollimatorFilterChanged
        {
            add
            {
                CollimatorFilterChangedHandler handler;
                CollimatorFilterChangedHandler arr = this.arr;
                do
                {
                    handler = arr;
                    CollimatorFilterChangedHandler handler3 = (CollimatorFilterChangedHandler) Delegate.Combine(handler, value);
                    arr = System.Threading.Interlocked.CompareExchange<CollimatorFilterChangedHandler>(ref this.arr, handler3, handler);
                }
                while (arr != handler);
            }
            remove
            {
                CollimatorFilterChangedHandler handler;
                CollimatorFilterChangedHandler arr = this.arr;
                do
                {
                    handler = arr;
                    CollimatorFilterChangedHandler handler3 = (CollimatorFilterChangedHandler) Delegate.Remove(handler, value);
                    arr = System.Threading.Interlocked.CompareExchange<CollimatorFilterChangedHandler>(ref this.arr, handler3, handler);
                }
                while (arr != handler);
            }
        }

        /// <summary>
        /// Same scheme. Duplicate subscriptions cause repeated notices per press.
        /// </summary>
        public event MovePressedEventHandler MovePressedEvent
        {
            add
            {
                MovePressedEventHandler handler;
                MovePressedEventHandler ars = this.ars;
                do
                {
                    handler = ars;
                    MovePressedEventHandler handler3 = (MovePressedEventHandler) Delegate.Combine(handler, value);
                    ars = System.Threading.Interlocked.CompareExchange<MovePressedEventHandler>(ref this.ars, handler3, handler);
                }
                while (ars != handler);
            }
            remove
            {
                MovePressedEventHandler handler;
                MovePressedEventHandler ars = this.ars;
                do
                {
                    handler = ars;
                    MovePressedEventHandler handler3 = (MovePressedEventHandler) Delegate.Remove(handler, value);
                    ars = System.Threading.Interlocked.CompareExchange<MovePressedEventHandler>(ref this.ars, handler3, handler);
                }
                while (ars != handler);
            }
        }

        /// <summary>
        /// Same lock-free accessors as the events above.
        /// </summary>
        public event GridStatusEventHandler GridStatusEvent
        {
            add
            {
                GridStatusEventHandler handler;
                GridStatusEventHandler art = this.art;
                do
                {
                    handler = art;
                    GridStatusEventHandler handler3 = (GridStatusEventHandler) Delegate.Combine(handler, value);
                    art = System.Threading.Interlocked.CompareExchange<GridStatusEventHandler>(ref this.art, handler3, handler);
                }
                while (art != handler);
            }
            remove
            {
                GridStatusEventHandler handler;
                GridStatusEventHandler art = this.art;
                do
                {
                    handler = art;
                    GridStatusEventHandler handler3 = (GridStatusEventHandler) Delegate.Remove(handler, value);
                    art = System.Threading.Interlocked.CompareExchange<GridStatusEventHandler>(ref this.art, handler3, handler);
                }
                while (art != handler);
            }
        }

        /// <summary>
        /// Same scheme, with a field separate from the other tomography events.
        /// </summary>
        public event TomographyEndedHandler TomographyEnded
        {
            add
            {
                TomographyEndedHandler handler;
                TomographyEndedHandler aru = this.aru;
                do
                {
                    handler = aru;
                    TomographyEndedHandler handler3 = (TomographyEndedHandler) Delegate.Combine(handler, value);
                    aru = System.Threading.Interlocked.CompareExchange<TomographyEndedHandler>(ref this.aru, handler3, handler);
                }
                while (aru != handler);
            }
            remove
            {
                TomographyEndedHandler handler;
                TomographyEndedHandler aru = this.aru;
                do
                {
                    handler = aru;
                    TomographyEndedHandler handler3 = (TomographyEndedHandler) Delegate.Remove(handler, value);
                    aru = System.Threading.Interlocked.CompareExchange<TomographyEndedHandler>(ref this.aru, handler3, handler);
                }
                while (aru != handler);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors.
        /// </summary>
        public event TomographyExamStartedHandler TomographyExamStarted
        {
            add
            {
                TomographyExamStartedHandler handler;
                TomographyExamStartedHandler arv = this.arv;
                do
                {
                    handler = arv;
                    TomographyExamStartedHandler handler3 = (TomographyExamStartedHandler) Delegate.Combine(handler, value);
                    arv = System.Threading.Interlocked.CompareExchange<TomographyExamStartedHandler>(ref this.arv, handler3, handler);
                }
                while (arv != handler);
            }
            remove
            {
                TomographyExamStartedHandler handler;
                TomographyExamStartedHandler arv = this.arv;
                do
                {
                    handler = arv;
                    TomographyExamStartedHandler handler3 = (TomographyExamStartedHandler) Delegate.Remove(handler, value);
                    arv = System.Threading.Interlocked.CompareExchange<TomographyExamStartedHandler>(ref this.arv, handler3, handler);
                }
                while (arv != handler);
            }
        }

        /// <summary>
        /// Same scheme. Like every event in this file, the list is rebuilt on each change and
        /// published only by an exchange that wins.
        /// </summary>
        public event TomographyNewExamAvailableHandler TomographyNewExamAvailable
        {
            add
            {
                TomographyNewExamAvailableHandler handler;
                TomographyNewExamAvailableHandler arw = this.arw;
                do
                {
                    handler = arw;
                    TomographyNewExamAvailableHandler handler3 = (TomographyNewExamAvailableHandler) Delegate.Combine(handler, value);
                    arw = System.Threading.Interlocked.CompareExchange<TomographyNewExamAvailableHandler>(ref this.arw, handler3, handler);
                }
                while (arw != handler);
            }
            remove
            {
                TomographyNewExamAvailableHandler handler;
                TomographyNewExamAvailableHandler arw = this.arw;
                do
                {
                    handler = arw;
                    TomographyNewExamAvailableHandler handler3 = (TomographyNewExamAvailableHandler) Delegate.Remove(handler, value);
                    arw = System.Threading.Interlocked.CompareExchange<TomographyNewExamAvailableHandler>(ref this.arw, handler3, handler);
                }
                while (arw != handler);
            }
        }
    }
}
