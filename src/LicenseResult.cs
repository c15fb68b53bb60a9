using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Rendario.Applications.Licensing {
    /// <summary>
    /// Information on the license request/result.  If the license server cannot be
    /// reached, or an exception occurs, the reason is in ExceptionText
    /// </summary>
    [Serializable, DataContract]
    public class TraceMemento {
        /// <summary>
        /// Always three slots, one per host, addressed by the index fields below. The named
        /// accessors read the same slots, so they never return null after construction.
        /// </summary>
        public TraceMemento() {
            HostMementos = new HostMemento[3];
            HostMementos[TraceMemento.SupportPcMementoIndex]  = new HostMemento();
            HostMementos[TraceMemento.PrimaryHostMementoIndex] = new HostMemento();
            HostMementos[TraceMemento.BackupHostMementoIndex]  = new HostMemento();
        }

        /// <summary>
        /// Stays null when no check ran, for example when Enforce is true.
        /// </summary>
        [DataMember]
        public bool? IsOnRendarioNetwork {
            get; set;
        }

        [DataMember]
        public bool? IsSupportPcOnRendarioNetwork {
            get; set;
        }

        public HostMemento SupportPcMemento {
            get { return HostMementos[SupportPcMementoIndex]; }
        }
        public HostMemento PrimaryHostMemento {
            get { return HostMementos[PrimaryHostMementoIndex]; }
        }
        public HostMemento BackupHostMemento {
            get { return HostMementos[BackupHostMementoIndex]; }
        }

        /// <summary>
        /// Only the array is serialized, not the named accessors. The whole array travels to the
        /// server and back through the ref parameter.
        /// </summary>
        [DataMember]
        public HostMemento[] HostMementos { get; set; }

        /// <summary>
        /// Slot order is support PC, primary, backup. CheckLicense also compares against
        /// SupportPcMementoIndex to decide which timeouts apply.
        /// </summary>
        public static int SupportPcMementoIndex  = 0;
        public static int PrimaryHostMementoIndex = 1;
        public static int BackupHostMementoIndex  = 2;
    }

    /// <summary>
    /// Information on the license request/result for a single host. If the license server cannot be
    /// reached, or an exception occurs, the reason is in ExceptionText
    /// </summary>
    [Serializable, DataContract]
    public class HostMemento {
        [DataMember]
        public bool?    Connected { get; set; }

        [DataMember]
        public bool?    Verified { get; set; }

        [DataMember]
        public string   Hostname { get; set; }

        [DataMember]
        public string ExceptionText { get; set; }
    }

    /// <summary>
    /// The result of a license check.  This object us used internally to check if
    ///  the license server returns the correct verification code.
    /// </summary>
    [Serializable, DataContract]
    public struct LicenseResult {
        public LicenseResult(bool isLicensed, byte[] verificationCode) {
            this.isLicensed       = isLicensed;
            this.verificationCode = verificationCode;
        }

        public static LicenseResult NotLicensed {
            // An empty array rather than null, so a not-licensed result never matches a real
            // encrypted code.
            get { return new LicenseResult(false, new byte[0]); }
        }

        private bool     isLicensed;
        private byte[]   verificationCode;

        [DataMember]
        public bool IsLicensed {
            get { return isLicensed;       }
            set { isLicensed       = value; }
        }

        [DataMember]
        public byte[] VerificationCode {
            get { return verificationCode;       }
            set { verificationCode = value; }
        }
    }
}
