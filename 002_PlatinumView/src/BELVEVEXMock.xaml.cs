/*
 * Bytes that UDPMock hands to decrypt are cut into packets by their header. A packet starting with
 * 0x80 is 3 bytes long; any other packet is its second byte plus 2. Each packet is decoded with
 * getOriginalBytes and published through NewPacketReceivedEvent, and the rest of the buffer is
 * processed recursively. A buffer too short for its declared packet gets a wrong-packet reply.
 * Acknowledgements are sent for some command packets unless isLazy is set. Any exception in this
 * processing is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// Mock peer for the BELVEVEX link: splits datagrams into packets, raises NewPacketReceivedEvent for
    /// each and, unless lazy, acknowledges some command packets.
    /// </summary>
    public class BELVEVEXMock : UDPMock
    {
        /// <summary>
        /// isLazy defaults to false, so acknowledgements are sent until setLazy(true) or a direct
        /// write to the field changes it.
        /// </summary>
        public bool isLazy;
        public delegate void NewPacketReceivedEventHandler(object sender, ObjectEventArgs<LinkedList<Byte>> e);
        private NewPacketReceivedEventHandler e_newpacketreceived;
        public event NewPacketReceivedEventHandler NewPacketReceivedEvent
        {
            // Lock-free subscribe loop: read the current delegate, combine it with the new one,
            // and publish with CompareExchange. If another thread changed the field in between,
            // retry with the fresh value.
            add
            {
                NewPacketReceivedEventHandler handler = e_newpacketreceived;
                NewPacketReceivedEventHandler newHandler;
                do
                {
                    newHandler = handler;
                    NewPacketReceivedEventHandler x = (NewPacketReceivedEventHandler)
                        Delegate.Combine(newHandler, value);
                    handler = System.Threading.Interlocked.
                        CompareExchange(ref e_newpacketreceived, x, newHandler);

                } while ((Object)handler != (Object)newHandler);
            }
            // Same compare-and-retry loop as add, but it uses Delegate.Remove to build the new
            // delegate.
            remove
            {
                NewPacketReceivedEventHandler handler = e_newpacketreceived;
                NewPacketReceivedEventHandler newHandler;
                do
                {
                    newHandler = handler;
                    NewPacketReceivedEventHandler x = (NewPacketReceivedEventHandler)
                        Delegate.Remove(newHandler, value);
                    handler = System.Threading.Interlocked.
                        CompareExchange(ref e_newpacketreceived, x, newHandler);

                } while ((Object)handler != (NewPacketReceivedEventHandler)newHandler);
            }
        }

        //constructeur d'une interface de mock pour l'application PlatinumView
        public BELVEVEXMock()
        {
        }

        private void decryptEntirePacket(Byte[] original)
        {
            LinkedList<Byte> new_packet = BELVEVEXWorkstationProtocolImplementation.getOriginalBytes(original);
            // With no subscribers the event is skipped, but the acknowledgement check below still
            // runs.
            if (this.e_newpacketreceived != null)
            {
                this.e_newpacketreceived(this, new ObjectEventArgs<LinkedList<Byte>>(new_packet));
            }
            // The checks use the decoded bytes, not the raw ones. A decoded packet of 0x80
            // followed by 0x01, 0x02 or 0xFF is answered with getAcknowledge(0).
            if(!isLazy && new_packet.ElementAt(0) == 0x80)
            {
                if(new_packet.ElementAt(1) == 0x01 || new_packet.ElementAt(1) == 0x02 || new_packet.ElementAt(1) == 0xFF)
                {
                    Byte[] ack_packet = BELVEVEXWorkstationProtocolImplementation.getAcknowledge(0);
                    this.SendToPlatinumView(ack_packet);
                }
            }
        }

        public void setLazy(bool lazy)
        {
            this.isLazy = lazy;
        }

        protected override void decrypt(byte[] original, int totalSize)
        {
            // Any exception, including ones thrown by event handlers or by sending, ends
            // processing of the rest of the buffer without a trace.
            try
            {
                int decryptedSize;
                // Example: a first byte of 0x80 gives 3 bytes. A first byte other than 0x80 with a
                // second byte of 5 gives 5 + 2 = 7 bytes.
                if (original[0] == (Byte)0x80)
                {
                    decryptedSize = 3;
                }
                else
                {
                    Byte second = original[1];
                    decryptedSize = second + 2;
                }
                // Example: if 4 bytes arrived but the header declares 7, a wrong-packet reply is
                // sent and the whole remainder is dropped.
                if (totalSize < decryptedSize)
                {
                    this.SendToPlatinumView(BELVEVEXWorkstationProtocolImplementation.getWrongPacketReceived());
                }
                else
                {
                    // The buffers are fixed at 512 bytes. decryptEntirePacket receives the packet
                    // at the front followed by zero padding. A remainder longer than 512 bytes
                    // throws, and the catch swallows it.
                    Byte[] currentPacket = new Byte[512];
                    Byte[] leftovers = new Byte[512];
                    int i = 0, j = 0;
                    while (i < decryptedSize)
                    {
                        currentPacket[j] = original[i];
                        i++;
                        j++;
                    }
                    decryptEntirePacket(currentPacket);
                    // Example: a 10-byte datagram starting with 0x80 yields a 3-byte packet. The
                    // other 7 bytes are copied to leftovers and decrypted by a recursive call, one
                    // level per embedded packet.
                    if (decryptedSize < totalSize)
                    {
                        j = 0;
                        while (i < totalSize)
                        {
                            leftovers[j] = original[i];
                            i++;
                            j++;
                        }
                        decrypt(leftovers, j);
                    }
                }
            }
            catch (Exception ex)
            { }
        }
    }
}
