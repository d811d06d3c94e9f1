/*
 * States of the OBEX packet receiver: idle, mid-packet, or packet complete.
 */
namespace LANLADOR.AppKit.BTClassic.Enums
{
    public enum ReceiverState
    {
        Idle = 0,
        InPacket = 1,
        PacketComplete = 2
    }
}
