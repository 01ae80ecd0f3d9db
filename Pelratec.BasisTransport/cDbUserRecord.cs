/*
 * Describes a card holder in two shapes. cDbUserRecord holds a card number, issue code, activation
 * and deactivation dates, a use limit, a default PIN and a flag byte, and cDbUserTzRecord holds
 * the same fields plus a time zone id. Both decode the same four low bits of UserFlags into
 * read-only properties. Both allocate their cDbDate fields in the constructor, so the dates print
 * as 00/00/1900 until set, and both produce a multi-line ToString with one field per line.
 */
namespace Pelratec.BasisTransport
{
    using System;

    // *****************************************************
    public class cDbUserRecord
    {
        public int CardNumber;
        public Byte IssueCode;
        public cDbDate Activate;
        public cDbDate Deactivate;
        public Byte UseLimit;
        public Int16 DefaultPin;
        /// <summary>
        /// Bit mask read by the four Enable properties: 0x01 is use limit, 0x02 extended strike,
        /// 0x04 deadbolt override and 0x08 passage mode.
        /// </summary>
        public Byte UserFlags;

        /// <summary>
        /// Each property tests one bit against zero, so UserFlags 0x0A makes EnableExtendedStrike
        /// and EnablePassageMode true and the other two false.
        /// </summary>
        public bool EnableUseLimit { get { return (UserFlags & 0x01) > 0; } }
        public bool EnableExtendedStrike { get { return (UserFlags & 0x02) > 0; } }
        public bool EnableDeadboltOverride { get { return (UserFlags & 0x04) > 0; } }
        public bool EnablePassageMode { get { return (UserFlags & 0x08) > 0; } }

        public cDbUserRecord()
        {
            CardNumber = 0;
            IssueCode = 0;
            UseLimit = 0;
            DefaultPin = 0;
            UserFlags = 0;
            Activate = new cDbDate();
            Deactivate = new cDbDate();
        }

        // *****************************************************
        public override string ToString()
        {
            // UserFlags prints as two uppercase hex digits after a 0x prefix, for example 0x0A,
            // next to the four decoded flags; the dates print through cDbDate.ToString.
            return
                "cDbUserRecord:\r\n" +
                string.Format("    CardNumber              ={0}\r\n", CardNumber) +
                string.Format("    IssueCode               ={0}\r\n", IssueCode) +
                string.Format("    Activate                ={0}\r\n", Activate) +
                string.Format("    Deactivate              ={0}\r\n", Deactivate) +
                string.Format("    UseLimit                ={0}\r\n", UseLimit) +
                string.Format("    DefaultPin              ={0}\r\n", DefaultPin) +
                string.Format("    UserFlags               =0x{0:X2}\r\n", UserFlags) +
                string.Format("    EnableUseLimit          ={0}\r\n", EnableUseLimit) +
                string.Format("    EnableExtendedStrike    ={0}\r\n", EnableExtendedStrike) +
                string.Format("    EnableDeadboltOverride  ={0}\r\n", EnableDeadboltOverride) +
                string.Format("    EnablePassageMode       ={0}\r\n", EnablePassageMode);
        }
    }

    // *****************************************************
    public class cDbUserTzRecord
    {
        public int CardNumber;
        public Byte IssueCode;
        public cDbDate Activate;
        public cDbDate Deactivate;
        public Byte UseLimit;
        public Int16 DefaultPin;
        public Byte UserFlags;
        /// <summary>
        /// The time zone id is held as an unsigned 32-bit value and printed as the last, Timezone,
        /// line by ToString.
        /// </summary>
        public UInt32 tzId;

        /// <summary>
        /// Uses the same bit layout as cDbUserRecord: 0x01, 0x02, 0x04 and 0x08 in the same order.
        /// </summary>
        public bool EnableUseLimit { get { return (UserFlags & 0x01) > 0; } }
        public bool EnableExtendedStrike { get { return (UserFlags & 0x02) > 0; } }
        public bool EnableDeadboltOverride { get { return (UserFlags & 0x04) > 0; } }
        public bool EnablePassageMode { get { return (UserFlags & 0x08) > 0; } }

        public cDbUserTzRecord()
        {
            CardNumber = 0;
            IssueCode = 0;
            UseLimit = 0;
            DefaultPin = 0;
            UserFlags = 0;
            Activate = new cDbDate();
            Deactivate = new cDbDate();
            tzId = 0;
        }

        // *****************************************************
        public override string ToString()
        {
            return
                "cDbUserTzRecord:\r\n" +
                string.Format("    CardNumber              ={0}\r\n", CardNumber) +
                string.Format("    IssueCode               ={0}\r\n", IssueCode) +
                string.Format("    Activate                ={0}\r\n", Activate) +
                string.Format("    Deactivate              ={0}\r\n", Deactivate) +
                string.Format("    UseLimit                ={0}\r\n", UseLimit) +
                string.Format("    DefaultPin              ={0}\r\n", DefaultPin) +
                string.Format("    UserFlags               =0x{0:X2}\r\n", UserFlags) +
                string.Format("    EnableUseLimit          ={0}\r\n", EnableUseLimit) +
                string.Format("    EnableExtendedStrike    ={0}\r\n", EnableExtendedStrike) +
                string.Format("    EnableDeadboltOverride  ={0}\r\n", EnableDeadboltOverride) +
                string.Format("    EnablePassageMode       ={0}\r\n", EnablePassageMode) +
                string.Format("    Timezone                ={0}\r\n", tzId);
        }
    }

}
