using System.Collections.Generic;

namespace CALRILIO
{
    // The device reached through a direct-IP (TCP) connection, and what it sends
    public static class ClientGlobals
    {
        public static Device CLIENT_DEVICE = new Device();
        public static Queue<string> PACKETQUEUE = new Queue<string>();
    }
}
