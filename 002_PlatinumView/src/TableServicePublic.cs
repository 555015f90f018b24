/*
 * Lets callers attach and detach handlers for thirty TableService notifications without taking a
 * lock. Each event has its own private delegate field. Both of its accessors run the same loop:
 * read the field, build a replacement list with Delegate.Combine or Delegate.Remove, then publish
 * it with Interlocked.CompareExchange, retrying if another thread changed the field in between. A
 * delegate list is never edited in place, so any thread reading a field gets either the whole old
 * list or the whole new one. A null field means the event has no handlers.
 */
namespace PlatinumView
{
    using System;

    public partial class TableService
    {
        // Backing fields of the events below
        private tablePositionReachedHandler tablePositionReachedHandlers;
        private tableAlignedHandler tableAlignedHandlers;
        private APRSentToTableHandler aprSentToTableHandlers;
        private EmergencyButtonStateHandler emergencyButtonStateHandlers;
        private ServiceKeyHandler serviceKeyHandlers;
        private LoadingAPRHandler loadingAPRHandlers;
        private DirectModeInputActivatedHandler directModeInputActivatedHandlers;
        private radReleasedHandler radReleasedHandlers;
        private MicroPressedHandler microPressedHandlers;
        private socketConnexionFailedHandler socketConnexionFailedHandlers;
        private BELVEVEXSocketConnexionFailedHandler belvevexSocketConnexionFailedEventHandlers;
        private socketConnexionEstablishedHandler socketConnexionEstablishedHandlers;
        private BELVEVEXSocketConnexionEstablishedHandler belvevexSocketConnexionEstablishedHandlers;
        private TableErrorHandler tableErrorHandlers;
        private UnresettableErrorHandler unresettableErrorHandlers;
        private TableWarningHandler tableWarningHandlers;
        private MoverStatusReceivedHandler moverStatusReceivedHandlers;
        private ImagerTypeReceivedHandler imagerTypeReceivedHandlers;
        private InformationPacketReceivedHandler informationPacketReceivedHandlers;
        private SocketIsOpeningHandler socketIsOpeningHandlers;
        private BELVEVEXSocketIsOpeningHandler belvevexSocketIsOpeningHandlers;
        private ImageFlipChangedHandler imageFlipChangedHandlers;
        private CollimatorAutoModeHandler collimatorAutoModeHandlers;
        private CollimatorAutoKeyModeHandler collimatorAutoKeyModeHandlers;
        private CollimatorFilterChangedHandler collimatorFilterChangedHandlers;
        private MovePressedEventHandler movePressedEventHandlers;
        private GridStatusEventHandler gridStatusEventHandlers;
        private TomographyEndedHandler tomographyEndedHandlers;
        private TomographyExamStartedHandler tomographyExamStartedHandlers;
        private TomographyNewExamAvailableHandler tomographyNewExamAvailableHandlers;
        /// <summary>
        /// The explicit add and remove accessors publish each subscription change with a
        /// compare-and-swap loop. Every event below repeats this shape with its own delegate type
        /// and field, so a change to the loop has to be made in all sixty accessors.
        /// </summary>
        public event tablePositionReachedHandler TablePositionReached
        {
            // Adding places value after the existing entries, so handlers run in the order they
            // were subscribed. Adding the same delegate twice stores two entries, and it is then
            // called twice per raise.
            add
            {
                // handler is the snapshot of the list that this pass builds from, not the
                // subscriber; the subscriber is value.
                tablePositionReachedHandler handler;
                // This local has the same name as the field, so only the this. prefix reaches the
                // field. Writing ref tablePositionReachedHandlers without that prefix would swap
                // the local instead, and the subscription would be lost without any error.
                tablePositionReachedHandler tablePositionReachedHandlers = this.tablePositionReachedHandlers;
                // Each pass is one attempt. The loop repeats only when another thread changed the
                // field between the snapshot and the exchange, and each such retry means that
                // other thread's change went through.
                do
                {
                    // On the first pass the snapshot is the value read just above. On later passes
                    // it is the newer list returned by the failed exchange.
                    handler = tablePositionReachedHandlers;
                    // Delegate.Combine returns the base Delegate type, hence the cast, which
                    // cannot fail because both operands have this event's type. With a null
                    // snapshot it returns value itself; with a null value it returns the snapshot,
                    // so adding null leaves the event unchanged.
                    tablePositionReachedHandler newList = (tablePositionReachedHandler) Delegate.Combine(handler, value);
                    // CompareExchange writes newList only if the field still holds the snapshot,
                    // and it returns what the field held. Example: the field holds A, and two
                    // threads add B and C at once, both taking A as snapshot. Thread 1 swaps in
                    // A+B, gets A back and stops. Thread 2 finds A+B, writes nothing, gets A+B
                    // back, loops, builds A+B+C and succeeds. Both subscriptions survive.
                    tablePositionReachedHandlers = System.Threading.Interlocked.CompareExchange<tablePositionReachedHandler>(ref this.tablePositionReachedHandlers, newList, handler);
                }
                while (tablePositionReachedHandlers != handler);
            }
            // Removing a delegate that was never added, or removing one twice, is harmless.
            // Delegate.Remove then returns the snapshot unchanged, and the exchange puts the same
            // list back.
            remove
            {
                // As in add, this holds the snapshot, and value is the handler to take out.
                tablePositionReachedHandler handler;
                tablePositionReachedHandler tablePositionReachedHandlers = this.tablePositionReachedHandlers;
                do
                {
                    handler = tablePositionReachedHandlers;
                    // Delegate.Remove drops the last occurrence only. Example: with A+B+A,
                    // removing A leaves A+B. Removing the only entry of a one-handler list returns
                    // null, which puts the event back into its no-handler state.
                    tablePositionReachedHandler newList = (tablePositionReachedHandler) Delegate.Remove(handler, value);
                    // The exchange succeeds only against the snapshot the removal was computed
                    // from. A handler that another thread adds meanwhile therefore cannot be
                    // discarded by this removal.
                    tablePositionReachedHandlers = System.Threading.Interlocked.CompareExchange<tablePositionReachedHandler>(ref this.tablePositionReachedHandlers, newList, handler);
                }
                while (tablePositionReachedHandlers != handler);
            }
        }

