using System.Net;

namespace CALRILIO
{
    // One network interface card: a row of the adapter list, bound by property name
    public class Nic
    {
        private string _nicName;
        private IPAddress _nicIp;

        public string nicName
        {
            get { return _nicName; }
            set { _nicName = value; }
        }

        public IPAddress nicIp
        {
            get { return _nicIp; }
            set { _nicIp = value; }
        }
    }
}
