using System;
using System.ComponentModel;
using System.Text;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;

namespace Pelratec.BasisTransport
{
    /// <summary>
    /// Description of Basis protocol commands sent between the host software and the panel or
    /// reader(s).
    ///
    /// Command and response packets are RS-232 communications between the host and the panel or reader. All
    /// commands and responses can fit into these six structures that include the command or response byte,
    /// data length field and data segments. The data length field specifies the number of bytes to follow. All
    /// commands, both from the host to the panel or reader and the responses from the panel or reader begin
    /// with one byte command and one byte data length field. Each command or response has a specific pre-
    /// defined data length.
    ///
    /// A byte of parity is appended to command and response messages to ensure data integrity.
    ///
    /// Command and response bytes
    /// Command bytes are sent from the host software to the Panel or reader. Negative response bytes are
    /// sent back if the host software does not receive an acknowledgement from the panel or reader.
    /// Response bytes are sent back to the host software in response to host command bytes. Command and
    /// Response bytes fall into three categories: panel only, reader only, and applies to both panel and
    /// readers.
    ///
    /// Data length fields
    /// All commands and responses include a data-length field. This field indicates the number of bytes to follow.
    /// Each command has a pre-defined data length field that indicates the exact number of bytes expected with
    /// this command. If the length in the command byte is larger than the command packet number of data
    /// bytes, the panel or reader will respond with a NAK. A command with a shorter data length field than
    /// expected will cause only the expected number of data bytes to be accepted.
    /// Responses always include the exact number of expected data bytes. The host software will not process any
    /// responses with fewer data bytes.
    ///
    /// Data segments
    /// The command and response data segment sizes are fixed.
    ///
    /// Parity byte
    /// The byte of parity appended to command or response messages is found by XOR-ing all the previous bytes
    /// (except the parity byte) together.
    ///
    /// To find the packet size of an outgoing command packet add the command byte, the data length field byte,
    /// and the pre-defined number of data bytes and an additional parity byte. In response to the command or
    /// as other replies, host periferals will respond with a acknowledge ACK 0xF2, or a negative response NAK
    /// 0xF3.
    /// </summary>
    public class cProtocol
    {
        /// <summary>
        /// Generic status code returned from any protocol commmand - the Status member in RSPPACKET_TYPE.
        /// See describtion list below under class constants.
        /// </summary>
        public enum ErrorCode : int
        {
            /// <summary>
            /// All codes are negative so they can never be confused with raw status bytes, which
            /// run from 0x00 to 0x07.
            /// </summary>
            PROT_SUCCESS                = -1,       // No errors, transfer successful
            PROT_FAILED                 = -2,       // Generic Protocol failure, or NAK received
            PROT_FAILED_PORT_NOT_OPEN   = -3,       // Port is not open
            PROT_FAILED_TIMEOUT         = -4,       // Took too long to do something
            PROT_FAILED_LRC             = -5,       // Bad data
            PROT_FAILED_IN_PING_TIMEOUT = -6,       // Lost connection with panel
            /// <summary>
            /// PROT_SUCCESS means only that the packet arrived intact. PROT_STAT_SUCCESS means the
            /// device also reported status 0x00. Most command methods return the latter on full
            /// success.
            /// </summary>
            PROT_STAT_SUCCESS           = -7,       // No errors, transfer successful
            PROT_STAT_WAIT              = -8,       // The panel is busy processing data
            PROT_STAT_INVDATA           = -9,       // Incorrect data transmitted
            PROT_STAT_NOLOGIN           = -10,      // Login failed
            PROT_STAT_NOREC             = -11,      // No records
            PROT_STAT_NORESET           = -12,      // Reset failed
            PROT_STAT_DB_FULL           = -13,      // Database full
            PROT_STAT_SYS_ERROR         = -14,      // System error
            PROT_STAT_UNKNOWN           = -15,      // Statis response with no description
        }

        /// Protocol status values - returned in .Status of RSPPACKET
        private const int STAT_SUCCESS              = 0x00; //  No errors, transfer successful
        private const int STAT_WAIT                 = 0x01; //  The panel is busy processing data
        private const int STAT_INVDATA              = 0x02; //  Incorrect data transmitted
        private const int STAT_NOLOGIN              = 0x03; //  Login failed
        private const int STAT_NOREC                = 0x04; //  No records
        private const int STAT_NORESET              = 0x05; //  Reset failed
        private const int STAT_DB_FULL              = 0x06; //  Database full
        private const int STAT_SYS_ERROR            = 0x07; //  System error

        /// Protocol constants
        private const int TRANPROT_MAX_DATALENGTH   = 0x50; //  Max size of any data length fields
        private const int TRANPROT_TX_HDR_SIZE      = 0x02; //  Size of tx packet header - action byte and data length field byte
        private const int TRANPROT_RX_HDR_SIZE      = 0x03; //  Size of rx packet header - action, status, and data length field byte

        /// <summary>
        /// This is the per-attempt budget for a normal response. ExecProtCommand makes up to 3
        /// attempts, so a silent device costs about 4.5 seconds.
        /// </summary>
        private const int MAX_PROT_TIMEOUT  = 1500;         //  This many milliseconds before any protocol command times out (e.g. 1.5 seconds)
        private const int PING_INTERVAL     = 1000;         //  This many milliseconds between host-panel PING commands (e.g. 1 second)
        /// <summary>
        /// This value also sizes the 100-byte speed-test pattern in CommAutoBaud and sets the wait
        /// after COMM_OPEN and COMM_CLOSE.
        /// </summary>
        private const int MAX_AUTO_TIMEOUT  = 100;          //  Used by baud auto-detection algorithm
        private const int MAX_PING_STOP_TIMEOUT = 5000;     //  This many milliseconds to wait for PingThread to stop - 5 seconds
        /// <summary>
        /// This is used once the device answers with STAT_WAIT. It replaces MAX_PROT_TIMEOUT for
        /// the rest of that attempt.
        /// </summary>
        private const int MAX_PROT_WAIT_TIMEOUT = 60000;    //  Port read timeout during the wait command

        /// Host communication bytes.
        /// Use specific commands to initialize communications and change baud rate
        /// of the panel.
        private const byte COMM_OPEN    = 0xF0;             //  Open communications with the panel
        private const byte COMM_CLOSE   = 0xF1;             //  Close communications with panel, reset baud to 9600
        private const byte COMM_ACK     = 0xF2;             //  Acknowldege, follows packets or commands successfully received
        private const byte COMM_NAK     = 0xF3;             //  Negative response, lets panel know transmission corrupted
        private const byte COMM_BAUDUP  = 0xF4;             //  Speed up baud rate
        private const byte COMM_TEST    = 0xF5;             //  For determing the appropriate baud rate
        private const byte COMM_TRANSFER= 0xF6;             //  Get ready for file transfer
        private const byte COMM_MTS     = 0x7F;             //  MTS byte, read next byte for command

        /// Host command bytes - these are filled in the action byte of the TX protocol packet.
        /// These commands are sent as part of ordinary operation.
        /// Use general commands to enroll host and users, for communications with the panel,
        /// and to test baud with a reader.
        private const byte CMD_LOGIN                = 0x01;     //  Login to the panel
        private const byte CMD_LOGOUT               = 0x02;     //  Logout from the panel
        private const byte CMD_SET_SYSINFO          = 0x03;     //  Send basic system information
        private const byte CMD_GET_SYSINFO          = 0x04;     //  Transfer basic system information
        private const byte CMD_SET_DATETIME         = 0x05;     //  Transfer the present date and time to the panel
        private const byte CMD_GET_DATETIME         = 0x06;     //  Transfer the present data and time from the panel
        private const byte CMD_ADD_WORLDTZ          = 0x07;     //  Transfer worldwide timezone definition
        private const byte CMD_RESET_WORLDTZ        = 0x08;     //  Reset worldwide timezone definition
        private const byte CMD_GET_WORLDTZ          = 0x09;     //  Get worldwide timezone definition
        private const byte CMD_ADDMOD_TOKEN         = 0x0A;     //  Add or modify user token
        private const byte CMD_ADDRAW_TOKEN         = 0x0B;     //  Add user token preserving id
        private const byte CMD_GET_TOKEN            = 0x0C;     //  Transfer token from panel
        private const byte CMD_DELETE_TOKEN         = 0x0D;     //  Delete token
        private const byte CMD_RESET_TOKEN          = 0x0E;     //  Reset token table
        private const byte CMD_ADDMOD_TF            = 0x0F;     //  Add or modify token format
        private const byte CMD_GET_TF               = 0x10;     //  Transfer token format from panel
        private const byte CMD_DELETE_TF            = 0x11;     //  Delete token format
        private const byte CMD_RESET_TF             = 0x12;     //  Reset token format table
        private const byte CMD_ADD_HOLIDAY          = 0x13;     //  Add holiday
        private const byte CMD_GET_HOLIDAY          = 0x14;     //  Transfer holiday
        private const byte CMD_RESET_HOLIDAY        = 0x15;     //  Reset holiday
        private const byte CMD_ADDMOD_TZ            = 0x16;     //  Add or modify timezone
        private const byte CMD_GET_TZ               = 0x17;     //  Transfer timezone from panel
        private const byte CMD_DELETE_TZ            = 0x18;     //  Delete timezone
        private const byte CMD_RESET_TZ             = 0x19;     //  Reset timezone table
        private const byte CMD_GET_HIST_COUNT       = 0x1A;     //  Get count of history records
        private const byte CMD_GET_HIST_REC         = 0x1B;     //  Get history record
        private const byte CMD_RESET_HIST           = 0x1C;     //  Reset history buffers in the panel
        private const byte CMD_ADD_RDR_MODE         = 0x1D;     //  Add reader mode
        private const byte CMD_GET_RDR_MODE         = 0x1E;     //  Get reader mode
        private const byte CMD_RESET_RDR_MODE       = 0x1F;     //  Reset reader mode
        private const byte CMD_RESET_ALL            = 0x20;     //  Reset tokens, timezones, and history
        private const byte CMD_PING                 = 0x21;     //  Ping the panel or reader to test baud or reset timer
        private const byte CMD_GET_DIAGINFO         = 0x22;     //  Get diagnostic information
        private const byte CMD_SET_ONLINE           = 0x23;     //  Set reader control mode
        private const byte CMD_UNLOCK_ONCE          = 0x24;     //  Unlock the reader once
        private const byte CMD_RESET_DIAGCODE       = 0x25;     //  Reset any diagnostic code
        private const byte CMD_RESET_USECOUNT       = 0x26;     //  Reset the token use count
        private const byte CMD_ADDRAW_TOKEN_PRESPIN = 0x27;     //  Add token preserving ID and PIN
        private const byte CMD_GET_USER_PIN         = 0x28;     //  Get user PIN
        private const byte CMD_SET_DOTLINFO         = 0x29;     //  Set DOTL info
        private const byte CMD_GET_DOTLINFO         = 0x2A;     //  Get DOTL info
        private const byte CMD_SET_READER_TECH      = 0x2B;     //  Set reader technology
        private const byte CMD_DEEP_RESET           = 0x2C;     //  Returns panel or reader to a factory reset state

        private const byte CMD_REFLASH_CODE         = 0x2D;     //  Field Firmware Upgrade Command

        /* Field Firmware Upgrade sub commands */
        private const byte SUB_REFLASH_ENTRY        = 0x01;     //  Enter reflash mode
        private const byte SUB_REFLASH_CODE         = 0x02;     //  Transfer a block of code
        private const byte SUB_REFLASH_EXEC         = 0x03;     //  Verify and execute the new code

