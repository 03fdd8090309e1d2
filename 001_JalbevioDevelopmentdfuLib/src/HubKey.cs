 /*
  * Plain data holder pairing a hub path and port number with a driver key structure.
  */
 namespace Jalbevio.Development.dfuLib
 {
    public class HubKey
    {
        public string HubPath;
        public int PortNo;
        public USB_NODE_CONNECTION_DRIVERKEY_NAME Key;
        public HubKey()
        {
        }
    }
}
