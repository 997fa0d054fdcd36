/*
 * Converts between a message buffer and BLE packets that each carry 16 payload bytes, stored from
 * offset 3 of the packet data.
 */
using Valvavan.SDK.Communication.BLE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    static class PacketFragmenter
    {
        /// <summary>
        /// Split transmit buffer into packets
        /// </summary>
        public static List<BlePacket> Fragment(MessageBuffer buffer, ref bool _flipBit)
        {
            var packets = new List<BlePacket>();

            // Counts whole 16-byte blocks: for example, 48 bytes give packets 0, 1 and 2, with L
            // set only on packet 2.
            int packetLength = buffer.Data.Length / 16;
            for (int i = 0; i < packetLength; i++)
            {
                var packet = new BlePacket();
                Array.Copy(buffer.Data, i * 16, packet.Data, 3, 16);
                packet.N = i;
                packet.C = buffer.ChannelNo;
                // Every packet of one message gets the flip bit value that was passed in; this
                // method reads it but does not change it.
                packet.F = _flipBit;
                if (i == packetLength - 1)
                    packet.L = true;
                packets.Add(packet);
            }

            return packets;
        }

        /// <summary>
        /// Assembles received packets into a contiguous buffer
        /// </summary>
        public static MessageBuffer Defragment(List<BlePacket> packets)
        {
            // The payload is rebuilt in list order, not by packet number N. The channel comes from
            // the first packet, so an empty list throws from First().
            var resultData = new byte[packets.Count * 16];

            for (int i = 0; i < packets.Count; i++)
            {
                Buffer.BlockCopy(packets[i].Data, 3, resultData, i * 16, 16);
            }

            return new MessageBuffer(resultData, (byte)packets.First().C);
        }
    }
}