        public const byte ID_TYPE_TRANSFER      = 0x01;         //  For transfering ID's to a panel
        public const byte ID_TYPE_HISTORY       = 0x02;         //  For transfering history from the reader
        public const byte ID_TYPE_DIAG          = 0x03;         //  For transfering 'use'' and diagnosis from the panel

/* Control Modes for basis readers */
        const byte RDRMD_LOCKED                 = 0x00;         //  Lock the reader - ignore all tokens, REX inputs, keypresses
        const byte RDRMD_CARD_AND_PIN           = 0x01;         //  Unlock only when presented with a valid card and PIN
        const byte RDRMD_CARD                   = 0x02;         //  Unlock only when presented with a valid card
        const byte RDRMD_CARD_OR_PIN            = 0x03;         //  Unlock when presented with a valid card or valid PIN
        const byte RDRMD_FACILITY               = 0x04;         //  Unlock when presented with a valid card with a facility code
        const byte RDRMD_FIRST_UNLOCK           = 0x05;         //  Unlock for 'first unlock' scenarios - valid PIN then same valid card
        const byte RDRMD_UNLOCKED               = 0x06;         //  Unlock the reader, unlock the lock
        public const byte RDRMD_ONLINE_LOCKED          = 0x00;
        public const byte RDRMD_ONLINE_UNLOCKED        = 0x01;
        public const byte RDRMD_ONLINE_CARD            = 0x02;
        public const byte RDRMD_ONLINE_FACILITY        = 0x03;
        public const byte RDRMD_ONLINE_CARD_AND_PIN    = 0x04;
        public const byte RDRMD_ONLINE_CARD_OR_PIN     = 0x05;
        public const byte RDRMD_ONLINE_AUTOMATIC       = 0x06;        //  Detects control mode based on active token formats
        public const byte RDRMD_ONLINE_UNKNOWN         = 0x07;        //  Unknown or generic host

        /* Reader Technology Types */
        public const byte RDR_TECH_PROX                = 0x00;        //  Put up 28xx, earlier adapters and panels
        public const byte RDR_TECH_MAG                 = 0x01;        //  Put up 29xx
        public const byte RDR_TECH_KEY                 = 0x02;        //  Put up 32xx
        public const byte RDR_TECH_PROX_KEY            = 0x03;        //  R2 products
        public const byte RDR_TECH_MAG_KEY             = 0x04;        //  R2 products
        public const byte RDR_TECH_PROX_MAG_KEY        = 0x05;        //  R2C products
        public const byte RDR_TECH_UNKNOWN             = 0xFF;        //  Unknown or generic host
        public const byte NUM_RDR_TECH                 = 0x06;        //  Number of reader technologies

        /* DOTL Enable Mask (ena_dotl) */
        private const byte DOTL_ENABLED                = 0x01;        //  Enable Door-Open-Too-Long
        private const byte DOTL_DISABLE                = 0x00;        //  Disable Door-Open-Too-Long

        /* Backup Battery Status */
        private const byte BACKUP_BATT_BAD             = 0x00;        //  Backup battery is bad
        private const byte BACKUP_BATT_GOOD            = 0x01;        //  Backup battery is good

        /* Password Length */
        public const int MAX_PASSWORD_LENGTH           = 42;           //  Maximum length of the host password in bytes
        public const int MAX_UNICODE_PASSWORD_LENGTH   = 21;           //  Maximum length of the host password in unicode characters

        /* for pings */
        private bool m_bPingStopped;        //  Set by the ping thread once it has terminated
        private bool m_bPingStop;           //  Asks the ping thread to terminate

        private bool m_bPingEnable;         //  Pings are only sent while enabled
        private bool m_bPingSuspended;

        /// <summary>
        /// Used for access to hardware serial comm port.
        /// </summary>
        private SerialPort m_Port;

        /// <summary>
        /// Used to excute hardware ping commands in the background.
        /// </summary>
        private BackgroundWorker m_PingThread;

        /// <summary>
        /// Locked access to the communications over the protocol packets
        /// </summary>
        private object _commLock = new object();

        /// <summary>
        /// The software stores 4 baud rates to try to connect/transmit through.
        ///     9600, 19200, 38400, 57600
        /// </summary>
        private const int MAX_BAUD_RATES = 4;
        private int[] lBaudRates = {9600, 19200, 38400, 57600};

        /// <summary>
        /// Returns the current baud rate the com port is opened with.
        /// </summary>
        public int ActualBaudRate
        {
            get
            {
                // With no port yet, the reported rate is the one ProtocolInit and CommClose start
                // the link at.
                if (m_Port == null)
                    return 9600;

                return m_Port.BaudRate;
            }
        }

        /// <summary>
        /// Creates a new protocol to a panel or reader.
        /// Use ProtocolInit() to set the com port to the panel or reader, and
        /// CommOpen() to establish communication with the panel or reader.
        /// </summary>
        public cProtocol()
        {
            m_bPingStopped = false;
            m_bPingStop = false;
            m_bPingEnable = false;
            m_Port = null;
            m_PingThread = null;
        }

        /// <summary>
        /// Opens the com port to the panel or reader.
        /// </summary>
        /// <param name="ComPort"></param>
        /// <returns></returns>
        public ErrorCode ProtocolInit(string ComPort)
        {
            ErrorCode res = ErrorCode.PROT_SUCCESS;

            try
            {
                // Re-initialising closes the previous port first, so only one SerialPort is ever
                // held by this protocol object.
                if (m_Port != null)
                {
                    m_Port.Close();
                    m_Port = null;
                }

                m_Port = new SerialPort();

                m_Port.PortName = ComPort;
                // The link always starts at the lowest rate, 9600; CommAutoBaud steps up from
                // here.
                m_Port.BaudRate = lBaudRates[0];
                // DTR is raised as soon as the port opens. CommAutoBaud later waits for the device
                // to forget its last baud rate after DTR changes.
                m_Port.DtrEnable = true;
                // Null bytes are valid packet data, such as zero lengths, statuses and parity;
                // SerialPort keeps them, since DiscardNull is false by default.
                m_Port.Open();
            }
            catch
            {
                res = ErrorCode.PROT_FAILED;
            }

            return res;
        }

        /// <summary>
        /// Sends the command and waits for the response.
        /// A DataRespLen of -1 means the response is not awaited.
        /// </summary>
        /// <param name="CmdPacket"></param>
        /// <param name="RspPacket"></param>
        /// <param name="DataRespLen"></param>
        /// <returns></returns>
        public ErrorCode ExecProtCommand(CMDPACKET_TYPE CmdPacket, RSPPACKET_TYPE RspPacket, int DataRespLen)
        {
            // The lock serialises the foreground commands and the ping thread. Without it, their
            // bytes would interleave on the wire and each would read the other's reply. Returning
            // from inside the lock still releases it.
            lock (_commLock)
            {
            bool bCommComplete;
            bool bDataValid;

            Int32 DataCount;


            Int32 StartTickCount;
            Int32 TimeoutValue;

            /* Retry the command */
            for (int i = 0; i < 3; i++)
            {
                /* remember when we are starting */
                StartTickCount = Environment.TickCount;

                Trace.WriteLine(string.Format(
                    "ExecProtCommand() - m_Port.BytesToRead = {0}, cmd={1}",
                    m_Port.BytesToRead,
                    CmdPacket.Command));

                /* Empty the input queue - we are starting with a new command.  Anything dangling from before is garbage */
                m_Port.DiscardInBuffer();

                /* write the command */
                m_Port.Write(CmdPacket.Buffer, 0, CmdPacket.DataLength + TRANPROT_TX_HDR_SIZE + 1);

                /* if we don't care about the response, we are done */
                if (DataRespLen == -1)
                    return ErrorCode.PROT_SUCCESS;

                /* Set up to receive the response(s) */
                bCommComplete   = false;
                bDataValid      = false;

                DataCount       = 0;

                TimeoutValue    = MAX_PROT_TIMEOUT;

                // The loop polls BytesToRead every millisecond instead of blocking, so the timeout
                // stays under its control.
                while (ElapsedTimeInMilliseconds(StartTickCount) <= TimeoutValue)
                {
                    // ReadTimeout is set to twice the loop budget, so the blocking reads below
                    // only throw if data stops arriving well after the loop would have given up.
                    m_Port.ReadTimeout = TimeoutValue * 2;

                    if (!bCommComplete)
                    {
                        // The three header bytes, command, status and length, are read only once
                        // all of them are buffered. This keeps them from being split across loop
                        // passes.
                        if (m_Port.BytesToRead >= TRANPROT_RX_HDR_SIZE)
                        {
                            /* Acknowledge: reflected command, 0, expected length of data */
                            RspPacket.Command = (byte)m_Port.ReadByte(); // only used to confirm commands

                            /* This is the response from the panel or reader - 1=inwait, 2=incorrect data, etc. */
                            RspPacket.Status = (byte)m_Port.ReadByte(); // valid status pause

                            /* This is the length of the data expected in the response */
                            RspPacket.DataLength = (byte)m_Port.ReadByte();

                            /* data and parity byte must fit into the response buffer */
                            if (RspPacket.DataLength + 1 > TRANPROT_MAX_DATALENGTH)
                            {
                                break;
                            }

                            bCommComplete = true;
                        }
                    }

                    if (bCommComplete)
                    {
                        // The data and the parity byte are read in one go once they have all
                        // arrived. For example, DataLength 9 waits for 10 bytes.
                        if (m_Port.BytesToRead >= ((RspPacket.DataLength + 1) - DataCount))
                        {
                            DataCount += m_Port.Read(RspPacket.Data, DataCount, (RspPacket.DataLength + 1) - DataCount);

                            if (DataCount == (RspPacket.DataLength + 1))
                            {
                                // STAT_WAIT is an intermediate reply. Its data is thrown away and
                                // the loop waits for a fresh header, now with the 60-second budget
                                // counted from the same start tick.
                                if (RspPacket.Status == STAT_WAIT)
                                {
                                    /* if we aren't done processing, wait again */
                                    TimeoutValue    = MAX_PROT_WAIT_TIMEOUT;
                                    bCommComplete   = false;
                                    bDataValid      = false;

                                    DataCount       = 0;

                                    continue;
                                }
                                else
                                {
                                    bDataValid = true;
                                    break;
                                }
                            }
                        }
                    }

                    Thread.Sleep(1);
                }

                if (bDataValid)
                {
                    if (CheckRXParity(RspPacket) != ErrorCode.PROT_SUCCESS)
                    {
                        return ErrorCode.PROT_FAILED_LRC;
                    }
                    else
                    {
                        // The first header byte echoes the command. A mismatch means the reply
                        // belongs to another exchange, for example a late answer to an earlier
                        // packet.
                        if (CmdPacket.Command != RspPacket.Command)
                        {
                            return ErrorCode.PROT_FAILED;
                        }

                        return ErrorCode.PROT_SUCCESS;
                    }
                } // bDataValid
                else
                {
                    Trace.WriteLine(string.Format(
                        "ExecProtCommand() - TIMEOUT! - m_Port.BytesToRead = {0}, cmd={1}",
                        m_Port.BytesToRead,
                        CmdPacket.Command));
                    // Partial bytes from a timed-out attempt are cleared here so the next attempt
                    // starts from a clean queue.
                    m_Port.DiscardInBuffer();
                }
            } // end for

            // This is reached only after all 3 attempts time out.
            return ErrorCode.PROT_FAILED_TIMEOUT;
            } // lock
        }

        /// <summary>
        /// Calculates the parity byte of a command packet
        /// </summary>
        /// <param name="MsgPacket"></param>
        private void CalcTXParity(CMDPACKET_TYPE MsgPacket)
        {
            // The parity is the XOR of the command byte, the length byte and every data byte. For
            // command 0x21 with no data, the parity is 0x21 ^ 0x00 = 0x21.
            byte Parity = 0x00;

            Parity ^= (byte)(MsgPacket.Command ^ MsgPacket.DataLength);

            for (UInt32 i = 0; i < MsgPacket.DataLength; i++)
            {
                Parity ^= MsgPacket.Data[i];
            }

            // The parity sits right after the last data byte, so DataLength must leave one free
            // slot in the 80-byte Data array.
            MsgPacket.Data[MsgPacket.DataLength] = Parity;
        }

