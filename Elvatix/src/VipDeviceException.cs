/*
 * Carries two numeric codes alongside a message for card-device failures. Message appends the
 * codes, and Check throws only when a condition is false.
 */
using System;

namespace Elvatix
{
    public class VipDeviceException : Exception
    {
        int vipCode;
        int devCode;

        public VipDeviceException()
            : base()
        { }

        /// <summary>
        /// Both codes are stored through their properties. The parameterless constructor leaves
        /// them at 0.
        /// </summary>
        public VipDeviceException(int vipcode, int devcode, string message)
            : base(message)
        {
            this.VipCode = vipcode;
            this.DevCode = devcode;
        }

        public VipDeviceException(int vipcode, int devcode, string message, Exception innerException)
            : base(message, innerException)
        {
            this.VipCode = vipcode;
            this.DevCode = devcode;
        }

        public int VipCode { get { return vipCode; } set { vipCode = value; } }
        public int DevCode { get { return devCode; } set { devCode = value; } }
        public override string Message
        {
            get
            {
                // For example, codes 3 and 7 with message "x" produce "x (3,7)".
                return base.Message + " (" + VipCode + "," + DevCode + ")";
            }
        }

        public static void Check(bool condition, int vipcode, int devcode, string message)
        {
            // A true condition returns with no effect; otherwise a new exception is thrown with
            // the given codes.
            if (condition) return;
            throw new VipDeviceException(vipcode, devcode, message);
        }
    }
}