        /// <summary>
        /// This event has its own field, so changing its subscribers never contends with
        /// TablePositionReached or any other event in the class.
        /// </summary>
        public event tableAlignedHandler TableAligned
        {
            // No lock is taken here, so subscribing cannot block or deadlock against another
            // thread, whatever locks that thread holds.
            add
            {
                tableAlignedHandler handler;
                // The field is read once, before the loop. After a failed exchange, the loop
                // reuses the value that CompareExchange returned, so no second plain read is
                // needed.
                tableAlignedHandler tableAlignedHandlers = this.tableAlignedHandlers;
                do
                {
                    handler = tableAlignedHandlers;
                    // Combine builds a new list every time. Example: snapshot H1 and value H2 give
                    // a new H1+H2, while H1 stays valid for any thread still holding it. If the
                    // exchange fails, that pass's new list is simply dropped.
                    tableAlignedHandler newList = (tableAlignedHandler) Delegate.Combine(handler, value);
                    // CompareExchange<T> requires a reference type, which every delegate type is.
                    // It compares the field with the snapshot and then either writes newList or
                    // leaves the field alone.
                    tableAlignedHandlers = System.Threading.Interlocked.CompareExchange<tableAlignedHandler>(ref this.tableAlignedHandlers, newList, handler);
                }
                while (tableAlignedHandlers != handler);
            }
            // Removal uses the same retry loop, so concurrent add and remove calls on this event
            // take effect one after another and are never built from an outdated snapshot.
            remove
            {
                tableAlignedHandler handler;
                tableAlignedHandler tableAlignedHandlers = this.tableAlignedHandlers;
                do
                {
                    handler = tableAlignedHandlers;
                    // Matching uses delegate equality, not object identity. A delegate created
                    // anew from the same target and method as a subscribed one still removes that
                    // entry; one that differs in target or method leaves the list unchanged.
                    tableAlignedHandler newList = (tableAlignedHandler) Delegate.Remove(handler, value);
                    // If this exchange fails, the newer list it returns becomes the next snapshot,
                    // and the removal is computed again from it.
                    tableAlignedHandlers = System.Threading.Interlocked.CompareExchange<tableAlignedHandler>(ref this.tableAlignedHandlers, newList, handler);
                }
                while (tableAlignedHandlers != handler);
            }
        }

        /// <summary>
        /// A multicast delegate may be passed as value. Combine appends all of its entries, in
        /// their own order, as one block after the existing entries.
        /// </summary>
        public event APRSentToTableHandler APRSentToTable
        {
            add
            {
                APRSentToTableHandler handler;
                APRSentToTableHandler aprSentToTableHandlers = this.aprSentToTableHandlers;
                do
                {
                    handler = aprSentToTableHandlers;
                    // Example: snapshot X and value Y+Z give X+Y+Z, and a later raise calls X,
                    // then Y, then Z.
                    APRSentToTableHandler newList = (APRSentToTableHandler) Delegate.Combine(handler, value);
                    aprSentToTableHandlers = System.Threading.Interlocked.CompareExchange<APRSentToTableHandler>(ref this.aprSentToTableHandlers, newList, handler);
                }
                while (aprSentToTableHandlers != handler);
            }
            remove
            {
                APRSentToTableHandler handler;
                APRSentToTableHandler aprSentToTableHandlers = this.aprSentToTableHandlers;
                do
                {
                    handler = aprSentToTableHandlers;
                    // A multicast value is removed only where its entries appear as one contiguous
                    // block. Example: from X+Y+Z, removing Y+Z leaves X; from Y+X+Z, removing Y+Z
                    // finds no block and returns the list unchanged.
                    APRSentToTableHandler newList = (APRSentToTableHandler) Delegate.Remove(handler, value);
                    // Because the result is published in one exchange, no other thread can read a
                    // list from which only part of a removed block is missing.
                    aprSentToTableHandlers = System.Threading.Interlocked.CompareExchange<APRSentToTableHandler>(ref this.aprSentToTableHandlers, newList, handler);
                }
                while (aprSentToTableHandlers != handler);
            }
        }

