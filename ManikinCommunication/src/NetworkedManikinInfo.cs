/*
 * Identifies a manikin found on the network by id, address and port.
 */
namespace ManikinCommunication
{
    public struct NetworkedManikinInfo
    {
        public string Id;
        public string Ip;
        public int Port;
    }
}