        /// <summary>
        /// Verifies the parity byte of a response packet
        /// </summary>
        /// <param name="MsgPacket"></param>
        /// <returns></returns>
        private ErrorCode CheckRXParity(RSPPACKET_TYPE MsgPacket)
        {
            byte Parity = 0x00;

            // The status byte is part of the checked sum on the receive side only, because command
            // packets have no status.
            Parity ^= (byte)(MsgPacket.Command ^ MsgPacket.DataLength ^ MsgPacket.Status);

            // The received parity byte is included in the XOR, so a correct packet folds to zero.
            for (UInt32 i = 0; i < (MsgPacket.DataLength + 1); i++)
            {
                Parity ^= MsgPacket.Data[i];
            }

            // For example, command 0x06, status 0x00, length 0 and parity 0x06 give 0x06 ^ 0x00 ^
            // 0x00 ^ 0x06 = 0, so the packet passes.
            if (Parity != 0x00)
            {
                return ErrorCode.PROT_FAILED_LRC;
            }

            return ErrorCode.PROT_SUCCESS;
        }

        /// <summary>
        /// Converts a protocol status byte to an error code
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private ErrorCode StatusConvert(int status)
        {
            // This maps device status bytes into the ErrorCode range. Any byte above 0x07 becomes
            // PROT_STAT_UNKNOWN and is not rejected.
            switch (status)
            {
                case STAT_SUCCESS:
                    return ErrorCode.PROT_STAT_SUCCESS;
                case STAT_WAIT:
                    return ErrorCode.PROT_STAT_WAIT;
                case STAT_INVDATA:
                    return ErrorCode.PROT_STAT_INVDATA;
                case STAT_NOLOGIN:
                    return ErrorCode.PROT_STAT_NOLOGIN;
                case STAT_NOREC:
                    return ErrorCode.PROT_STAT_NOREC;
                case STAT_NORESET:
                    return ErrorCode.PROT_STAT_NORESET;
                case STAT_DB_FULL:
                    return ErrorCode.PROT_STAT_DB_FULL;
                case STAT_SYS_ERROR:
                    return ErrorCode.PROT_STAT_SYS_ERROR;
                default:
                    return ErrorCode.PROT_STAT_UNKNOWN;
            }
        }

        #region Communications setup

        /// <summary>
        /// Opens serial communications with the panel or reader.
        /// </summary>
        /// <returns></returns>
        public ErrorCode CommOpen()
        {
            /* we are talking to the hardware, so disable other communications */
            PingDisable();

            byte[] CmdPacket = new byte[1];
            CmdPacket[0] = COMM_OPEN;

            /* Retry the command */
            for (int i = 0; i < 3; i++)
            {
                /* start with a clean slate */
                m_Port.DiscardInBuffer();

                /* write the command and give the panel time to process */
                m_Port.Write(CmdPacket, 0, 1);
                // The link handshake is a single raw byte with no length or parity. The device
                // gets 100 ms to answer.
                Thread.Sleep(MAX_AUTO_TIMEOUT);

                /* read the response and verify it is the one expected - ACK */
                if (m_Port.BytesToRead > 0)
                {
                    // Exactly one byte is expected. Any other count is treated as noise, discarded
                    // and retried. A single byte other than ACK fails at once without retrying.
                    if (m_Port.BytesToRead == 1)
                    {
                        if ((byte)m_Port.ReadByte() == COMM_ACK)
                        {
                            return ErrorCode.PROT_SUCCESS;
                        }
                        else
                        {
                            /* bad response */
                            return ErrorCode.PROT_FAILED;
                        }
                    }
                    else
                    {
                        /* garbage data in the return - just toss it */
                        m_Port.DiscardInBuffer();
                    } // extra bytes
                } // bytes returned
            } // retries

            /* didn't get the expected ack back - fail */
            return ErrorCode.PROT_FAILED_TIMEOUT;
        }

        /// <summary>
        /// Closes communications with the panel or reader.
        /// </summary>
        /// <returns></returns>
        public ErrorCode CommClose()
        {
            /* we are talking to the hardware, so disable other communications */
            PingDisable();

            byte[] CmdPacket = new byte[1];
            CmdPacket[0] = COMM_CLOSE;

            /* Retry the command */
            for (int i = 0; i < 3; i++)
            {
                /* start with a clean slate */
                m_Port.DiscardInBuffer();

                /* Write the command and give it time to process */
                m_Port.Write(CmdPacket, 0, 1);
                Thread.Sleep(MAX_AUTO_TIMEOUT);

                /* read the response and verify it is the one expected - ACK */
                if (m_Port.BytesToRead > 0)
                {
                    if (m_Port.BytesToRead == 1)
                    {
                        if ((byte)m_Port.ReadByte() == COMM_ACK)
                        {
                            // The device drops back to 9600 after COMM_CLOSE, so the port follows
                            // it on any single-byte reply, ACK or not. On a timeout the port keeps
                            // its current rate.
                            m_Port.BaudRate = 9600;
                            return ErrorCode.PROT_SUCCESS;
                        }
                        else
                        {
                            /* bad response */
                            m_Port.BaudRate = 9600;
                            return ErrorCode.PROT_FAILED;
                        }
                    }
                    else
                    {
                        /* if there is extra data, just ignore and trash it */
                        m_Port.DiscardInBuffer();
                    } // extra bytes
                } // bytes returned
            } // retries

            /* didn't get the expected ack back - fail */
            return ErrorCode.PROT_FAILED_TIMEOUT;
        }

        /// <summary>
        /// This steps the baud rate up one table entry at a time until lMaxBaud is reached or the
        /// device stops answering. lActualBaud receives the rate both sides ended on. Only the four
        /// table rates are accepted as lMaxBaud.
        /// </summary>
        public ErrorCode CommAutoBaud(long lMaxBaud, out long lActualBaud)
        {
            int     i;
            long    lCurrentBaud;
            byte[]  bTestBytes  = new byte[MAX_AUTO_TIMEOUT];
            byte    bIndex;

            lActualBaud = 0;

            /* we are talking to the hardware, so disable other communications */
            PingDisable();

            /* confirm the maximum buad rate is valid */
            if (lMaxBaud != 9600 && lMaxBaud != 19200 && lMaxBaud != 38400 && lMaxBaud != 57600)
                return ErrorCode.PROT_FAILED;

            /* fill the array with alternating bit masks to use for testing integrity and baud rate */
            for (bIndex = 0; bIndex < MAX_AUTO_TIMEOUT; bIndex++)
            {
                bTestBytes[bIndex] = (bIndex % 2) == 0x00 ? (byte)0x55 : (byte)0xAA;
            }

            /* verify port is open */
            if (m_Port.IsOpen == false)
                return ErrorCode.PROT_FAILED_PORT_NOT_OPEN;

            /* panels and readers hang after power-off and dtr unreset before they forget the
               last baud rate, so wait 1.5 seconds to let it complete */
            Thread.Sleep(MAX_PROT_TIMEOUT);

            /* find the current baud rate index */
            lCurrentBaud = m_Port.BaudRate;

            // The search finds where the port's current rate sits in lBaudRates so stepping starts
            // from there.
            for (i = 0; lBaudRates[i] != lCurrentBaud; i++)
            {
                if (i > MAX_BAUD_RATES)
                {
                    return ErrorCode.PROT_FAILED;
                }
            }

            /* can we already communicate at the requested baud rate? if so, return */
            if (lBaudRates[i] == lMaxBaud)
            {
                lActualBaud = lBaudRates[i];
                return ErrorCode.PROT_SUCCESS;
            }

            /* keep stepping the baud rate up until the panel or reader refuses
               or the maximum requested speed is reached */
            do
            {
                byte[] bPacket = new byte[1];

                /* clear the rx buffer and send a 0xF4 packet which asks for max speed communications */
                m_Port.DiscardInBuffer();
                bPacket[0] = COMM_BAUDUP;

                m_Port.Write(bPacket, 0, 1);
                // The device gets 200 ms to answer BAUDUP. Silence or any reply other than ACK
                // leaves both sides at the current rate, and the call still returns success.
                Thread.Sleep(200);

                /* if there is nothing there at all, we are at common ground.  Just return */
                if (m_Port.BytesToRead < 1)
                {
                    lActualBaud = lBaudRates[i];
                    return ErrorCode.PROT_SUCCESS;
                }

                /* read any response - if it is not an ACK, we stay at the current rate */
                if ((byte)m_Port.ReadByte() != COMM_ACK)
                {
                    lActualBaud = lBaudRates[i];
                    return ErrorCode.PROT_SUCCESS;
                }

                /* the speed up was acknowledged.  Pick a higher baud rate */
                if (i < MAX_BAUD_RATES)
                {
                    i++;
                }

                // The device has agreed to speed up, so the host switches rate before sending the
                // test. The test is then the first traffic at the new rate.
                m_Port.BaudRate = lBaudRates[i];

                /* clear the rx buffer and send a 0xF5 packet which asks speed test */
                m_Port.DiscardInBuffer();

                bPacket[0] = COMM_TEST;
                m_Port.Write(bPacket, 0, 1);
                m_Port.Write(bTestBytes, 0, MAX_AUTO_TIMEOUT);

                /* panels and readers may hang switching baud up */
                Thread.Sleep(200);

                /* if there is nothing there at all, go back one to the last rate that worked */
                if ((m_Port.BytesToRead < 1))
                {
                    /* no connection at current baud, try previous again */
                    if (i > 0)
                        i--;

                    m_Port.BaudRate = lBaudRates[i];

                    /* panels and readers may hang switching baud down */
                    Thread.Sleep(30);

                    lActualBaud = lBaudRates[i];
                    return ErrorCode.PROT_SUCCESS;
                }
            } while (i < MAX_BAUD_RATES && lBaudRates[i] != lMaxBaud);

            lActualBaud = lBaudRates[i];
            return ErrorCode.PROT_SUCCESS;
        }

        public ErrorCode CommTransfer()
        {
            /* we are talking to the hardware, so disable other communications */
            PingDisable();

            byte[] CmdPacket = new byte[1];
            CmdPacket[0] = COMM_TRANSFER;

            /* Retry the command */
            for (int i = 0; i < 3; i++)
            {
                /* start with a clean slate */
                m_Port.DiscardInBuffer();

                /* write the command and give the panel time to process */
                m_Port.Write(CmdPacket, 0, 1);
                // Unlike CommOpen, the wait here is only 10 ms, and the first byte decides the
                // result even when more bytes arrived.
                Thread.Sleep(10);

                /* read the response and verify it is the one expected - ACK */
                if (m_Port.BytesToRead > 0)
                {
                    if (m_Port.BytesToRead >= 1)
                    {
                        if ((byte)m_Port.ReadByte() == COMM_ACK)
                        {
                            return ErrorCode.PROT_SUCCESS;
                        }
                        else
                        {
                            /* bad response */
                            return ErrorCode.PROT_FAILED;
                        }
                    }
                    else
                    {
                        /* garbage data in the return - just toss it */
                        m_Port.DiscardInBuffer();
                    } // extra bytes
                } // bytes returned
            } // retries

            /* didn't get the expected ack back - fail */
            return ErrorCode.PROT_FAILED_TIMEOUT;
        }

