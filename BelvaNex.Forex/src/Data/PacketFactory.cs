namespace BelvaNex.Forex.Data
{
    /// <summary>
    /// Creates new instance of packet
    /// </summary>
    public delegate Packet PacketFactory();
}