        /// <summary>
        /// Delegate.Combine throws when it is given two different delegate types. Here value is
        /// already typed as EmergencyButtonStateHandler, so the combine and the cast that follows
        /// always match.
        /// </summary>
        public event EmergencyButtonStateHandler EmergencyButtonState
        {
            add
            {
                EmergencyButtonStateHandler handler;
                EmergencyButtonStateHandler emergencyButtonStateHandlers = this.emergencyButtonStateHandlers;
                do
                {
                    handler = emergencyButtonStateHandlers;
                    EmergencyButtonStateHandler newList = (EmergencyButtonStateHandler) Delegate.Combine(handler, value);
                    // If the exchange returns the snapshot itself, the new list is in place and
                    // the while test ends the loop.
                    emergencyButtonStateHandlers = System.Threading.Interlocked.CompareExchange<EmergencyButtonStateHandler>(ref this.emergencyButtonStateHandlers, newList, handler);
                }
                while (emergencyButtonStateHandlers != handler);
            }
            remove
            {
                EmergencyButtonStateHandler handler;
                EmergencyButtonStateHandler emergencyButtonStateHandlers = this.emergencyButtonStateHandlers;
                do
                {
                    handler = emergencyButtonStateHandlers;
                    // If another thread removes a handler after this pass took its snapshot, this
                    // pass's result is out of date; the exchange detects the change and the loop
                    // computes the removal again.
                    EmergencyButtonStateHandler newList = (EmergencyButtonStateHandler) Delegate.Remove(handler, value);
                    emergencyButtonStateHandlers = System.Threading.Interlocked.CompareExchange<EmergencyButtonStateHandler>(ref this.emergencyButtonStateHandlers, newList, handler);
                }
                while (emergencyButtonStateHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on serviceKeyHandlers.
        /// </summary>
        public event ServiceKeyHandler ServiceKey
        {
            add
            {
                ServiceKeyHandler handler;
                ServiceKeyHandler serviceKeyHandlers = this.serviceKeyHandlers;
                do
                {
                    handler = serviceKeyHandlers;
                    // With a null field, meaning no handlers yet, Combine returns value itself, so
                    // the field then holds the caller's own delegate object.
                    ServiceKeyHandler newList = (ServiceKeyHandler) Delegate.Combine(handler, value);
                    serviceKeyHandlers = System.Threading.Interlocked.CompareExchange<ServiceKeyHandler>(ref this.serviceKeyHandlers, newList, handler);
                }
                while (serviceKeyHandlers != handler);
            }
            remove
            {
                ServiceKeyHandler handler;
                ServiceKeyHandler serviceKeyHandlers = this.serviceKeyHandlers;
                do
                {
                    handler = serviceKeyHandlers;
                    // With a null field there is nothing to remove. Remove(null, value) gives
                    // null, the exchange finds null and stores null again, and the loop ends after
                    // one pass.
                    ServiceKeyHandler newList = (ServiceKeyHandler) Delegate.Remove(handler, value);
                    serviceKeyHandlers = System.Threading.Interlocked.CompareExchange<ServiceKeyHandler>(ref this.serviceKeyHandlers, newList, handler);
                }
                while (serviceKeyHandlers != handler);
            }
        }

        /// <summary>
        /// Each attempt builds its new list before trying to publish it. Under heavy contention,
        /// several lists may be built and dropped before one succeeds; this costs allocations but
        /// does not change the result.
        /// </summary>
        public event LoadingAPRHandler LoadingAPR
        {
            add
            {
                LoadingAPRHandler handler;
                LoadingAPRHandler loadingAPRHandlers = this.loadingAPRHandlers;
                do
                {
                    handler = loadingAPRHandlers;
                    LoadingAPRHandler newList = (LoadingAPRHandler) Delegate.Combine(handler, value);
                    loadingAPRHandlers = System.Threading.Interlocked.CompareExchange<LoadingAPRHandler>(ref this.loadingAPRHandlers, newList, handler);
                }
                while (loadingAPRHandlers != handler);
            }
            remove
            {
                LoadingAPRHandler handler;
                LoadingAPRHandler loadingAPRHandlers = this.loadingAPRHandlers;
                do
                {
                    handler = loadingAPRHandlers;
                    // Removing the last handler returns null. Example: the field holds H,
                    // Remove(H, H) gives null, the exchange swaps H for null, and the event again
                    // has no handlers.
                    LoadingAPRHandler newList = (LoadingAPRHandler) Delegate.Remove(handler, value);
                    loadingAPRHandlers = System.Threading.Interlocked.CompareExchange<LoadingAPRHandler>(ref this.loadingAPRHandlers, newList, handler);
                }
                while (loadingAPRHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on directModeInputActivatedHandlers.
        /// </summary>
        public event DirectModeInputActivatedHandler DirectModeInputActivated
        {
            add
            {
                DirectModeInputActivatedHandler handler;
                DirectModeInputActivatedHandler directModeInputActivatedHandlers = this.directModeInputActivatedHandlers;
                do
                {
                    handler = directModeInputActivatedHandlers;
                    DirectModeInputActivatedHandler newList = (DirectModeInputActivatedHandler) Delegate.Combine(handler, value);
                    // Interlocked operations act as a full memory fence, so the new list is
                    // published together with the write that puts it in the field.
                    directModeInputActivatedHandlers = System.Threading.Interlocked.CompareExchange<DirectModeInputActivatedHandler>(ref this.directModeInputActivatedHandlers, newList, handler);
                }
                while (directModeInputActivatedHandlers != handler);
            }
            remove
            {
                DirectModeInputActivatedHandler handler;
                DirectModeInputActivatedHandler directModeInputActivatedHandlers = this.directModeInputActivatedHandlers;
                do
                {
                    handler = directModeInputActivatedHandlers;
                    // Passing null as value makes Delegate.Remove return the snapshot unchanged,
                    // so unsubscribing null changes nothing.
                    DirectModeInputActivatedHandler newList = (DirectModeInputActivatedHandler) Delegate.Remove(handler, value);
                    directModeInputActivatedHandlers = System.Threading.Interlocked.CompareExchange<DirectModeInputActivatedHandler>(ref this.directModeInputActivatedHandlers, newList, handler);
                }
                while (directModeInputActivatedHandlers != handler);
            }
        }

        public event radReleasedHandler RadReleased
        {
            add
            {
                radReleasedHandler handler;
                radReleasedHandler radReleasedHandlers = this.radReleasedHandlers;
                do
                {
                    handler = radReleasedHandlers;
                    // Duplicates are kept. Example: snapshot R and value R give R+R, and one later
                    // removal of R leaves a single R.
                    radReleasedHandler newList = (radReleasedHandler) Delegate.Combine(handler, value);
                    radReleasedHandlers = System.Threading.Interlocked.CompareExchange<radReleasedHandler>(ref this.radReleasedHandlers, newList, handler);
                }
                while (radReleasedHandlers != handler);
            }
            remove
            {
                radReleasedHandler handler;
                radReleasedHandler radReleasedHandlers = this.radReleasedHandlers;
                do
                {
                    handler = radReleasedHandlers;
                    // Each removal takes out one entry, so a handler added twice needs two
                    // removals before it stops being called.
                    radReleasedHandler newList = (radReleasedHandler) Delegate.Remove(handler, value);
                    radReleasedHandlers = System.Threading.Interlocked.CompareExchange<radReleasedHandler>(ref this.radReleasedHandlers, newList, handler);
                }
                while (radReleasedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on microPressedHandlers.
        /// </summary>
        public event MicroPressedHandler MicroPressed
        {
            add
            {
                MicroPressedHandler handler;
                MicroPressedHandler microPressedHandlers = this.microPressedHandlers;
                do
                {
                    handler = microPressedHandlers;
                    // The stored list keeps a reference to each handler's target object, so that
                    // object stays reachable for as long as it is subscribed.
                    MicroPressedHandler newList = (MicroPressedHandler) Delegate.Combine(handler, value);
                    microPressedHandlers = System.Threading.Interlocked.CompareExchange<MicroPressedHandler>(ref this.microPressedHandlers, newList, handler);
                }
                while (microPressedHandlers != handler);
            }
            remove
            {
                MicroPressedHandler handler;
                MicroPressedHandler microPressedHandlers = this.microPressedHandlers;
                do
                {
                    handler = microPressedHandlers;
                    // Removing the handler drops that reference from the new list. The old list,
                    // and any thread still holding it, keeps the target reachable until that list
                    // is no longer used.
                    MicroPressedHandler newList = (MicroPressedHandler) Delegate.Remove(handler, value);
                    microPressedHandlers = System.Threading.Interlocked.CompareExchange<MicroPressedHandler>(ref this.microPressedHandlers, newList, handler);
                }
                while (microPressedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on socketConnexionFailedHandlers.
        /// </summary>
        public event socketConnexionFailedHandler SocketConnexionFailed
        {
            add
            {
                socketConnexionFailedHandler handler;
                socketConnexionFailedHandler socketConnexionFailedHandlers = this.socketConnexionFailedHandlers;
                do
                {
                    handler = socketConnexionFailedHandlers;
                    socketConnexionFailedHandler newList = (socketConnexionFailedHandler) Delegate.Combine(handler, value);
                    socketConnexionFailedHandlers = System.Threading.Interlocked.CompareExchange<socketConnexionFailedHandler>(ref this.socketConnexionFailedHandlers, newList, handler);
                }
                while (socketConnexionFailedHandlers != handler);
            }
            remove
            {
                socketConnexionFailedHandler handler;
                socketConnexionFailedHandler socketConnexionFailedHandlers = this.socketConnexionFailedHandlers;
                do
                {
                    handler = socketConnexionFailedHandlers;
                    // A thread that read the field before this removal still holds the old list,
                    // so the removed handler can still be called once from that copy.
                    socketConnexionFailedHandler newList = (socketConnexionFailedHandler) Delegate.Remove(handler, value);
                    // After this exchange succeeds, any thread that reads the field gets the list
                    // without the handler.
                    socketConnexionFailedHandlers = System.Threading.Interlocked.CompareExchange<socketConnexionFailedHandler>(ref this.socketConnexionFailedHandlers, newList, handler);
                }
                while (socketConnexionFailedHandlers != handler);
            }
        }

        /// <summary>
        /// The backing field is belvevexSocketConnexionFailedEventHandlers. Both accessors and both
        /// ref arguments must keep naming that same field if either name is changed.
        /// </summary>
        public event BELVEVEXSocketConnexionFailedHandler BELVEVEXSocketConnexionFailedEvent
        {
            add
            {
                BELVEVEXSocketConnexionFailedHandler handler;
                BELVEVEXSocketConnexionFailedHandler belvevexSocketConnexionFailedEventHandlers = this.belvevexSocketConnexionFailedEventHandlers;
                do
                {
                    handler = belvevexSocketConnexionFailedEventHandlers;
                    // Combine against this event's own snapshot: the list is separate from
                    // SocketConnexionFailed, and a handler added here is not added there.
                    BELVEVEXSocketConnexionFailedHandler newList = (BELVEVEXSocketConnexionFailedHandler) Delegate.Combine(handler, value);
                    belvevexSocketConnexionFailedEventHandlers = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionFailedHandler>(ref this.belvevexSocketConnexionFailedEventHandlers, newList, handler);
                }
                while (belvevexSocketConnexionFailedEventHandlers != handler);
            }
            remove
            {
                BELVEVEXSocketConnexionFailedHandler handler;
                BELVEVEXSocketConnexionFailedHandler belvevexSocketConnexionFailedEventHandlers = this.belvevexSocketConnexionFailedEventHandlers;
                do
                {
                    handler = belvevexSocketConnexionFailedEventHandlers;
                    // Removal affects only this event's list. The same handler subscribed to
                    // SocketConnexionFailed stays there.
                    BELVEVEXSocketConnexionFailedHandler newList = (BELVEVEXSocketConnexionFailedHandler) Delegate.Remove(handler, value);
                    belvevexSocketConnexionFailedEventHandlers = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionFailedHandler>(ref this.belvevexSocketConnexionFailedEventHandlers, newList, handler);
                }
                while (belvevexSocketConnexionFailedEventHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on socketConnexionEstablishedHandlers.
        /// </summary>
        public event socketConnexionEstablishedHandler SocketConnexionEstablished
        {
            add
            {
                socketConnexionEstablishedHandler handler;
                socketConnexionEstablishedHandler socketConnexionEstablishedHandlers = this.socketConnexionEstablishedHandlers;
                do
                {
                    handler = socketConnexionEstablishedHandlers;
                    // A thread that read the field before this add completes still holds the old
                    // list, so it does not call the new handler; later reads of the field include
                    // it.
                    socketConnexionEstablishedHandler newList = (socketConnexionEstablishedHandler) Delegate.Combine(handler, value);
                    socketConnexionEstablishedHandlers = System.Threading.Interlocked.CompareExchange<socketConnexionEstablishedHandler>(ref this.socketConnexionEstablishedHandlers, newList, handler);
                }
                while (socketConnexionEstablishedHandlers != handler);
            }
            remove
            {
                socketConnexionEstablishedHandler handler;
                socketConnexionEstablishedHandler socketConnexionEstablishedHandlers = this.socketConnexionEstablishedHandlers;
                do
                {
                    handler = socketConnexionEstablishedHandlers;
                    socketConnexionEstablishedHandler newList = (socketConnexionEstablishedHandler) Delegate.Remove(handler, value);
                    socketConnexionEstablishedHandlers = System.Threading.Interlocked.CompareExchange<socketConnexionEstablishedHandler>(ref this.socketConnexionEstablishedHandlers, newList, handler);
                }
                while (socketConnexionEstablishedHandlers != handler);
            }
        }

        /// <summary>
        /// This event has a separate field from SocketConnexionEstablished, so each one must be
        /// subscribed to on its own.
        /// </summary>
        public event BELVEVEXSocketConnexionEstablishedHandler BELVEVEXSocketConnexionEstablished
        {
            add
            {
                BELVEVEXSocketConnexionEstablishedHandler handler;
                BELVEVEXSocketConnexionEstablishedHandler belvevexSocketConnexionEstablishedHandlers = this.belvevexSocketConnexionEstablishedHandlers;
                do
                {
                    handler = belvevexSocketConnexionEstablishedHandlers;
                    // Example: with the field null and value E, newList is E, and a successful
                    // exchange makes E the only handler.
                    BELVEVEXSocketConnexionEstablishedHandler newList = (BELVEVEXSocketConnexionEstablishedHandler) Delegate.Combine(handler, value);
                    belvevexSocketConnexionEstablishedHandlers = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionEstablishedHandler>(ref this.belvevexSocketConnexionEstablishedHandlers, newList, handler);
                }
                while (belvevexSocketConnexionEstablishedHandlers != handler);
            }
            remove
            {
                BELVEVEXSocketConnexionEstablishedHandler handler;
                BELVEVEXSocketConnexionEstablishedHandler belvevexSocketConnexionEstablishedHandlers = this.belvevexSocketConnexionEstablishedHandlers;
                do
                {
                    handler = belvevexSocketConnexionEstablishedHandlers;
                    // Removing E from a list that holds only E returns null, which empties the
                    // field again.
                    BELVEVEXSocketConnexionEstablishedHandler newList = (BELVEVEXSocketConnexionEstablishedHandler) Delegate.Remove(handler, value);
                    belvevexSocketConnexionEstablishedHandlers = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketConnexionEstablishedHandler>(ref this.belvevexSocketConnexionEstablishedHandlers, newList, handler);
                }
                while (belvevexSocketConnexionEstablishedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on tableErrorHandlers.
        /// </summary>
        public event TableErrorHandler TableError
        {
            add
            {
                TableErrorHandler handler;
                TableErrorHandler tableErrorHandlers = this.tableErrorHandlers;
                do
                {
                    handler = tableErrorHandlers;
                    // Each new entry goes at the end. Example: A, then B, then C gives A+B+C.
                    TableErrorHandler newList = (TableErrorHandler) Delegate.Combine(handler, value);
                    tableErrorHandlers = System.Threading.Interlocked.CompareExchange<TableErrorHandler>(ref this.tableErrorHandlers, newList, handler);
                }
                while (tableErrorHandlers != handler);
            }
            remove
            {
                TableErrorHandler handler;
                TableErrorHandler tableErrorHandlers = this.tableErrorHandlers;
                do
                {
                    handler = tableErrorHandlers;
                    // The remaining entries keep their relative order. Example: removing B from
                    // A+B+C leaves A+C, so A still runs before C.
                    TableErrorHandler newList = (TableErrorHandler) Delegate.Remove(handler, value);
                    tableErrorHandlers = System.Threading.Interlocked.CompareExchange<TableErrorHandler>(ref this.tableErrorHandlers, newList, handler);
                }
                while (tableErrorHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on unresettableErrorHandlers.
        /// </summary>
        public event UnresettableErrorHandler UnresettableError
        {
            add
            {
                UnresettableErrorHandler handler;
                UnresettableErrorHandler unresettableErrorHandlers = this.unresettableErrorHandlers;
                do
                {
                    handler = unresettableErrorHandlers;
                    // The list object built here is never changed afterwards, so a list that is
                    // already being invoked is not affected by later adds or removes.
                    UnresettableErrorHandler newList = (UnresettableErrorHandler) Delegate.Combine(handler, value);
                    unresettableErrorHandlers = System.Threading.Interlocked.CompareExchange<UnresettableErrorHandler>(ref this.unresettableErrorHandlers, newList, handler);
                }
                while (unresettableErrorHandlers != handler);
            }
            remove
            {
                UnresettableErrorHandler handler;
                UnresettableErrorHandler unresettableErrorHandlers = this.unresettableErrorHandlers;
                do
                {
                    handler = unresettableErrorHandlers;
                    // A handler can unsubscribe itself while the list is being invoked. The
                    // running list still contains it, and it is no longer called from lists read
                    // after this exchange.
                    UnresettableErrorHandler newList = (UnresettableErrorHandler) Delegate.Remove(handler, value);
                    unresettableErrorHandlers = System.Threading.Interlocked.CompareExchange<UnresettableErrorHandler>(ref this.unresettableErrorHandlers, newList, handler);
                }
                while (unresettableErrorHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on tableWarningHandlers.
        /// </summary>
        public event TableWarningHandler TableWarning
        {
            add
            {
                TableWarningHandler handler;
                TableWarningHandler tableWarningHandlers = this.tableWarningHandlers;
                do
                {
                    handler = tableWarningHandlers;
                    // The same method bound to two different objects gives two unequal delegates,
                    // and both stay in the list as separate entries.
                    TableWarningHandler newList = (TableWarningHandler) Delegate.Combine(handler, value);
                    tableWarningHandlers = System.Threading.Interlocked.CompareExchange<TableWarningHandler>(ref this.tableWarningHandlers, newList, handler);
                }
                while (tableWarningHandlers != handler);
            }
            remove
            {
                TableWarningHandler handler;
                TableWarningHandler tableWarningHandlers = this.tableWarningHandlers;
                do
                {
                    handler = tableWarningHandlers;
                    // Example: with P.M + Q.M, removing a delegate for P.M leaves Q.M, because
                    // equality also compares the target object.
                    TableWarningHandler newList = (TableWarningHandler) Delegate.Remove(handler, value);
                    tableWarningHandlers = System.Threading.Interlocked.CompareExchange<TableWarningHandler>(ref this.tableWarningHandlers, newList, handler);
                }
                while (tableWarningHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on moverStatusReceivedHandlers.
        /// </summary>
        public event MoverStatusReceivedHandler MoverStatusReceived
        {
            add
            {
                MoverStatusReceivedHandler handler;
                MoverStatusReceivedHandler moverStatusReceivedHandlers = this.moverStatusReceivedHandlers;
                do
                {
                    handler = moverStatusReceivedHandlers;
                    MoverStatusReceivedHandler newList = (MoverStatusReceivedHandler) Delegate.Combine(handler, value);
                    // Example with three threads adding at once from snapshot S: one exchange
                    // succeeds and the other two get back the new list and retry. On the next
                    // round one more succeeds, and the last thread succeeds on its third pass.
                    moverStatusReceivedHandlers = System.Threading.Interlocked.CompareExchange<MoverStatusReceivedHandler>(ref this.moverStatusReceivedHandlers, newList, handler);
                }
                while (moverStatusReceivedHandlers != handler);
            }
            remove
            {
                MoverStatusReceivedHandler handler;
                MoverStatusReceivedHandler moverStatusReceivedHandlers = this.moverStatusReceivedHandlers;
                do
                {
                    handler = moverStatusReceivedHandlers;
                    MoverStatusReceivedHandler newList = (MoverStatusReceivedHandler) Delegate.Remove(handler, value);
                    // Removal retries in the same way, so each concurrent remove is applied to the
                    // latest list in turn.
                    moverStatusReceivedHandlers = System.Threading.Interlocked.CompareExchange<MoverStatusReceivedHandler>(ref this.moverStatusReceivedHandlers, newList, handler);
                }
                while (moverStatusReceivedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on imagerTypeReceivedHandlers.
        /// </summary>
        public event ImagerTypeReceivedHandler ImagerTypeReceived
        {
            add
            {
                ImagerTypeReceivedHandler handler;
                ImagerTypeReceivedHandler imagerTypeReceivedHandlers = this.imagerTypeReceivedHandlers;
                do
                {
                    handler = imagerTypeReceivedHandlers;
                    // A delegate to a static method has no target object. It is combined like any
                    // other entry.
                    ImagerTypeReceivedHandler newList = (ImagerTypeReceivedHandler) Delegate.Combine(handler, value);
                    imagerTypeReceivedHandlers = System.Threading.Interlocked.CompareExchange<ImagerTypeReceivedHandler>(ref this.imagerTypeReceivedHandlers, newList, handler);
                }
                while (imagerTypeReceivedHandlers != handler);
            }
            remove
            {
                ImagerTypeReceivedHandler handler;
                ImagerTypeReceivedHandler imagerTypeReceivedHandlers = this.imagerTypeReceivedHandlers;
                do
                {
                    handler = imagerTypeReceivedHandlers;
                    // A static-method delegate is matched by its method alone, so a newly created
                    // delegate to the same static method removes it.
                    ImagerTypeReceivedHandler newList = (ImagerTypeReceivedHandler) Delegate.Remove(handler, value);
                    imagerTypeReceivedHandlers = System.Threading.Interlocked.CompareExchange<ImagerTypeReceivedHandler>(ref this.imagerTypeReceivedHandlers, newList, handler);
                }
                while (imagerTypeReceivedHandlers != handler);
            }
        }

        /// <summary>
        /// Add and remove on this event share one field, so they contend with each other just as
        /// two adds do.
        /// </summary>
        public event InformationPacketReceivedHandler InformationPacketReceived
        {
            add
            {
                InformationPacketReceivedHandler handler;
                InformationPacketReceivedHandler informationPacketReceivedHandlers = this.informationPacketReceivedHandlers;
                do
                {
                    handler = informationPacketReceivedHandlers;
                    InformationPacketReceivedHandler newList = (InformationPacketReceivedHandler) Delegate.Combine(handler, value);
                    // Example: the field holds A; one thread adds B while another removes A. If
                    // the add publishes A+B first, the removal's exchange fails, it retries from
                    // A+B and ends with B.
                    informationPacketReceivedHandlers = System.Threading.Interlocked.CompareExchange<InformationPacketReceivedHandler>(ref this.informationPacketReceivedHandlers, newList, handler);
                }
                while (informationPacketReceivedHandlers != handler);
            }
            remove
            {
                InformationPacketReceivedHandler handler;
                InformationPacketReceivedHandler informationPacketReceivedHandlers = this.informationPacketReceivedHandlers;
                do
                {
                    handler = informationPacketReceivedHandlers;
                    InformationPacketReceivedHandler newList = (InformationPacketReceivedHandler) Delegate.Remove(handler, value);
                    // If the removal wins instead, the field becomes null, the add retries from
                    // null and ends with B. Either order gives the same final list.
                    informationPacketReceivedHandlers = System.Threading.Interlocked.CompareExchange<InformationPacketReceivedHandler>(ref this.informationPacketReceivedHandlers, newList, handler);
                }
                while (informationPacketReceivedHandlers != handler);
            }
        }

        /// <summary>
        /// Same lock-free accessors, separate from BELVEVEXSocketIsOpening.
        /// </summary>
        public event SocketIsOpeningHandler SocketIsOpening
        {
            // The add accessor follows the same pattern, on socketIsOpeningHandlers.
            add
            {
                SocketIsOpeningHandler handler;
                SocketIsOpeningHandler socketIsOpeningHandlers = this.socketIsOpeningHandlers;
                do
                {
                    handler = socketIsOpeningHandlers;
                    // Combining null with null gives null, so adding null to an empty event leaves
                    // the field null.
                    SocketIsOpeningHandler newList = (SocketIsOpeningHandler) Delegate.Combine(handler, value);
                    socketIsOpeningHandlers = System.Threading.Interlocked.CompareExchange<SocketIsOpeningHandler>(ref this.socketIsOpeningHandlers, newList, handler);
                }
                while (socketIsOpeningHandlers != handler);
            }
            remove
            {
                SocketIsOpeningHandler handler;
                SocketIsOpeningHandler socketIsOpeningHandlers = this.socketIsOpeningHandlers;
                do
                {
                    handler = socketIsOpeningHandlers;
                    // Removing from a null field with any value gives null again, so the field
                    // stays empty.
                    SocketIsOpeningHandler newList = (SocketIsOpeningHandler) Delegate.Remove(handler, value);
                    socketIsOpeningHandlers = System.Threading.Interlocked.CompareExchange<SocketIsOpeningHandler>(ref this.socketIsOpeningHandlers, newList, handler);
                }
                while (socketIsOpeningHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on belvevexSocketIsOpeningHandlers.
        /// </summary>
        public event BELVEVEXSocketIsOpeningHandler BELVEVEXSocketIsOpening
        {
            add
            {
                BELVEVEXSocketIsOpeningHandler handler;
                BELVEVEXSocketIsOpeningHandler belvevexSocketIsOpeningHandlers = this.belvevexSocketIsOpeningHandlers;
                do
                {
                    handler = belvevexSocketIsOpeningHandlers;
                    BELVEVEXSocketIsOpeningHandler newList = (BELVEVEXSocketIsOpeningHandler) Delegate.Combine(handler, value);
                    // The returned list is stored back into the local, so the while test compares
                    // what the field held with the snapshot this pass used.
                    belvevexSocketIsOpeningHandlers = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketIsOpeningHandler>(ref this.belvevexSocketIsOpeningHandlers, newList, handler);
                }
                while (belvevexSocketIsOpeningHandlers != handler);
            }
            remove
            {
                BELVEVEXSocketIsOpeningHandler handler;
                BELVEVEXSocketIsOpeningHandler belvevexSocketIsOpeningHandlers = this.belvevexSocketIsOpeningHandlers;
                do
                {
                    handler = belvevexSocketIsOpeningHandlers;
                    BELVEVEXSocketIsOpeningHandler newList = (BELVEVEXSocketIsOpeningHandler) Delegate.Remove(handler, value);
                    // After a successful exchange the local equals the snapshot and the loop
                    // exits; otherwise the local already holds the next snapshot.
                    belvevexSocketIsOpeningHandlers = System.Threading.Interlocked.CompareExchange<BELVEVEXSocketIsOpeningHandler>(ref this.belvevexSocketIsOpeningHandlers, newList, handler);
                }
                while (belvevexSocketIsOpeningHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on imageFlipChangedHandlers.
        /// </summary>
        public event ImageFlipChangedHandler ImageFlipChanged
        {
            add
            {
                ImageFlipChangedHandler handler;
                ImageFlipChangedHandler imageFlipChangedHandlers = this.imageFlipChangedHandlers;
                do
                {
                    handler = imageFlipChangedHandlers;
                    // A handler added while the event is being raised is not in the list being
                    // invoked; it is first called from lists read after this exchange.
                    ImageFlipChangedHandler newList = (ImageFlipChangedHandler) Delegate.Combine(handler, value);
                    imageFlipChangedHandlers = System.Threading.Interlocked.CompareExchange<ImageFlipChangedHandler>(ref this.imageFlipChangedHandlers, newList, handler);
                }
                while (imageFlipChangedHandlers != handler);
            }
            remove
            {
                ImageFlipChangedHandler handler;
                ImageFlipChangedHandler imageFlipChangedHandlers = this.imageFlipChangedHandlers;
                do
                {
                    handler = imageFlipChangedHandlers;
                    // Removing a handler that appears once leaves every other entry in place, in
                    // the same order.
                    ImageFlipChangedHandler newList = (ImageFlipChangedHandler) Delegate.Remove(handler, value);
                    imageFlipChangedHandlers = System.Threading.Interlocked.CompareExchange<ImageFlipChangedHandler>(ref this.imageFlipChangedHandlers, newList, handler);
                }
                while (imageFlipChangedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on collimatorAutoModeHandlers.
        /// </summary>
        public event CollimatorAutoModeHandler CollimatorAutoMode
        {
            add
            {
                CollimatorAutoModeHandler handler;
                CollimatorAutoModeHandler collimatorAutoModeHandlers = this.collimatorAutoModeHandlers;
                do
                {
                    handler = collimatorAutoModeHandlers;
                    // Combine keeps the order of value's own entries. Adding B+A to an empty field
                    // stores B+A, not A+B.
                    CollimatorAutoModeHandler newList = (CollimatorAutoModeHandler) Delegate.Combine(handler, value);
                    collimatorAutoModeHandlers = System.Threading.Interlocked.CompareExchange<CollimatorAutoModeHandler>(ref this.collimatorAutoModeHandlers, newList, handler);
                }
                while (collimatorAutoModeHandlers != handler);
            }
            remove
            {
                CollimatorAutoModeHandler handler;
                CollimatorAutoModeHandler collimatorAutoModeHandlers = this.collimatorAutoModeHandlers;
                do
                {
                    handler = collimatorAutoModeHandlers;
                    // Order matters for removal. With A+B in the field, removing A+B empties it,
                    // while removing B+A finds no matching block and leaves A+B.
                    CollimatorAutoModeHandler newList = (CollimatorAutoModeHandler) Delegate.Remove(handler, value);
                    collimatorAutoModeHandlers = System.Threading.Interlocked.CompareExchange<CollimatorAutoModeHandler>(ref this.collimatorAutoModeHandlers, newList, handler);
                }
                while (collimatorAutoModeHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on collimatorAutoKeyModeHandlers.
        /// </summary>
        public event CollimatorAutoKeyModeHandler CollimatorAutoKeyMode
        {
            add
            {
                CollimatorAutoKeyModeHandler handler;
                CollimatorAutoKeyModeHandler collimatorAutoKeyModeHandlers = this.collimatorAutoKeyModeHandlers;
                do
                {
                    handler = collimatorAutoKeyModeHandlers;
                    CollimatorAutoKeyModeHandler newList = (CollimatorAutoKeyModeHandler) Delegate.Combine(handler, value);
                    // A pass fails only because another thread's exchange changed the field, so
                    // some thread always makes progress even though no single call is bounded in
                    // passes.
                    collimatorAutoKeyModeHandlers = System.Threading.Interlocked.CompareExchange<CollimatorAutoKeyModeHandler>(ref this.collimatorAutoKeyModeHandlers, newList, handler);
                }
                while (collimatorAutoKeyModeHandlers != handler);
            }
            remove
            {
                CollimatorAutoKeyModeHandler handler;
                CollimatorAutoKeyModeHandler collimatorAutoKeyModeHandlers = this.collimatorAutoKeyModeHandlers;
                do
                {
                    handler = collimatorAutoKeyModeHandlers;
                    CollimatorAutoKeyModeHandler newList = (CollimatorAutoKeyModeHandler) Delegate.Remove(handler, value);
                    // The same holds for removal: a retry here means another add or remove on this
                    // event has just been published.
                    collimatorAutoKeyModeHandlers = System.Threading.Interlocked.CompareExchange<CollimatorAutoKeyModeHandler>(ref this.collimatorAutoKeyModeHandlers, newList, handler);
                }
                while (collimatorAutoKeyModeHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on collimatorFilterChangedHandlers.
        /// </summary>
        public event CollimatorFilterChangedHandler CollimatorFilterChanged
        {
            add
            {
                CollimatorFilterChangedHandler handler;
                CollimatorFilterChangedHandler collimatorFilterChangedHandlers = this.collimatorFilterChangedHandlers;
                do
                {
                    handler = collimatorFilterChangedHandlers;
                    // Example: adding F to F+G gives F+G+F, with F at both ends.
                    CollimatorFilterChangedHandler newList = (CollimatorFilterChangedHandler) Delegate.Combine(handler, value);
                    collimatorFilterChangedHandlers = System.Threading.Interlocked.CompareExchange<CollimatorFilterChangedHandler>(ref this.collimatorFilterChangedHandlers, newList, handler);
                }
                while (collimatorFilterChangedHandlers != handler);
            }
            remove
            {
                CollimatorFilterChangedHandler handler;
                CollimatorFilterChangedHandler collimatorFilterChangedHandlers = this.collimatorFilterChangedHandlers;
                do
                {
                    handler = collimatorFilterChangedHandlers;
                    // Removing F from F+G+F takes out the later F and leaves F+G.
                    CollimatorFilterChangedHandler newList = (CollimatorFilterChangedHandler) Delegate.Remove(handler, value);
                    collimatorFilterChangedHandlers = System.Threading.Interlocked.CompareExchange<CollimatorFilterChangedHandler>(ref this.collimatorFilterChangedHandlers, newList, handler);
                }
                while (collimatorFilterChangedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on movePressedEventHandlers.
        /// </summary>
        public event MovePressedEventHandler MovePressedEvent
        {
            add
            {
                MovePressedEventHandler handler;
                MovePressedEventHandler movePressedEventHandlers = this.movePressedEventHandlers;
                do
                {
                    handler = movePressedEventHandlers;
                    // Example: after adding X and then Y, the field holds X+Y.
                    MovePressedEventHandler newList = (MovePressedEventHandler) Delegate.Combine(handler, value);
                    movePressedEventHandlers = System.Threading.Interlocked.CompareExchange<MovePressedEventHandler>(ref this.movePressedEventHandlers, newList, handler);
                }
                while (movePressedEventHandlers != handler);
            }
            remove
            {
                MovePressedEventHandler handler;
                MovePressedEventHandler movePressedEventHandlers = this.movePressedEventHandlers;
                do
                {
                    handler = movePressedEventHandlers;
                    // Removing X from X+Y gives Y, a single-entry list, not null.
                    MovePressedEventHandler newList = (MovePressedEventHandler) Delegate.Remove(handler, value);
                    movePressedEventHandlers = System.Threading.Interlocked.CompareExchange<MovePressedEventHandler>(ref this.movePressedEventHandlers, newList, handler);
                }
                while (movePressedEventHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on gridStatusEventHandlers.
        /// </summary>
        public event GridStatusEventHandler GridStatusEvent
        {
            add
            {
                GridStatusEventHandler handler;
                GridStatusEventHandler gridStatusEventHandlers = this.gridStatusEventHandlers;
                do
                {
                    handler = gridStatusEventHandlers;
                    // The list holds the delegate passed in, so the caller can later remove either
                    // that same object or one equal to it.
                    GridStatusEventHandler newList = (GridStatusEventHandler) Delegate.Combine(handler, value);
                    gridStatusEventHandlers = System.Threading.Interlocked.CompareExchange<GridStatusEventHandler>(ref this.gridStatusEventHandlers, newList, handler);
                }
                while (gridStatusEventHandlers != handler);
            }
            remove
            {
                GridStatusEventHandler handler;
                GridStatusEventHandler gridStatusEventHandlers = this.gridStatusEventHandlers;
                do
                {
                    handler = gridStatusEventHandlers;
                    // Removal uses equality, so a delegate newly created from the same method and
                    // target as the subscribed one removes it.
                    GridStatusEventHandler newList = (GridStatusEventHandler) Delegate.Remove(handler, value);
                    gridStatusEventHandlers = System.Threading.Interlocked.CompareExchange<GridStatusEventHandler>(ref this.gridStatusEventHandlers, newList, handler);
                }
                while (gridStatusEventHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on tomographyEndedHandlers.
        /// </summary>
        public event TomographyEndedHandler TomographyEnded
        {
            add
            {
                TomographyEndedHandler handler;
                TomographyEndedHandler tomographyEndedHandlers = this.tomographyEndedHandlers;
                do
                {
                    handler = tomographyEndedHandlers;
                    TomographyEndedHandler newList = (TomographyEndedHandler) Delegate.Combine(handler, value);
                    // Publishing only when the field still equals the snapshot prevents a lost
                    // update, in which two adds both build from the same old list and one
                    // overwrites the other.
                    tomographyEndedHandlers = System.Threading.Interlocked.CompareExchange<TomographyEndedHandler>(ref this.tomographyEndedHandlers, newList, handler);
                }
                while (tomographyEndedHandlers != handler);
            }
            remove
            {
                TomographyEndedHandler handler;
                TomographyEndedHandler tomographyEndedHandlers = this.tomographyEndedHandlers;
                do
                {
                    handler = tomographyEndedHandlers;
                    TomographyEndedHandler newList = (TomographyEndedHandler) Delegate.Remove(handler, value);
                    // The same check stops a removal from writing back a list that lacks a handler
                    // another thread has just added.
                    tomographyEndedHandlers = System.Threading.Interlocked.CompareExchange<TomographyEndedHandler>(ref this.tomographyEndedHandlers, newList, handler);
                }
                while (tomographyEndedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on tomographyExamStartedHandlers.
        /// </summary>
        public event TomographyExamStartedHandler TomographyExamStarted
        {
            add
            {
                TomographyExamStartedHandler handler;
                TomographyExamStartedHandler tomographyExamStartedHandlers = this.tomographyExamStartedHandlers;
                do
                {
                    handler = tomographyExamStartedHandlers;
                    // Example: adding K twice and then L gives K+K+L.
                    TomographyExamStartedHandler newList = (TomographyExamStartedHandler) Delegate.Combine(handler, value);
                    tomographyExamStartedHandlers = System.Threading.Interlocked.CompareExchange<TomographyExamStartedHandler>(ref this.tomographyExamStartedHandlers, newList, handler);
                }
                while (tomographyExamStartedHandlers != handler);
            }
            remove
            {
                TomographyExamStartedHandler handler;
                TomographyExamStartedHandler tomographyExamStartedHandlers = this.tomographyExamStartedHandlers;
                do
                {
                    handler = tomographyExamStartedHandlers;
                    // Removing K from K+K+L gives K+L, so one K still runs before L.
                    TomographyExamStartedHandler newList = (TomographyExamStartedHandler) Delegate.Remove(handler, value);
                    tomographyExamStartedHandlers = System.Threading.Interlocked.CompareExchange<TomographyExamStartedHandler>(ref this.tomographyExamStartedHandlers, newList, handler);
                }
                while (tomographyExamStartedHandlers != handler);
            }
        }

        /// <summary>
        /// The accessors follow the same pattern, on tomographyNewExamAvailableHandlers.
        /// </summary>
        public event TomographyNewExamAvailableHandler TomographyNewExamAvailable
        {
            add
            {
                TomographyNewExamAvailableHandler handler;
                TomographyNewExamAvailableHandler tomographyNewExamAvailableHandlers = this.tomographyNewExamAvailableHandlers;
                do
                {
                    handler = tomographyNewExamAvailableHandlers;
                    TomographyNewExamAvailableHandler newList = (TomographyNewExamAvailableHandler) Delegate.Combine(handler, value);
                    // As in every add here: take a snapshot, combine, publish if unchanged,
                    // otherwise retry from the list that was returned.
                    tomographyNewExamAvailableHandlers = System.Threading.Interlocked.CompareExchange<TomographyNewExamAvailableHandler>(ref this.tomographyNewExamAvailableHandlers, newList, handler);
                }
                while (tomographyNewExamAvailableHandlers != handler);
            }
            remove
            {
                TomographyNewExamAvailableHandler handler;
                TomographyNewExamAvailableHandler tomographyNewExamAvailableHandlers = this.tomographyNewExamAvailableHandlers;
                do
                {
                    handler = tomographyNewExamAvailableHandlers;
                    // With N as the only handler, removing N gives null and the event is empty
                    // again.
                    TomographyNewExamAvailableHandler newList = (TomographyNewExamAvailableHandler) Delegate.Remove(handler, value);
                    // A successful exchange returns the snapshot, which ends the loop; a failed
                    // one supplies the newer list for the next pass.
                    tomographyNewExamAvailableHandlers = System.Threading.Interlocked.CompareExchange<TomographyNewExamAvailableHandler>(ref this.tomographyNewExamAvailableHandlers, newList, handler);
                }
                while (tomographyNewExamAvailableHandlers != handler);
            }
        }
    }
}