        /// <summary>
        /// The order matters. COMM_OPEN must be acknowledged at the current rate before any BAUDUP,
        /// and COMM_TRANSFER is sent only at the final rate. The first failing step's code is
        /// returned, and lActualBaud keeps whatever CommAutoBaud set.
        /// </summary>
        public ErrorCode CommOpenTransferMode(long lMaxBaud, out long lActualBaud)
        {
            lActualBaud = 0;

            /* we are talking to the hardware, so disable other communications */
            PingDisable();

            /* Open port with panel or reader at the current baud rate */
            ErrorCode ec = CommOpen();
            if (ec != ErrorCode.PROT_SUCCESS)
            {
                return ec;
            }

            /* Let's try to find the max supported rate */
            ec = CommAutoBaud(lMaxBaud, out lActualBaud);
            if (ec != ErrorCode.PROT_SUCCESS)
            {
                return ec;
            }

            /* put reader or panel in transfer mode (for reader this has no effect ) */
            ErrorCode tc = CommTransfer();
            if (tc != ErrorCode.PROT_SUCCESS)
            {
                return tc;
            }

            return ErrorCode.PROT_SUCCESS;
        }

        #endregion  // communications setup


        #region Field Firmware Update

        public ErrorCode DeepReset()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine(string.Format(
                "DeepReset()"));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_DEEP_RESET;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            // DataRespLen is 0, but the response length is still taken from the device's reply
            // header.
            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }

        public class REFLASH_ENTRY
        {
            public const byte SIZE_IN_BYTES         = 1;

            public byte     subcommand = SUB_REFLASH_ENTRY;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                data[index] = this.subcommand;
                index += sizeof(byte);

