namespace Peldenor.Platinum
{
    /// <summary>
    /// The c system info.
    /// </summary>
    public class CSystemInfo
    {
        /// <summary>
        /// The _device_id.
        /// </summary>
        private uint _device_id;

        /// <summary>
        /// The _version_number.
        /// </summary>
        private uint _version_number;

        /// <summary>
        /// The _system_status.
        /// </summary>
        private uint _system_status;

        /// <summary>
        /// The _feature_set.
        /// </summary>
        private uint _feature_set;

        /// <summary>
        /// Gets or sets the device_ id.
        /// </summary>
        public uint DEVICE_ID
        {
            // All four values have public setters, so nothing here makes them read-only once
            // filled.
            get
            {
                return _device_id;
            }

            set
            {
                _device_id = value;
            }
        }

        /// <summary>
        /// Gets or sets the version_number.
        /// </summary>
        public uint VERSION_NUMBER
        {
            // Held as one uint. This class does not split the version into parts.
            get
            {
                return _version_number;
            }

            set
            {
                _version_number = value;
            }
        }

        /// <summary>
        /// Gets or sets the system_status.
        /// </summary>
        public uint SYSTEM_STATUS
        {
            // SYSTEM_STATUS and FEATURE_SET are kept as whole 32-bit values, and this class tests
            // no bits in them.
            get
            {
                return _system_status;
            }

            set
            {
                _system_status = value;
            }
        }

        /// <summary>
        /// Gets or sets the feature_set.
        /// </summary>
        public uint FEATURE_SET
        {
            get
            {
                return _feature_set;
            }

            set
            {
                _feature_set = value;
            }
        }
    }
}
