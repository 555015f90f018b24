using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// Mock peer for the workstation link: splits each received datagram into single packets,
    /// raises NewPacketReceivedEvent for each, and answers a packet announced longer than the bytes
    /// received with an acknowledgement built from (1, 1).
    /// </summary>
    public class RennotoWSMock : UDPMock
    {
        public delegate void NewPacketReceivedEventHandler(object sender, ObjectEventArgs<LinkedList<Byte>> e);
        private NewPacketReceivedEventHandler e_newpacketreceived;
        public event NewPacketReceivedEventHandler NewPacketReceivedEvent
        {
            // Lock-free subscribe: retries until no other thread changed the delegate between the
            // read and the CompareExchange, so no concurrent subscription is lost.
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
            // Same retry loop as add, with Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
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
        public RennotoWSMock()
        {
        }

        private void decryptEntirePacket(byte[] original)
        {
            LinkedList<Byte> new_packet = RennotoProtocolImplementation.getOriginalBytes(original);
            // Copied read of the field is not used, so a handler removed on another thread between
            // the check and the call could leave it null.
            if(this.e_newpacketreceived != null)
            {
                this.e_newpacketreceived(this, new ObjectEventArgs<LinkedList<Byte>>(new_packet));
            }
        }


        //Ce type de paquet comporte plusieurs datagramme emboites (usuellement 2 ou 3).
        //La fonction va tous les decrypter un a un en parsant a chaque fois le decodage d'un seul.
        //Pour decrypter les paquets segmentes, une boucle while aurait ete envisagee.
        //Cependant, il serait possible que sur les dernieres versions de Platinum les paquets ne soient plus segmentes,
        //en theorie cela rend caducque la possibilite de paquets a 2 changements. 
        //Ainsi, la fonction decrypt est recursive et s'appelle a chaque paquet emboite (jusqu'a disparition).
        protected override void decrypt(byte[] original, int totalSize)
        {
            try
            {
                Byte third = original[2];
                // The third byte holds the payload length; the two bytes before it and the length
                // byte itself make up the rest. Example: original[2] = 5 gives a 8-byte packet.
                int decryptedSize = third + 3;
                if (totalSize < decryptedSize)
                {
                    // Datagram shorter than its announced length: nothing is raised, only the (1,
                    // 1) acknowledgement is sent.
                    SendToPlatinumView(RennotoProtocolImplementation.getAcknowledgementPacket(1, 1));
                }
                else
                {
                    // Fixed 512-byte buffers: a packet or remainder longer than that throws
                    // IndexOutOfRange, which the catch below swallows, dropping the rest of the
                    // datagram.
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
                    if (decryptedSize < totalSize)
                    {
                        j = 0;
                        while (i < totalSize)
                        {
                            leftovers[j] = original[i];
                            i++;
                            j++;
                        }
                        // Recurses once per embedded packet; ends when the last packet exactly
                        // fills the remaining bytes.
                        decrypt(leftovers, j);
                    }
                }
            }
            catch (Exception ex)
            { }
        }
    }
}