                return data;
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "REFLASH_ENTRY: "
                );
                return strRes;
            }
        }

        public class REFLASH_CODE
        {
            public byte     subcommand = SUB_REFLASH_CODE;
            public uint     address;
            public byte[]   data;

            public byte[] ToByteArray()
            {
                byte[] image = new byte[SIZE_IN_BYTES()];
                int index = 0;

                image[index] = this.subcommand;
                index += sizeof(byte);

                // The address is written in the host's byte order from BitConverter, which is
                // little-endian on x86.
                System.Buffer.BlockCopy(BitConverter.GetBytes(this.address), 0, image, index, sizeof(uint));
                index += sizeof(uint);

                System.Buffer.BlockCopy(this.data, 0, image, index, this.data.Length);

                return image;
            }

            public byte SIZE_IN_BYTES()
            {
                // The 5 header bytes are the subcommand and the 4-byte address. For example, 64
                // code bytes give 69. The result must stay at or below 79 so the parity still fits
                // in the 80-byte packet data, which allows at most 74 code bytes. The cast to byte
                // wraps silently above 255.
                return (byte)(5 + this.data.Length);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "REFLASH_CODE: address={0}, data={1}",
                               address,
                               Encoding.Unicode.GetString(data, 0, data.Length).Trim('\0'));
                return strRes;
            }
        }




        public class REFLASH_EXEC
        {
            /// <summary>
            /// Subcommand 1 byte plus a 2-byte checksum.
            /// </summary>
            public const byte SIZE_IN_BYTES = 3;

            public byte subcommand = SUB_REFLASH_EXEC;
            public ushort image_checksum;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                data[index] = this.subcommand;
                index += sizeof(byte);

                Buffer.BlockCopy(BitConverter.GetBytes(this.image_checksum), 0, data, index, sizeof(ushort));
                index += sizeof(ushort);

                return data;
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "REFLASH_EXEC: image_checksum={0}",
                               image_checksum);
                return strRes;
            }
        }

        /// <summary>
        /// Sets the code to entry mode in the panel or reader
        /// </summary>
        /// <param name="CmdData"></param>
        /// <returns></returns>
        public ErrorCode ReflashEntry(REFLASH_ENTRY CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine(string.Format(
                "ReflashEntry()"));
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_REFLASH_CODE;
            SendPacket.DataLength = REFLASH_ENTRY.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }

        /// <summary>
        /// Sends a block of code to the panel or reader
        /// </summary>
        /// <param name="CmdData"></param>
        /// <returns></returns>
        public ErrorCode ReflashCode(REFLASH_CODE CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine(string.Format(
                "ReflashCode()"));
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_REFLASH_CODE;
            SendPacket.DataLength = CmdData.SIZE_IN_BYTES();
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }

        /// <summary>
        /// Executes the code load - sends the image checksum and sets up the device to start execution
        /// from the code anew
        /// </summary>
        /// <param name="CmdData"></param>
        /// <returns></returns>
        public ErrorCode ReflashExec(REFLASH_EXEC CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine(string.Format(
                "ReflashExec()"));
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_REFLASH_CODE;
            SendPacket.DataLength = REFLASH_EXEC.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }
        #endregion


        #region Panel and reader commands

        /// <summary>
        /// On a transport failure, RspData is left untouched but is still traced.
        /// </summary>
        public ErrorCode Login(LOGIN CmdData, LOGINRESPONSE RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("Login()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_LOGIN;
            // 43 bytes: a 1-byte login type followed by the 42-byte password field.
            SendPacket.DataLength = LOGIN.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                LOGINRESPONSE.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                // Fields are decoded before the status is checked, so on a device error RspData
                // holds whatever bytes the device sent.
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData));

            return ec;
        }

        public ErrorCode Logout()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("Logout()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_LOGOUT;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode SetSysInfo(SYSREC CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("SetSysInfo()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_SET_SYSINFO;
            SendPacket.DataLength = SYSREC.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode GetSysInfo(SYSREC RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            // The timestamps on these trace lines make it possible to match them against the ping
            // thread's trace lines.
            Trace.WriteLine(string.Format(
                "{0} - GetSysInfo()",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_SYSINFO;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                SYSREC.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);

                Trace.WriteLine(string.Format(
                    "{0} - RDR >> {1}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ec.ToString()));

                if (ec == ErrorCode.PROT_STAT_SUCCESS)
                {
                    Trace.WriteLine(string.Format(
                        "{0} - RDR >> {1}",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        RspData.ToString()));
                }
            }
            else
            {
                Trace.WriteLine(string.Format(
                    "{0} - RDR >> {1}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ec.ToString()));
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode SetDateTime(DATETIME_DST CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("SetDateTime()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_SET_DATETIME;
            SendPacket.DataLength = DATETIME_DST.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode GetDateTime(DATETIME_DST RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetDateTime()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_DATETIME;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                DATETIME_DST.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData.ToString()));

            return ec;
        }

        public ErrorCode AddWorldTZ(WORLDTZ CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddWorldTZ()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_ADD_WORLDTZ;
            SendPacket.DataLength = WORLDTZ.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode ResetWorldTZ()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetWorldTZ()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_WORLDTZ;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode GetWorldTZ(ushort CmdData, WORLDTZ RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetWorldTZ()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_WORLDTZ;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                WORLDTZ.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData.ToString()));

            return ec;
        }

        private ErrorCode AddModToken(TOKEN CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddModToken()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_ADDMOD_TOKEN;
            SendPacket.DataLength = TOKEN.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode AddRawToken(TOKEN CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddRawToken()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            // Here the packet is built before pings are suspended, and pings resume before the
            // status is converted. Both are local to this call, so the order does not change the
            // result.
            SendPacket.Command = CMD_ADDRAW_TOKEN;
            SendPacket.DataLength = TOKEN.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            /* stop the PING */
            PingSuspend();

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            /* start the PING */
            PingResume();

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }

        public ErrorCode AddRawTokenPreservePin(TOKEN_REC CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddRawTokenPreservePin()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            SendPacket.Command = CMD_ADDRAW_TOKEN_PRESPIN;
            SendPacket.DataLength = TOKEN_REC.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            /* stop the PING */
            PingSuspend();

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            /* start the PING */
            PingResume();

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }

        private ErrorCode GetToken(ushort CmdData, TOKEN RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            Trace.WriteLine(string.Format(
                "{0} - GetToken()",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
            Trace.WriteLine(string.Format(
                "{0} - RD< {1}",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                CmdData));

            SendPacket.Command = CMD_GET_TOKEN;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                TOKEN.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);

                Trace.WriteLine(string.Format(
                    "{0} - RDR >> {1}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ec.ToString()));

                if (ec == ErrorCode.PROT_STAT_SUCCESS)
                {
                    Trace.WriteLine(string.Format(
                        "{0} - RDR >> {1}",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        RspData.ToString()));
                }
            }
            else
            {
                Trace.WriteLine(string.Format(
                    "{0} - RDR >> {1}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ec.ToString()));
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData));

            return ec;
        }

        public ErrorCode GetUserPIN(ushort CmdData, USER_PIN RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            Trace.WriteLine(string.Format(
                "{0} - GetUserPIN()",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
            Trace.WriteLine(string.Format(
                "{0} - RD< {1}",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                CmdData));

            SendPacket.Command = CMD_GET_USER_PIN;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                USER_PIN.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);

                Trace.WriteLine(string.Format(
                    "{0} - RDR >> {1}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ec));

                if (ec == ErrorCode.PROT_STAT_SUCCESS)
                {
                    Trace.WriteLine(string.Format(
                        "{0} - RDR >> {1}",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        RspData.ToString()));
                }
            }
            else
            {
                Trace.WriteLine(string.Format(
                    "{0} - RDR >> {1}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ec.ToString()));
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode DeleteToken(ulong CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("DeleteToken()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_DELETE_TOKEN;
            // The delete key is sent as 8 bytes, unlike the 2-byte index that GetToken takes.
            SendPacket.DataLength = sizeof(ulong);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode ResetTokenTable()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetTokenTable()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_TOKEN;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode AddModTF(TOKENFORMAT CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddModTF()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_ADDMOD_TF;
            SendPacket.DataLength = TOKENFORMAT.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode GetTF(ushort CmdData, TOKENFORMAT RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetTF()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_TF;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                TOKENFORMAT.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData));

            return ec;
        }

        private ErrorCode DeleteTF(ushort CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("DeleteTF()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_DELETE_TF;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode ResetTFTable()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetTFTable()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_TF;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode AddHoliday(HOLIDAY CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddHoliday()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_ADD_HOLIDAY;
            SendPacket.DataLength = HOLIDAY.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode GetHoliday(ushort CmdData, HOLIDAY RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetHoliday()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData.ToString()));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_HOLIDAY;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                HOLIDAY.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData.ToString()));

            return ec;
        }

        private ErrorCode ResetHolidays()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetHolidays()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_HOLIDAY;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode AddModTZ(TIMEZONE CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddModTZ()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_ADDMOD_TZ;
            SendPacket.DataLength = TIMEZONE.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode GetTZ(ushort CmdData, TIMEZONE RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetTZ()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_TZ;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                TIMEZONE.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);

                if (ec == ErrorCode.PROT_STAT_SUCCESS)
                {
                    Trace.WriteLine(string.Format(
                        "RD> {0}", RspData));
                }
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode DeleteTZ(ulong CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("DeleteTZ()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_DELETE_TZ;
            // The timezone is deleted by an 8-byte key, although TIMEZONE.tz_id is 4 bytes.
            SendPacket.DataLength = sizeof(ulong);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode ResetTZ()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetTZ()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_TZ;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode GetHistCount(out ushort RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetHistCount()");

            RspData = 0;

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_HIST_COUNT;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                sizeof(ushort));

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                // The record count is 2 bytes in host byte order, so at most 65535 records.
                RspData = BitConverter.ToUInt16(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData));

            return ec;
        }

        public ErrorCode GetHistRec(ushort CmdData, HISTORY RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetHistRec()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_HIST_REC;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                HISTORY.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData.ToString()));

            return ec;
        }

        public ErrorCode ResetHist()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetHist()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_HIST;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode AddRdrMode(READERMODE CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("AddRdrMode()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_ADD_RDR_MODE;
            SendPacket.DataLength = READERMODE.SIZE_IN_BYTES;
            Buffer.BlockCopy(CmdData.ToByteArray(), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        private ErrorCode GetRdrMode(ushort CmdData, READERMODE RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetRdrMode()");
            Trace.WriteLine(string.Format(
                "RD< {0}", CmdData));

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_GET_RDR_MODE;
            SendPacket.DataLength = sizeof(ushort);
            Buffer.BlockCopy(BitConverter.GetBytes(CmdData), 0, SendPacket.Data, 0, SendPacket.DataLength);
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                READERMODE.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData));

            return ec;
        }

        private ErrorCode ResetRdrMode()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetRdrMode()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_RDR_MODE;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode ResetAll()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("ResetAll()");

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_ALL;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        /// <summary>
        /// This is a one-shot ping. The background thread builds its own ping packet and does not
        /// call this method.
        /// </summary>
        private ErrorCode Ping()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_PING;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode GetDiagInfo(DIAGINFO RspData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            Trace.WriteLine("GetDiagInfo() - Calling PingSuspend");

            /* stop the PING */
            PingSuspend();

            Trace.WriteLine("GetDiagInfo() - Returned from PingSuspend");

            SendPacket.Command = CMD_GET_DIAGINFO;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                DIAGINFO.SIZE_IN_BYTES);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                RspData.FromByteArray(ReceivePacket.Data, 0);
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            Trace.WriteLine(string.Format(
                "RD> {0}", RspData));

            return ec;
        }

        public ErrorCode SetReaderTech(byte CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_SET_READER_TECH;
            SendPacket.DataLength = sizeof(byte);
            SendPacket.Data[0] = CmdData;
            CalcTXParity(SendPacket);

            /* the reader does not answer this command */
            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                -1);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            return ec;
        }

        public ErrorCode SetOnline(byte CmdData)
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_SET_ONLINE;
            SendPacket.DataLength = sizeof(byte);
            SendPacket.Data[0] = CmdData;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode UnlockOnce()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_UNLOCK_ONCE;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode ResetDiagCode()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_DIAGCODE;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        public ErrorCode ResetUseCount()
        {
            CMDPACKET_TYPE SendPacket = new CMDPACKET_TYPE();
            RSPPACKET_TYPE ReceivePacket = new RSPPACKET_TYPE();

            /* stop the PING */
            PingSuspend();

            SendPacket.Command = CMD_RESET_USECOUNT;
            SendPacket.DataLength = 0;
            CalcTXParity(SendPacket);

            ErrorCode ec = ExecProtCommand(
                SendPacket,
                ReceivePacket,
                0);

            if (ec == ErrorCode.PROT_SUCCESS)
            {
                ec = StatusConvert(ReceivePacket.Status);
            }

            /* start the PING */
            PingResume();

            return ec;
        }

        #endregion


        #region Panel System Functions

        /// <summary>
        /// Three raw bytes: day, month, and year counted from 1900.
        /// </summary>
        public class _DATE
        {
            public const byte SIZE_IN_BYTES = 3;

            public byte day { get; set; }
            public byte month { get; set; }
            public byte year { get; set; }

            public _DATE()
            {
                day     = 0;
                month   = 0;
                year    = 0;
            }

            public byte[] ToByteArray()
            {
                return new byte[] { day, month, year };
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                day = data[index];
                index += sizeof(byte);

                month = data[index];
                index += sizeof(byte);

                year = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                // This prints month/day/year. For example, day 5, month 3, year 124 prints as
                // 03/05/2024.
                return String.Format(
                    "{1:D2}/{0:D2}/{2:D4}",
                    day,
                    month,
                    year + 1900);
            }
        }

        public class _TIME
        {
            public const byte SIZE_IN_BYTES = 2;

            public byte hour { get; set; }
            public byte minute { get; set; }

            public _TIME()
            {
                hour    = 0;
                minute  = 0;
            }

            public byte[] ToByteArray()
            {
                return new byte[] { hour, minute };
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                hour = data[index];
                index += sizeof(byte);

                minute = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                return String.Format(
                    "{0:D2}:{1:D2}",
                    hour,
                    minute);
            }
        }

        public class _DATETIME
        {
            /// <summary>
            /// 3 + 2 = 5 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = _DATE.SIZE_IN_BYTES + _TIME.SIZE_IN_BYTES;

            public _DATE date { get; set; }
            public _TIME time { get; set; }

            public _DATETIME()
            {
                date = new _DATE();
                time = new _TIME();
            }

            public byte[] ToByteArray()
            {
                byte[]  data    = new byte[SIZE_IN_BYTES];
                int     index   = 0;

                Buffer.BlockCopy(date.ToByteArray(), 0, data, index, _DATE.SIZE_IN_BYTES);
                index += _DATE.SIZE_IN_BYTES;

                Buffer.BlockCopy(time.ToByteArray(), 0, data, index, _TIME.SIZE_IN_BYTES);
                index += _TIME.SIZE_IN_BYTES;

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                date.FromByteArray(data, index);
                index += _DATE.SIZE_IN_BYTES;

                time.FromByteArray(data, index);
                index += _TIME.SIZE_IN_BYTES;
            }

            public override string ToString()
            {
                return String.Format(
                    "{0} {1}",
                    date.ToString(),
                    time.ToString());
            }
        }

        public class LOGIN
        {
            /// <summary>
            /// 42 + 1 = 43 bytes, which fits the 79-byte data limit.
            /// </summary>
            public const byte SIZE_IN_BYTES = MAX_PASSWORD_LENGTH + 1;  // + byte login_type

            public byte     login_type;
            /// <summary>
            /// Exactly MAX_PASSWORD_LENGTH bytes are copied, so this array must never be shorter.
            /// That is 21 UTF-16 characters, per MAX_UNICODE_PASSWORD_LENGTH.
            /// </summary>
            public byte[]   password = new byte[MAX_PASSWORD_LENGTH];

            public byte[] ToByteArray()
            {
                byte[]  data    = new byte[SIZE_IN_BYTES];
                int     index   = 0;

                data[index] = this.login_type;
                index += sizeof(byte);

                Buffer.BlockCopy(this.password, 0, data, index, MAX_PASSWORD_LENGTH);

                return data;
            }

            public override string ToString()
            {
                string strRes = String.Format(
                    "LOGIN: login_type={0}, password={1}",
                    login_type,
                    "********");
                return strRes;
            }
        }

        public class LOGINRESPONSE
        {
            /// <summary>
            /// 4 + 2 + 7 + 1 + 1 = 15 bytes, decoded in the same order below.
            /// </summary>
            public const byte SIZE_IN_BYTES = 4 + 2 + 7 + 1 + 1;

            public uint         Panel_ID;
            public ushort       Reader_ID;
            public byte[]       Software_ID = new byte[7];
            public byte         Version_Major;
            public byte         Version_Minor;

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* Panel ID */
                Panel_ID = BitConverter.ToUInt32(data, index);
                index += sizeof(uint);

                /* Reader ID */
                Reader_ID = BitConverter.ToUInt16(data, index);
                index += sizeof(ushort);

                /* Software ID */
                Buffer.BlockCopy(data, index, Software_ID, 0, 7);
                index += 7;

                /* Software Version, major */
                Version_Major = data[index];
                index += sizeof(byte);

                /* Software Version, minor */
                Version_Minor = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "LOGINRESPONSE: Panel_ID={0}, Reader_ID={1}, Software_ID={2}, Version_Major={3}, Version_Minor={4}",
                               Panel_ID,
                               Reader_ID,
                               Encoding.ASCII.GetString(Software_ID, 0, Software_ID.Length).Trim('\0'),
                               Version_Major,
                               Version_Minor);
                return strRes;
            }
        }

        public class DATETIME_DST
        {
            /// <summary>
            /// 5 + 1 = 6 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = _DATETIME.SIZE_IN_BYTES + 1;  // + byte DST_Enable

            public _DATETIME dt { get; set; }
            public byte DST_Enable { get; set; }

            public DATETIME_DST()
            {
                dt = new _DATETIME();
            }

            public byte[] ToByteArray()
            {
                byte[]  data    = new byte[SIZE_IN_BYTES];
                int     index   = 0;

                Buffer.BlockCopy(dt.ToByteArray(), 0, data, index, _DATETIME.SIZE_IN_BYTES);
                index += _DATETIME.SIZE_IN_BYTES;

                data[index] = this.DST_Enable;
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* DATE TIME */
                dt.FromByteArray(data, index);
                index += _DATETIME.SIZE_IN_BYTES;

                /* DST ENABLE */
                DST_Enable = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "DATETIME_DST dt={0}, DST_Enable={1}",
                               dt.ToString(),
                               DST_Enable);
                return strRes;
            }
        }

        public class SYSREC
        {
            /// <summary>
            /// This adds up to 72 bytes, the largest record here. It still fits: 72 data bytes plus
            /// parity is 73, within 80. The sum must match the write order in ToByteArray byte for
            /// byte.
            /// </summary>
            public const byte SIZE_IN_BYTES = 4 + 2 + MAX_PASSWORD_LENGTH
                                + 1 + 4 + 2 + 1 + 4 + 4 + 1 + 1 + 1
                                + 2 + 1 + 1 + 1;

            /// <summary>
            /// resource id (serial number) assigned to this panel/reader
            /// </summary>
            public UInt32 panel_id;

            /// <summary>
            /// resource id (serial number) assigned to any panel controlled reader
            /// </summary>
            public UInt16 reader_id;

            /// <summary>
            /// password (valid only for virtual panels - which are really computers acting like panels
            /// </summary>
            public byte[] password = new byte[MAX_PASSWORD_LENGTH];

            /// <summary>
            /// current control mode of this reader
            /// </summary>
            public byte online_mode;

            /// <summary>
            /// how many live tokens are active in this panel - i.e. that are enabled, but not expired and not date-restricted
            /// </summary>
            public UInt32 chassis_volume;

            /// <summary>
            /// How many people (cards) can fit in our token table
            /// </summary>
            public UInt16 num_users;

            /// <summary>
            /// How much memory does this panel or reader have (in MB)
            /// </summary>
            public byte memory_size;

            /// <summary>
            /// first guest pin number this panel or reader can use
            /// </summary>
            public UInt32 guest_start_number;

            /// <summary>
            /// number of tokens beyond start_number this panel or reader will use
            /// </summary>
            public UInt32 guest_number_range;

            /// <summary>
            /// minutes a valid card will unlock
            /// </summary>
            public byte unlock_duration;

            /// <summary>
            /// minutes a valid card will stay unlocked when held during unlock
            /// </summary>
            public byte ext_unlock_duration;

            /// <summary>
            /// Maximum retry attempts
            /// </summary>
            public byte denied_attempts_limit;

            /// <summary>
            /// Time for false card attempts to expire (in minutes)
            /// </summary>
            public UInt16 denied_attempts_timeout;

            /* look ahead mode definition values */
            public byte look_ahead_offset;
            public byte look_ahead_range;

            /*
             * Bit Field to Values
             *  7   6   5   4   3   2   1   0
             *  -   -   -   -   -   -   -   -   0b00000000
             *  1                               0b10000000  ena_use_limit       = bit_field & 0x80 > 0
             *      1                           0b01000000  ena_activation_date = bit_field & 0x40 > 0
             *          1                       0b00100000  ena_deadtvation_dat = bit_field & 0x20
             *              1                   0b00010000  ena_two_token_cntr  = bit_field & 0x10
             *                  1               0b00001000  ena_look_ahead      = bit_field & 0x08
             *                      1           0b00000100  ena_guest           = bit_field & 0x04
             */
            public byte bit_field { private get; set; }
            public bool ena_use_limit           { get { return (bit_field & 0x80) > 0; } }
            public bool ena_activation_date     { get { return (bit_field & 0x40) > 0; } }
            public bool ena_deactivation_date   { get { return (bit_field & 0x20) > 0; } }
            public bool ena_two_token_control   { get { return (bit_field & 0x10) > 0; } }
            public bool ena_look_ahead          { get { return (bit_field & 0x08) > 0; } }
            public bool ena_guest               { get { return (bit_field & 0x04) > 0; } }

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(this.panel_id), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                Buffer.BlockCopy(BitConverter.GetBytes(this.reader_id), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                Buffer.BlockCopy(this.password, 0, data, index, MAX_PASSWORD_LENGTH);
                index += MAX_PASSWORD_LENGTH;

                data[index] = this.online_mode;
                index += sizeof(byte);

                Buffer.BlockCopy(BitConverter.GetBytes(this.chassis_volume), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                Buffer.BlockCopy(BitConverter.GetBytes(this.num_users), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                data[index] = this.memory_size;
                index += sizeof(byte);

                Buffer.BlockCopy(BitConverter.GetBytes(this.guest_start_number), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                Buffer.BlockCopy(BitConverter.GetBytes(this.guest_number_range), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                data[index] = this.unlock_duration;
                index += sizeof(byte);

                data[index] = this.ext_unlock_duration;
                index += sizeof(byte);

                data[index] = this.denied_attempts_limit;
                index += sizeof(byte);

                Buffer.BlockCopy(BitConverter.GetBytes(this.denied_attempts_timeout), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                data[index] = this.look_ahead_offset;
                index += sizeof(byte);

                data[index] = this.look_ahead_range;
                index += sizeof(byte);

                data[index] = this.bit_field;
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* Panel ID */
                panel_id = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* Reader ID */
                reader_id = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* Password */
                Buffer.BlockCopy(data, index, password, 0, MAX_PASSWORD_LENGTH);
                index += MAX_PASSWORD_LENGTH;

                /* Online Mode for Readers - Online, offline */
                online_mode = data[index];
                index += sizeof(byte);

                /* Chassis Volume */
                chassis_volume = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* Num Users */
                num_users = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* Memory Size */
                memory_size = data[index];
                index += sizeof(byte);

                /* Guest start number */
                guest_start_number = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* Guest number range */
                guest_number_range = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* Unlock Duration */
                unlock_duration = data[index];
                index += sizeof(byte);

                /* Extended Unlock Duration */
                ext_unlock_duration = data[index];
                index += sizeof(byte);

                /* Denied Attempts limit */
                denied_attempts_limit = data[index];
                index += sizeof(byte);

                /* Denied Attempts Limit timeout */
                denied_attempts_timeout = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* look ahead mode definition values */
                look_ahead_offset = data[index];
                index += sizeof(byte);

                look_ahead_range = data[index];
                index += sizeof(byte);

                bit_field = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "SYSREC:\r\n") +
                               String.Format(
                               "    panel_id                   ={0}\r\n",
                               panel_id) +
                               String.Format(
                               "    reader_id                  ={0}\r\n",
                               reader_id) +
                               String.Format(
                               "    password                   ={0}\r\n",
                               "********") +
                               String.Format(
                               "    online_mode                ={0}\r\n",
                               online_mode) +
                               String.Format(
                               "    chassis_volume             ={0}\r\n",
                               chassis_volume) +
                               String.Format(
                               "    num_users                  ={0}\r\n",
                               num_users) +
                               String.Format(
                               "    memory_size                ={0}\r\n",
                               memory_size) +
                               String.Format(
                               "    guest_start_number         ={0}\r\n",
                               guest_start_number) +
                               String.Format(
                               "    guest_number_range         ={0}\r\n",
                               guest_number_range) +
                               String.Format(
                               "    unlock_duration            ={0}\r\n",
                               unlock_duration) +
                               String.Format(
                               "    ext_unlock_duration        ={0}\r\n",
                               ext_unlock_duration) +
                               String.Format(
                               "    denied_attempts_limit      ={0}\r\n",
                               denied_attempts_limit) +
                               String.Format(
                               "    denied_attempts_timeout    ={0}\r\n",
                               denied_attempts_timeout) +
                               String.Format(
                               "    look_ahead_offset          ={0}\r\n",
                               look_ahead_offset) +
                               String.Format(
                               "    look_ahead_range           ={0}\r\n",
                               look_ahead_range) +
                               String.Format(
                               "    ena_use_limit              ={0}\r\n",
                               ena_use_limit) +
                               String.Format(
                               "    ena_activation_date        ={0}\r\n",
                               ena_activation_date) +
                               String.Format(
                               "    ena_deactivation_date      ={0}\r\n",
                               ena_deactivation_date) +
                               String.Format(
                               "    ena_two_token_control      ={0}\r\n",
                               ena_two_token_control) +
                               String.Format(
                               "    ena_look_ahead             ={0}\r\n",
                               ena_look_ahead) +
                               String.Format(
                               "    ena_guest                  ={0}\r\n",
                               ena_guest);
                return strRes;
            }
        }

        public class HISTORY
        {
            /// <summary>
            /// 1 + 4 + 1 + 5 = 11 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = 1 + 4 + 1 + _DATETIME.SIZE_IN_BYTES;

            /// <summary>
            /// system/reader event id. Idx via enums as defined by the system software
            /// </summary>
            public byte event_id;

            /// <summary>
            /// resource id being used for this guy or:
            /// gate > 0 = event tokenID = sensor number
            /// gate == 0 events tokenID as below:
            ///     unlock          = card's SysType byte
            ///      bolt suppress   = controller ID of the suppressed card
            ///     unlock denied   = last 4 bytes of the card
            ///     supervisor      = card't SysType byte
            ///     guest           = card's SysType byte
            ///     trace           = card except first and last bytes
            ///     ext unlock      = card't SysType byte
            /// </summary>
            public UInt32 token_id;

            /// <summary>
            /// the resource id's issue code
            /// gate > 0 = zero
            /// gate == 0 events token id as below:
            ///     unlock          = 0
            ///     bolt suppress   =0
            ///     unlock denied   = 1st byte of the card
            ///     supervisor      = issue_code
            ///     guest           = issue_code
            ///     trace           = last byte of the card
            ///     ext unlock      = issue_code
            /// </summary>
            public byte token_ic;

            /// <summary>
            /// date-time stamp
            /// </summary>
            public _DATETIME dt = new _DATETIME();

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* Event ID */
                event_id = data[index];
                index += sizeof(byte);
                /* Token ID */
                token_id = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* Issue Code */
                token_ic = data[index];
                index += sizeof(byte);

                /* date time stamp */
                dt.FromByteArray(data, index);
                index += _DATETIME.SIZE_IN_BYTES;
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "HISTORY: event_id={0}, token_id={1}, token_ic={2}, dt={3}",
                               event_id,
                               token_id,
                               token_ic,
                               dt.ToString());
                return strRes;

            }
        }

        public class HOLIDAY
        {
            /// <summary>
            /// 3 + 2 + 1 = 6 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = _DATE.SIZE_IN_BYTES + 2 + 1;

            /// <summary>
            /// date of this holiday
            /// </summary>
            public _DATE date = new _DATE();

            /// <summary>
            /// positive = number of subsequent days that are effectively holidays
            /// negative = the duration of this holiday is actually one day minus the number of days specified by this number
            ///     i.e. holiday period is the intersection of the days between date and num_days (inclusively)
            /// </summary>
            public UInt16 num_days;

            /// <summary>
            /// for future use - is this a legal holiday or union holiday - determines any special importance to this day (widows walk) or
            /// is this for a specific schedule
            /// </summary>
            public byte type;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(this.date.ToByteArray(), 0, data, index, _DATE.SIZE_IN_BYTES);
                index += _DATE.SIZE_IN_BYTES;

                Buffer.BlockCopy(BitConverter.GetBytes(this.num_days), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                data[index] = this.type;
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* date */
                date.FromByteArray(data, index);
                index += _DATE.SIZE_IN_BYTES;

                /* num_days */
                num_days = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* type */
                type = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "HOLIDAY: date={0}, num_days={1}, type={2}",
                               date.ToString(),
                               num_days,
                               type);
                return strRes;
            }
        }

        public class READERMODE
        {
            /// <summary>
            /// 4 + 1 + 1 = 6 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = 4 + 1 + 1;

            /// <summary>
            /// resource id - 0 - reader online modes, >0 tokenfcn schedule tz_id
            /// </summary>
            public UInt32 tz_id;

            /// <summary>
            /// start operation of tz_id if 0, else starting time minutes since last reset+1
            /// </summary>
            public byte start;

            /// <summary>
            /// end operation of tz_id - ending time minutes since last reset, closed interval
            /// </summary>
            public byte end;



            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(this.tz_id), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                data[index] = this.start;
                index += sizeof(byte);

                data[index] = this.end;
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* tz_id */
                tz_id = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* start */
                start = data[index];
                index += sizeof(byte);

                /* end */
                end = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "READERMODE: tz_id={0}, start={1}, end={2}",
                               tz_id,
                               start,
                               end);
                return strRes;

            }
        }

        public class TZ_INTERVAL
        {
            /// <summary>
            /// 2 + 2 + 1 + 1 = 6 bytes: start, end, dow and type.
            /// </summary>
            public const byte SIZE_IN_BYTES = _TIME.SIZE_IN_BYTES + _TIME.SIZE_IN_BYTES + 2 * 1;

            /// <summary>
            /// system start time for this interval - suntime encoded
            /// </summary>
            public _TIME start = new _TIME();

            /// <summary>
            /// system end time for this interval - suntime encoded
            /// </summary>
            public _TIME end = new _TIME();

            /// <summary>
            /// note the order of fields is for aligned memory access since we want to search on end time
            /// days of the week for this interval - day_of_week enumerator overlayed for easier tokenfcn definition
            /// </summary>
            public byte dow;

            /// <summary>
            /// for future use - meaning of any real reader/panel exceptions to the plan at all
            /// </summary>
            public byte type;

            public TZ_INTERVAL()
            {
                start   = new _TIME();
                end     = new _TIME();
                dow     = 0x00;
                type    = 0x00;
            }

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(this.start.ToByteArray(), 0, data, index, _TIME.SIZE_IN_BYTES);
                index += _TIME.SIZE_IN_BYTES;

                Buffer.BlockCopy(this.end.ToByteArray(), 0, data, index, _TIME.SIZE_IN_BYTES);
                index += _TIME.SIZE_IN_BYTES;

                data[index] = this.dow;
                index += sizeof(byte);

                data[index] = this.type;
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* time zone bits */
                start.FromByteArray(data, index);
                index += _TIME.SIZE_IN_BYTES;

                end.FromByteArray(data, index);
                index += _TIME.SIZE_IN_BYTES;

                dow = data[index];
                index += sizeof(byte);

                type = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "TZ_INTERVAL: start={0}, end={1}, dow={2}, type={3}",
                               start,
                               end,
                               dow,
                               type);
                return strRes;
            }
        }

        public class TIMEZONE
        {
            /// <summary>
            /// 4 + 6 × 6 = 40 bytes. The array size 6 is repeated in the constructor and in both
            /// loops, so all of them must change together.
            /// </summary>
            public const byte SIZE_IN_BYTES = 4 + (6 * TZ_INTERVAL.SIZE_IN_BYTES);

            public UInt32 tz_id;                        // token schedule number - tied to tokens in tokenfcn tz[4]
            public TZ_INTERVAL[] tz_interval;          // the intervals of this timezone

            public TIMEZONE()
            {
                tz_id       = 0;
                tz_interval = new TZ_INTERVAL[6];

                for (int i = 0; i < 6; i++)
                {
                    tz_interval[i] = new TZ_INTERVAL();
                }
            }

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                /* tz id */
                Buffer.BlockCopy(BitConverter.GetBytes(this.tz_id), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                /* tz interval[DOW] */
                for (int i = 0; i < 6; i++)
                {
                    Buffer.BlockCopy(tz_interval[i].ToByteArray(), 0, data, index, TZ_INTERVAL.SIZE_IN_BYTES);
                    index += TZ_INTERVAL.SIZE_IN_BYTES;
                }

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* tz id */
                tz_id = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* tz interval array */
                for (int i = 0; i < 6; i++)
                {
                    tz_interval[i].FromByteArray(data, index);
                    index += TZ_INTERVAL.SIZE_IN_BYTES;
                }
            }

            public override string ToString()
            {
                string strRes;

                strRes = "";
                strRes += String.Format(
                     "TIMEZONE:\r\n");
                strRes += String.Format(
                     "    tz_id={0}",
                     tz_id);

                for (int i = 0; i < 6; i++)
                {
                    strRes += "\r\n";
                    strRes += String.Format(
                         "    tz_interval[{0}]={1}",
                         i,
                         tz_interval[i]);
                }
                return strRes;
            }
        }

        public class TOKEN
        {
            /// <summary>
            /// 4 + 1 + 3 + 3 + 1 + 2 + 1 + 4 = 19 bytes. This is written as a literal, so it must
            /// be kept in step with the field list by hand.
            /// </summary>
            public const byte SIZE_IN_BYTES = 19;

            /// <summary>
            /// The token id number
            /// </summary>
            public UInt32   id;
            public byte     issue_code;
            public _DATE    activation = new _DATE();
            public _DATE    deactivation = new _DATE();
            public byte     use_limit;
            public UInt16   dflt_pin;
            public byte     user_flags;
            public byte[]   time_zones = new byte[4];

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(this.id), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                data[index] = this.issue_code;
                index += sizeof(byte);

                Buffer.BlockCopy(this.activation.ToByteArray(), 0, data, index, _DATE.SIZE_IN_BYTES);
                index += _DATE.SIZE_IN_BYTES;

                Buffer.BlockCopy(this.deactivation.ToByteArray(), 0, data, index, _DATE.SIZE_IN_BYTES);
                index += _DATE.SIZE_IN_BYTES;

                data[index] = this.use_limit;
                index += sizeof(byte);

                Buffer.BlockCopy(BitConverter.GetBytes(this.dflt_pin), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                data[index] = this.user_flags;
                index += sizeof(byte);

                data[index] = this.time_zones[0];
                index += sizeof(byte);

                data[index] = this.time_zones[1];
                index += sizeof(byte);

                data[index] = this.time_zones[2];
                index += sizeof(byte);

                data[index] = this.time_zones[3];
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* Token ID */
                id = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* Issue code */
                issue_code = data[index];
                index += sizeof(byte);

                /* Activation date */
                activation.FromByteArray(data, index);
                index += _DATE.SIZE_IN_BYTES;

                /* Deactivation date */
                deactivation.FromByteArray(data, index);
                index += _DATE.SIZE_IN_BYTES;

                /* Use limit */
                use_limit = data[index];
                index += sizeof(byte);

                /* Default Pin */
                dflt_pin = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* User Flags */
                user_flags = data[index];
                index += sizeof(byte);

                /* timezone0 */
                time_zones[0] = data[index];
                index += sizeof(byte);

                /* timezone1 */
                time_zones[1] = data[index];
                index += sizeof(byte);

                /* timezone2 */
                time_zones[2] = data[index];
                index += sizeof(byte);

                /* timezone3 */
                time_zones[3] = data[index];
                index += sizeof(byte);
            }

            /// <summary>
            /// The PIN is masked in the trace, and time_zones is not printed.
            /// </summary>
            public override string ToString()
            {
                return String.Format(
                     "TOKEN:\r\n") +
                     String.Format(
                     "    id                      ={0}\r\n",
                     id) +
                     String.Format(
                     "    issue_code              ={0}\r\n",
                     issue_code) +
                     String.Format(
                     "    activation              ={0}\r\n",
                     activation) +
                     String.Format(
                     "    deactivation            ={0}\r\n",
                     deactivation) +
                     String.Format(
                     "    use_limit               ={0}\r\n",
                     use_limit) +
                     String.Format(
                     "    dflt_pin                ={0}\r\n",
                     "****") +
                     String.Format(
                     "    user_flags              =0x{0:X2}\r\n",
                     user_flags);
            }
        }

        public class TOKEN_REC
        {
            /// <summary>
            /// 19 + 2 = 21 bytes, the token followed by its user PIN.
            /// </summary>
            public const byte SIZE_IN_BYTES = TOKEN.SIZE_IN_BYTES + 2;

            /// <summary>
            /// visible validating token
            /// </summary>
            public TOKEN tkn = new TOKEN();

            /// <summary>
            /// token's alternate password
            /// </summary>
            public UInt16 user_pin;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(this.tkn.ToByteArray(), 0, data, index, TOKEN.SIZE_IN_BYTES);
                index += TOKEN.SIZE_IN_BYTES;

                Buffer.BlockCopy(BitConverter.GetBytes(this.user_pin), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* TOKEN */
                tkn.FromByteArray(data, index);
                index += TOKEN.SIZE_IN_BYTES;

                /* PIN */
                user_pin = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "TOKEN_REC: tkn={0}, user_pin={1}",
                               tkn,
                               "****");
                return strRes;
            }
        }

        public class USER_PIN
        {
            /// <summary>
            /// 4 + 2 = 6 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = 4 + 2;

            /// <summary>
            /// the resource id associated with this user PIN
            /// </summary>
            public UInt32 token_id;

            /// <summary>
            /// PIN code to be associated with this token ID
            /// </summary>
            public UInt16 user_pin;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(this.token_id), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                Buffer.BlockCopy(BitConverter.GetBytes(this.user_pin), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* Token ID */
                token_id = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* User Pin */
                user_pin = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "USER_PIN: token_id={0}, user_pin={1}",
                               token_id,
                               "****");
                return strRes;
            }
        }

        public class WORLDTZ
        {
            /// <summary>
            /// 5 × 2 + 4 + 4 = 18 bytes. The field order is standard, its bias, daylight, then its
            /// bias.
            /// </summary>
            public const byte SIZE_IN_BYTES = _DATETIME.SIZE_IN_BYTES * 2 + 4 + 4;

            public _DATETIME standard = new _DATETIME();
            public UInt32 standard_bias;
            public _DATETIME daylight = new _DATETIME();
            public UInt32 daylight_bias;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(this.standard.ToByteArray(), 0, data, index, _DATETIME.SIZE_IN_BYTES);
                index += _DATETIME.SIZE_IN_BYTES;

                Buffer.BlockCopy(BitConverter.GetBytes(this.standard_bias), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                Buffer.BlockCopy(this.daylight.ToByteArray(), 0, data, index, _DATETIME.SIZE_IN_BYTES);
                index += _DATETIME.SIZE_IN_BYTES;

                Buffer.BlockCopy(BitConverter.GetBytes(this.daylight_bias), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* standard */
                standard.FromByteArray(data, index);
                index += _DATETIME.SIZE_IN_BYTES;

                /* standard_bias */
                standard_bias = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                /* daylight */
                daylight.FromByteArray(data, index);
                index += _DATETIME.SIZE_IN_BYTES;

                /* daylight_bias */
                daylight_bias = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "WORLDTZ: standard={0}, standard_bias={1}, daylight={2}, daylight_bias={3}",
                               standard,
                               standard_bias,
                               daylight,
                               daylight_bias);
                return strRes;
            }
        }

        public class TOKENFORMAT
        {
            /// <summary>
            /// 2 + 1 + 1 + 4 + 9 single bytes = 17 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = 2 + 1 + 1 + 4 + 1 + 1 + 1 + 1 + 1 + 1 + 1 + 1 + 1;

            /* id for this format, RESERV_FORMAT = 0x0000 */
            public UInt16 id;

            /* format type RSVD formats 0x00-0x0F */
            public byte type;

            /* card length in bytes */
            public byte length;

            /* a unique id the customer might use/assign */
            public UInt32 facility_code;

            /* FIRST id_length_RSVD bits from idx id_location_RSVD */
            public byte id_location;
            public byte id_length;

            /* FIRST fc_length bits from idx fc_location_RSVD */
            public byte fc_location;
            public byte fc_length;

            /* FIRST ic_length bits from idx ic_location_RSVD */
            public byte ic_location;
            public byte ic_length;

            /* bits to consider for even parity (2-bit parity only) */
            public byte bits_even_parity;

            /* bits to consider for odd parity (2-bit parity only) */
            public byte bits_odd_parity;

            /*
             * Bit Field to Values
             *  0b00000100  guest_format    = bit_field & 0x04
             *  0b00000010  min_len_val     = bit_field & 0x02
             *  0b00000001  two_bit_parity  = bit_field & 0x01
             */
            public byte bit_field { private get; set; }
            public bool guest_format         { get { return (this.bit_field & 0x04) > 0; } }
            public bool min_len_val          { get { return (this.bit_field & 0x02) > 0; } }
            public bool two_bit_parity       { get { return (this.bit_field & 0x01) > 0; } }

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(this.id), 0, data, index, sizeof(UInt16));
                index += sizeof(UInt16);

                data[index] = this.type;
                index += sizeof(byte);

                data[index] = this.length;
                index += sizeof(byte);

                Buffer.BlockCopy(BitConverter.GetBytes(this.facility_code), 0, data, index, sizeof(UInt32));
                index += sizeof(UInt32);

                data[index] = this.id_location;
                index += sizeof(byte);

                data[index] = this.id_length;
                index += sizeof(byte);

                data[index] = this.fc_location;
                index += sizeof(byte);

                data[index] = this.fc_length;
                index += sizeof(byte);

                data[index] = this.ic_location;
                index += sizeof(byte);

                data[index] = this.ic_length;
                index += sizeof(byte);

                data[index] = this.bits_even_parity;
                index += sizeof(byte);

                data[index] = this.bits_odd_parity;
                index += sizeof(byte);

                data[index] = this.bit_field;
                index += sizeof(byte);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* token format id */
                id = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* token format type */
                type = data[index];
                index += sizeof(byte);

                /* token format length */
                length = data[index];
                index += sizeof(byte);

                /* token format facility code */
                facility_code = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                id_location = data[index];
                index += sizeof(byte);

                id_length = data[index];
                index += sizeof(byte);

                fc_location = data[index];
                index += sizeof(byte);

                fc_length = data[index];
                index += sizeof(byte);

                ic_location = data[index];
                index += sizeof(byte);

                ic_length = data[index];
                index += sizeof(byte);

                bits_even_parity = data[index];
                index += sizeof(byte);

                bits_odd_parity = data[index];
                index += sizeof(byte);

                bit_field = data[index];
                index += sizeof(byte);
            }

            public override string ToString()
            {
                string strRes;
                strRes = "";
                strRes += String.Format(
                           "TOKENFORMAT:\r\n");
                strRes += String.Format(
                           "    id                  ={0}\r\n",
                            id);
                strRes += String.Format(
                           "    type                ={0}\r\n",
                            type);
                strRes += String.Format(
                           "    length              ={0}\r\n",
                            length);
                strRes += String.Format(
                           "    facility_code       ={0}\r\n",
                            facility_code);
                strRes += String.Format(
                           "    id_location         ={0}\r\n",
                            id_location);
                strRes += String.Format(
                           "    id_length           ={0}\r\n",
                            id_length);
                strRes += String.Format(
                           "    fc_location         ={0}\r\n",
                            fc_location);
                strRes += String.Format(
                           "    fc_length           ={0}\r\n",
                            fc_length);
                strRes += String.Format(
                           "    ic_location         ={0}\r\n",
                            ic_location);
                strRes += String.Format(
                           "    ic_length           ={0}\r\n",
                            ic_length);
                strRes += String.Format(
                           "    bits_even_parity    ={0}\r\n",
                            bits_even_parity);
                strRes += String.Format(
                           "    bits_odd_parity     ={0}\r\n",
                            bits_odd_parity);
                strRes += String.Format(
                           "    guest_format        ={0}\r\n",
                            guest_format);
                strRes += String.Format(
                           "    min_len_val         ={0}\r\n",
                            min_len_val);
                strRes += String.Format(
                           "    two_bit_parity      ={0}\r\n",
                            two_bit_parity);
                return strRes;
            }
        }

        #endregion

        #region Panel diagnostic functions

        public class DIAGINFO
        {
            /// <summary>
            /// 2 + 4 + 1 + 1 + 1 = 9 bytes. On the wire, the 4-byte Use_Count comes last, after the
            /// three single bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = 2 + 4 + 1 + 1 + 1;

            /// <summary>
            /// any diagnostic bit or 0 if none that has been logged manually via ManualLogDiag()
            /// </summary>
            public UInt16 Diag_code;

            /// <summary>
            /// extrapolation of last lead acid measurement since last charge or reconditioning
            /// </summary>
            public byte Battery_level;

            /// <summary>
            /// if not fully-charged and has not been reconditioned recently, as an extrapolation from the last lead acid measurement
            /// </summary>
            public byte Backup_status;

            /// <summary>
            /// Indicator of control mode or locked
            /// </summary>
            public byte Online_Mode;

            /// <summary>
            /// Counter that indicates the number of times and unlock command has been bestowed on this panel
            /// </summary>
            public uint Use_Count;

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* diagnostic code */
                Diag_code = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* battery level */
                Battery_level = data[index];
                index += sizeof(byte);

                /* backup battery charge status */
                Backup_status = data[index];
                index += sizeof(byte);

                /* Reader Online Mode */
                Online_Mode = data[index];
                index += sizeof(byte);

                /* Panel use counter */
                Use_Count = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);
            }

            public override string ToString()
            {
                string strRes = String.Format(
                               "DIAGINFO: Diag_code={0}, Battery_level={1}, Backup_status={2}, Online_Mode={3}, Use_Count={4}",
                               Diag_code,
                               Battery_level,
                               Backup_status,
                               Online_Mode,
                               Use_Count);
                return strRes;
            }
        }

        public class DOTLINFO
        {
            /// <summary>
            /// 2 + 1 + 4 = 7 bytes.
            /// </summary>
            public const byte SIZE_IN_BYTES = 2 + 1 + 4;

            /// <summary>
            /// Length of time, in seconds, the door must be opened before a sounder will annunciate
            /// This only applies to non-hardwired sounders (hardwired sounders always annunciate differently)
            /// </summary>
            private ushort dotl_duration;

            /// <summary>
            /// Enable/disable the DOTL sounder - eliminates this operation over the entire panel
            /// </summary>
            private byte ena_dotl;

            /// <summary>
            /// Bitmask for active tzero-30 - client software must provide intelligent replacement for tz1-30
            /// </summary>
            private uint dotl_mask_tz;

            public byte[] ToByteArray()
            {
                byte[] data = new byte[SIZE_IN_BYTES];
                int index = 0;

                /* dotl duration */
                Buffer.BlockCopy(BitConverter.GetBytes(this.dotl_duration), 0, data, index, sizeof(ushort));
                index += sizeof(ushort);

                /* ena_dotl */
                data[index] = this.ena_dotl;
                index += sizeof(byte);

                /* dotl mask tz */
                Buffer.BlockCopy(BitConverter.GetBytes(this.dotl_mask_tz), 0, data, index, sizeof(uint));
                index += sizeof(uint);

                return data;
            }

            public void FromByteArray(byte[] data, int offset)
            {
                int index = offset;

                /* dotl duration */
                dotl_duration = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                /* ena_dotl */
                ena_dotl = data[index];
                index += sizeof(byte);

                /* dotl mask tz */
                dotl_mask_tz = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);
            }
        }

        #endregion

        #region Protocol buffers

        /// <summary>
        /// Defines a cammand packet (a protocol TX packet)
        /// </summary>
        public class CMDPACKET_TYPE
        {
            public byte Command
            {
                get;
                set;
            }

            public byte DataLength
            {
                get;
                set;
            }

            public byte[] Data
            {
                get
                {
                    return m_Data;
                }
            }

            public byte[] Buffer
            {
                get
                {
                    // The buffer has 82 slots: 2 header bytes plus up to 80 bytes of data and
                    // parity. ExecProtCommand writes only the first DataLength + 3 of them.
                    byte[] buffer = new byte[TRANPROT_MAX_DATALENGTH + TRANPROT_TX_HDR_SIZE];
                    buffer[0] = Command;
                    buffer[1] = DataLength;
                    // Copying DataLength + 1 bytes carries the parity byte that CalcTXParity
                    // placed after the data.
                    System.Buffer.BlockCopy(Data, 0, buffer, TRANPROT_TX_HDR_SIZE, DataLength + 1);
                    return buffer;
                }
            }

            /// <summary>
            /// The array is fixed at 80 bytes, so DataLength must stay at or below 79.
            /// </summary>
            private byte[] m_Data = new byte[TRANPROT_MAX_DATALENGTH];
        }

        /// <summary>
        /// Defines a response packet (a protocol RX packet)
        /// </summary>
        public class RSPPACKET_TYPE
        {
            public byte Command
            {
                get;
                set;
            }

            public byte Status
            {
                get;
                set;
            }

            public byte DataLength
            {
                get;
                set;
            }

            public byte[] Data
            {
                get
                {
                    return m_Data;
                }
            }

            public byte[] Buffer
            {
                get
                {
                    byte[] buffer = new byte[TRANPROT_MAX_DATALENGTH + TRANPROT_RX_HDR_SIZE];
                    buffer[0] = Command;
                    buffer[1] = Status;
                    buffer[2] = DataLength;
                    System.Buffer.BlockCopy(Data, 0, buffer, TRANPROT_RX_HDR_SIZE, DataLength + 1);
                    return buffer;
                }
            }

            private byte[] m_Data = new byte[TRANPROT_MAX_DATALENGTH];
        }
        #endregion

        #region Pings
        private void PingSuspend()
        {
            /* if we have a ping thread, mark it as suspended and waiting to be resumed */
            if (m_PingThread != null)
            {
                // Clearing m_bPingEnable makes the thread skip pinging on its next 250 ms check. A
                // ping already in progress still finishes, because the shared lock keeps it from
                // overlapping the caller's command.
                m_bPingSuspended = false;
                m_bPingEnable = false;
            }
        }

        private void PingResume()
        {
            // This does nothing when no ping thread was started by PingEnable.
            if (m_PingThread != null)
            {
                m_bPingEnable = true;
            }
        }

        public ErrorCode PingEnable()
        {
            /* verify port is open.  If not, return PROT_FAILED_PORT_NOT_OPEN */
            if (!m_Port.IsOpen)
            {
                return ErrorCode.PROT_FAILED_PORT_NOT_OPEN;
            }

            /* if a thread already exists, we are done */
            if (m_PingThread != null)
            {
                return ErrorCode.PROT_SUCCESS;
            }

            /* mark as running and allowed to ping */
            m_bPingStopped  = false;
            m_bPingStop     = false;
            // Pinging stays off until the thread is running. It is switched on below only after
            // RunWorkerAsync.
            m_bPingEnable   = false;

            /* create the ping thread */
            m_PingThread = new BackgroundWorker();
            m_PingThread.WorkerSupportsCancellation = true;
            m_PingThread.DoWork += new DoWorkEventHandler(m_PingThread_DoWork);
            m_PingThread.RunWorkerAsync();

            /* verify thread is created, else fail */
            if (m_PingThread == null)
            {
                return ErrorCode.PROT_FAILED;
            }

            /* PING is ready to run */
            m_bPingEnable = true;

            return ErrorCode.PROT_SUCCESS;
        }

        public ErrorCode PingDisable()
        {
            UInt64 tickTimeout;

            /* verify port is open.  If not, return PROT_FAILED_PORT_NOT_OPEN */
            if (!m_Port.IsOpen)
            {
                return ErrorCode.PROT_FAILED_PORT_NOT_OPEN;
            }

            /* if no thread exists, we are done */
            if (m_PingThread == null)
            {
                return ErrorCode.PROT_SUCCESS;
            }

            /* mark thread as running and not allowed to ping */
            m_bPingStopped  = false;
            // The thread checks m_bPingStop only between 250 ms sleeps, so stopping normally takes
            // up to about a quarter second plus any ping in progress.
            m_bPingStop     = true;
            // A thread that outlasts the wait below still ends: its own worker stays cancelled
            // after m_bPingStop is cleared for the next PingEnable.
            m_PingThread.CancelAsync();

            /* kill the thread - time out based on timer (MAX_PING_STOP_TIMEOUT) */
            for (tickTimeout = MAX_PING_STOP_TIMEOUT; !m_bPingStopped && tickTimeout > 10; tickTimeout -= 10)
            {
                Thread.Sleep(10);
            }

            m_PingThread    = null;
            m_bPingStopped  = false;
            m_bPingStop     = false;

            return ErrorCode.PROT_SUCCESS;
        }

        private void m_PingThread_DoWork(Object sender, DoWorkEventArgs e)
        {
            /* Thread identification */
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "PingThread";
            }

            CMDPACKET_TYPE  SendPacket      = new CMDPACKET_TYPE();
            RSPPACKET_TYPE  ReceivePacket   = new RSPPACKET_TYPE();
            int             PrevTickCount   = 0;

            /* record start time of command sent */
            PrevTickCount = Environment.TickCount;

            /* mark the thread as running */
            m_bPingStopped      = false;
            m_bPingSuspended    = false;

            /* ping periodically until asked to stop */
            while (!m_bPingStop && !((BackgroundWorker)sender).CancellationPending)
            {
                if (m_bPingEnable == true)
                {
                    int TimeDiff = ElapsedTimeInMilliseconds(PrevTickCount);

                    Trace.WriteLine(string.Format(
                        "m_PingThread_DoWork - TimeSinceLastPing = {0}",
                        TimeDiff));

                    // A ping is sent once more than 1 second has passed since the last ping
                    // finished. With the 250 ms sleep, the actual spacing is about 1 to 1.25
                    // seconds plus the round trip.
                    if (TimeDiff > PING_INTERVAL)
                    {
                        Trace.WriteLine(string.Format(
                            "m_PingThread_DoWork - {0} - Pinging",
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));

                        SendPacket.Command      = CMD_PING;
                        SendPacket.DataLength   = 0;

                        CalcTXParity(SendPacket);

                        // The ping's result is ignored. A lost device does not stop the loop; each
                        // failed ping just costs up to 3 × 1.5 seconds while holding the shared
                        // lock.
                        ExecProtCommand(
                            SendPacket,
                            ReceivePacket,
                            0);

                        /* Record when the PING completed */
                        PrevTickCount = Environment.TickCount;

                        Trace.WriteLine(string.Format(
                            "m_PingThread_DoWork - {0} - Pinging Completed",
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")));
                    }
                }
                else
                {
                    m_bPingSuspended = true;
                }

                Thread.Sleep(250);
            }

            /* let the exit thread know we are terminated */
            m_bPingStopped = true;
        }


        #endregion

        #region internal utilities
        /// <summary>
        /// Determine how much time has passed since an event started.
        /// </summary>
        /// <param name="StartingTickCount"></param>
        /// <returns>Elapsed time</returns>
		private Int32 ElapsedTimeInMilliseconds(Int32 StartingTickCount)
		{
			Int32 ElapsedTime = 0;

			Int32 NowTickCount = Environment.TickCount;

			// Environment.TickCount wraps from Int32.MaxValue to Int32.MinValue after about 24.9
			// days. The else branch adds the distance up to MaxValue and the distance up from
			// MinValue to bridge that jump.
			if (StartingTickCount < NowTickCount)
			{
				/* tickcount hasn't rolled over */
				ElapsedTime = NowTickCount - StartingTickCount;
			}
			else
			{
				/* sign bit of tickcount has changed */
				ElapsedTime = Int32.MaxValue - StartingTickCount + (NowTickCount - Int32.MinValue);
			}

            return ElapsedTime;
		}
        #endregion
    }
}
