using System.Collections;
using AccessLogic;

namespace AccessTrackControlManager
{
    /// <summary>
    /// Manager of digital inputs
    /// </summary>
    public class DigitalInputsManager
    {
        private string _idDevice;
        public string IdDevice
        {
            get { return _idDevice; }
        }

        private string _commonIdDevice;
        public string CommonIdDevice
        {
            get { return _commonIdDevice; }
        }

        /// <summary>
        /// The caller's table is kept by reference, not copied, so later changes on either side are
        /// shared.
        /// </summary>
        private Hashtable _digitalInputs;
        public Hashtable DigitalInputs
        {
            get { return _digitalInputs; }
        }

        /// <summary>
        /// Manager of digital inputs builder
        /// </summary>
        /// <param name="idDevice">The idDevice</param>
        /// <param name="commonIdDevice">Dvice id </param>
        /// <param name="digitalInputs">Digital inputs from device</param>
        public DigitalInputsManager(string idDevice, string commonIdDevice, Hashtable digitalInputs)
        {
            // Arguments are stored as given; null is not rejected.
            _idDevice = idDevice;
            _commonIdDevice = commonIdDevice;
            _digitalInputs = digitalInputs;
        }
    }
}
