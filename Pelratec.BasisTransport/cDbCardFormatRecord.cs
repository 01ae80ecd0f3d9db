/*
 * Holds one card format row as plain public fields, with three read-only flags unpacked from
 * CardFormatFlags and a multi-line dump of every value. cDbReaderFormatRecord fills these fields
 * from the CARD_FORMAT table by column position 0 through 12, in the same order as they are
 * declared here.
 */
namespace Pelratec.BasisTransport
{
    using System;

    // *****************************************************
    public class cDbCardFormatRecord
    {
        public Int16 FormatId;
        public Byte FormatType;
        public Byte Length;
        public int FacilityCode;
        public Byte CardNumberLocation;
        public Byte CardNumberLength;
        public Byte FacilityCodeLocation;
        public Byte FacilityCodeLength;
        public Byte IssueCodeLocation;
        public Byte IssueCodeLength;
        public Byte NumEvenBits;
        public Byte NumOddBits;
        /// <summary>
        /// Bit mask read by the three properties below: 0x01 is TwoBitParity, 0x02 is
        /// MinLengthValidate and 0x04 is GuestFormat; no other bit is read by this class.
        /// </summary>
        public Byte CardFormatFlags;


        /// <summary>
        /// Each property masks one bit and compares the result with zero, so CardFormatFlags 0x05
        /// makes GuestFormat and TwoBitParity true while MinLengthValidate stays false.
        /// </summary>
        public bool GuestFormat { get { return (CardFormatFlags & 0x04) > 0; } }
        public bool MinLengthValidate { get { return (CardFormatFlags & 0x02) > 0; } }
        public bool TwoBitParity { get { return (CardFormatFlags & 0x01) > 0; } }


        /// <summary>
        /// Every field starts at zero, so a fresh record reports all three flags as false.
        /// </summary>
        public cDbCardFormatRecord()
        {
            FormatId = 0;
            FormatType = 0;
            Length = 0;
            FacilityCode = 0;
            CardNumberLocation = 0;
            CardNumberLength = 0;
            FacilityCodeLocation = 0;
            FacilityCodeLength = 0;
            IssueCodeLocation = 0;
            IssueCodeLength = 0;
            NumEvenBits = 0;
            NumOddBits = 0;
            CardFormatFlags = 0;
        }


        // *****************************************************
        public override string ToString()
        {
            // Builds a header line and then sixteen value lines, the thirteen fields followed by
            // the three decoded flags, each ending in CRLF; CardFormatFlags prints in decimal.
            return
                "cDbCardFormatRecord: \r\n" +
                string.Format("    FormatId            ={0}\r\n", FormatId) +
                string.Format("    FormatType          ={0}\r\n", FormatType) +
                string.Format("    Length              ={0}\r\n", Length) +
                string.Format("    FacilityCode        ={0}\r\n", FacilityCode) +
                string.Format("    CardNumberLocation  ={0}\r\n", CardNumberLocation) +
                string.Format("    CardNumberLength    ={0}\r\n", CardNumberLength) +
                string.Format("    FacilityCodeLocation={0}\r\n", FacilityCodeLocation) +
                string.Format("    FacilityCodeLength  ={0}\r\n", FacilityCodeLength) +
                string.Format("    IssueCodeLocation   ={0}\r\n", IssueCodeLocation) +
                string.Format("    IssueCodeLength     ={0}\r\n", IssueCodeLength) +
                string.Format("    NumEvenBits         ={0}\r\n", NumEvenBits) +
                string.Format("    NumOddBits          ={0}\r\n", NumOddBits) +
                string.Format("    CardFormatFlags     ={0}\r\n", CardFormatFlags) +
                string.Format("    GuestFormat         ={0}\r\n", GuestFormat) +
                string.Format("    MinLengthValidate   ={0}\r\n", MinLengthValidate) +
                string.Format("    TwoBitParity        ={0}\r\n", TwoBitParity);
        }
    }
}
