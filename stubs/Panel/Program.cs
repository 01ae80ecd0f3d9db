// Stand-in for the panel or reader, which is a device: a console program that serves the
// protocol described in cProtocol.cs on the far end of a pseudo-terminal pair (socat).
//
//   mono Panel.StandIn.exe PORT PASSWORD PANEL_ID READER_ID HISTORY_FILE [MAX_BAUD [DIAG_CODE]]
//
// HISTORY_FILE holds one record a line: event id, card number, issue code, date and time,
// e.g. "3,1000,1,2024-03-05 10:30". Each packet handled is printed as "cmd 0xNN status N".
//
// Link bytes get ACK; COMM_BAUDUP is refused with NAK once the highest rate is reached, and
// COMM_CLOSE goes back to 9600 (a pty has no real rate, so the rate is only counted). Packets
// [cmd][len][data][parity] are answered [cmd][status][len][data][parity], parity being the XOR
// of the bytes before it; a packet whose parity is wrong gets NAK.
//
// Firmware update: sub 1 opens a session, sub 2 stores a block, and sub 3 succeeds only inside
// a session when image_checksum equals the 16-bit sum of all stored code bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Panel.StandIn
{
    public static class Program
    {
        const byte COMM_OPEN = 0xF0, COMM_CLOSE = 0xF1, COMM_ACK = 0xF2, COMM_NAK = 0xF3,
            COMM_BAUDUP = 0xF4, COMM_TEST = 0xF5, COMM_TRANSFER = 0xF6;
        const byte STAT_SUCCESS = 0x00, STAT_INVDATA = 0x02, STAT_NOLOGIN = 0x03, STAT_NOREC = 0x04,
            STAT_DB_FULL = 0x06;
        const int SYSREC_SIZE = 72, PASSWORD_OFFSET = 6, PASSWORD_LENGTH = 42, NUM_USERS_OFFSET = 53;
        const byte RDRMD_ONLINE_UNKNOWN = 0x07;
        static readonly int[] BaudRates = { 9600, 19200, 38400, 57600 };

        static string[] s_Args;
        static FileStream s_In, s_Out;
        static int s_Baud, s_MaxBaud;

        static byte[] s_SysRec;
        static List<byte[]> s_Tokens, s_Timezones, s_History;
        static Dictionary<byte, List<byte[]>> s_Kept;
        static ushort s_DiagCode;
        static byte s_OnlineMode, s_ReaderTech;
        static uint s_UseCount;
        static List<byte> s_Code;

        public static int Main(string[] args)
        {
            s_Args = args;
            s_MaxBaud = args.Length > 5 ? int.Parse(args[5]) : 57600;
            s_Baud = 9600;
            Start();
            // Separate streams, since Mono's FileStream writes back the bytes it has just read
            // when one stream does both.
            s_In = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            s_Out = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Console.WriteLine("ready");

            try
            {
                int b;
                while ((b = s_In.ReadByte()) >= 0)
                {
                    switch (b)
                    {
                        case COMM_OPEN:
                        case COMM_TRANSFER:
                            Send(COMM_ACK);
                            break;
                        case COMM_CLOSE:
                            s_Baud = 9600;
                            Send(COMM_ACK);
                            break;
                        case COMM_BAUDUP:
                            if (s_Baud < s_MaxBaud)
                            {
                                s_Baud = BaudRates[Array.IndexOf(BaudRates, s_Baud) + 1];
                                Send(COMM_ACK);
                            }
                            else
                            {
                                Send(COMM_NAK);
                            }
                            break;
                        case COMM_TEST:
                            ReadBytes(100);
                            Send(COMM_ACK);
                            break;
                        default:
                            Packet((byte)b);
                            break;
                    }
                }
            }
            catch (IOException)
            {
                // The host's end of the pty has closed.
            }
            return 0;
        }

        /// <summary>
        /// The start values: the SYSREC holds the password and ids given on the command line,
        /// and the history comes from the history file.
        /// </summary>
        static void Start()
        {
            s_SysRec = new byte[SYSREC_SIZE];
            Buffer.BlockCopy(BitConverter.GetBytes(uint.Parse(s_Args[2])), 0, s_SysRec, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(ushort.Parse(s_Args[3])), 0, s_SysRec, 4, 2);
            byte[] password = Encoding.Unicode.GetBytes(s_Args[1]);
            Buffer.BlockCopy(password, 0, s_SysRec, PASSWORD_OFFSET, password.Length);
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)1000), 0, s_SysRec, NUM_USERS_OFFSET, 2);

            s_Tokens = new List<byte[]>();
            s_Timezones = new List<byte[]>();
            s_Kept = new Dictionary<byte, List<byte[]>>();
            s_DiagCode = s_Args.Length > 6 ? ushort.Parse(s_Args[6]) : (ushort)0;
            s_OnlineMode = 0;
            s_ReaderTech = 0;
            s_UseCount = 0;
            s_Code = null;

            s_History = new List<byte[]>();
            foreach (string line in File.ReadAllLines(s_Args[4]).Where(l => l.Trim().Length > 0))
            {
                string[] f = line.Split(',');
                DateTime dt = DateTime.Parse(f[3], CultureInfo.InvariantCulture);
                byte[] rec = new byte[11];
                rec[0] = byte.Parse(f[0]);
                Buffer.BlockCopy(BitConverter.GetBytes(uint.Parse(f[1])), 0, rec, 1, 4);
                rec[5] = byte.Parse(f[2]);
                rec[6] = (byte)dt.Day;
                rec[7] = (byte)dt.Month;
                rec[8] = (byte)(dt.Year - 1900);
                rec[9] = (byte)dt.Hour;
                rec[10] = (byte)dt.Minute;
                s_History.Add(rec);
            }
        }

        static byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = s_In.ReadByte();
                if (b < 0)
                {
                    Environment.Exit(0);
                }
                data[i] = (byte)b;
            }
            return data;
        }

        static void Send(params byte[] bytes)
        {
            s_Out.Write(bytes, 0, bytes.Length);
            s_Out.Flush();
        }

        static void Reply(byte cmd, byte status, byte[] data)
        {
            byte[] packet = new byte[data.Length + 4];
            packet[0] = cmd;
            packet[1] = status;
            packet[2] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, packet, 3, data.Length);
            for (int i = 0; i < packet.Length - 1; i++)
            {
                packet[packet.Length - 1] ^= packet[i];
            }
            Send(packet);
            Console.WriteLine("cmd 0x{0:X2} status {1}", cmd, status);
        }

        static void Packet(byte cmd)
        {
            byte len = ReadBytes(1)[0];
            byte[] data = ReadBytes(len);
            byte parity = (byte)(cmd ^ len ^ ReadBytes(1)[0]);
            foreach (byte b in data)
            {
                parity ^= b;
            }
            if (parity != 0)
            {
                Send(COMM_NAK);
                return;
            }

            byte[] none = new byte[0];
            int index = len >= 2 ? BitConverter.ToUInt16(data, 0) : 0;
            switch (cmd)
            {
                case 0x01: // LOGIN
                    if (data.Skip(1).Take(PASSWORD_LENGTH).SequenceEqual(s_SysRec.Skip(PASSWORD_OFFSET).Take(PASSWORD_LENGTH)))
                    {
                        Reply(cmd, STAT_SUCCESS, s_SysRec.Take(6).Concat(Encoding.ASCII.GetBytes("STANDIN")).Concat(new byte[] { 1, 0 }).ToArray());
                    }
                    else
                    {
                        Reply(cmd, STAT_NOLOGIN, none);
                    }
                    break;
                case 0x02: // LOGOUT
                case 0x21: // PING
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x03: // SET_SYSINFO
                    s_SysRec = data;
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x04: // GET_SYSINFO
                    Reply(cmd, STAT_SUCCESS, s_SysRec);
                    break;
                case 0x05: // SET_DATETIME
                case 0x07: // ADD_WORLDTZ
                case 0x0F: // ADDMOD_TF
                case 0x13: // ADD_HOLIDAY
                case 0x1D: // ADD_RDR_MODE
                    if (!s_Kept.ContainsKey(cmd))
                    {
                        s_Kept[cmd] = new List<byte[]>();
                    }
                    s_Kept[cmd].Add(data);
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x0B: // ADDRAW_TOKEN: the user PIN is the token's default PIN
                case 0x27: // ADDRAW_TOKEN_PRESPIN: the user PIN follows the token
                    byte[] token = cmd == 0x0B ? data.Concat(data.Skip(12).Take(2)).ToArray() : data;
                    Reply(cmd, Store(s_Tokens, token, BitConverter.ToUInt16(s_SysRec, NUM_USERS_OFFSET)), none);
                    break;
                case 0x28: // GET_USER_PIN
                    Reply(cmd, index < s_Tokens.Count ? STAT_SUCCESS : STAT_NOREC,
                        index < s_Tokens.Count ? s_Tokens[index].Take(4).Concat(s_Tokens[index].Skip(19)).ToArray() : none);
                    break;
                case 0x16: // ADDMOD_TZ
                    Reply(cmd, Store(s_Timezones, data, int.MaxValue), none);
                    break;
                case 0x17: // GET_TZ
                    Reply(cmd, index < s_Timezones.Count ? STAT_SUCCESS : STAT_NOREC, index < s_Timezones.Count ? s_Timezones[index] : none);
                    break;
                case 0x1A: // GET_HIST_COUNT
                    Reply(cmd, STAT_SUCCESS, BitConverter.GetBytes((ushort)s_History.Count));
                    break;
                case 0x1B: // GET_HIST_REC
                    Reply(cmd, index < s_History.Count ? STAT_SUCCESS : STAT_NOREC, index < s_History.Count ? s_History[index] : none);
                    break;
                case 0x1C: // RESET_HIST
                    s_History.Clear();
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x20: // RESET_ALL
                    s_Tokens.Clear();
                    s_Timezones.Clear();
                    s_History.Clear();
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x2C: // DEEP_RESET
                    Start();
                    s_History.Clear();
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x22: // GET_DIAGINFO: diag code, battery level, backup battery good, online mode, use count
                    Reply(cmd, STAT_SUCCESS, BitConverter.GetBytes(s_DiagCode).Concat(new byte[] { 100, 1, s_OnlineMode })
                        .Concat(BitConverter.GetBytes(s_UseCount)).ToArray());
                    break;
                case 0x25: // RESET_DIAGCODE
                    s_DiagCode = 0;
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x26: // RESET_USECOUNT
                    s_UseCount = 0;
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x24: // UNLOCK_ONCE
                    s_UseCount++;
                    Reply(cmd, STAT_SUCCESS, none);
                    break;
                case 0x23: // SET_ONLINE
                    if (data[0] > RDRMD_ONLINE_UNKNOWN)
                    {
                        Reply(cmd, STAT_INVDATA, none);
                    }
                    else
                    {
                        s_OnlineMode = data[0];
                        Reply(cmd, STAT_SUCCESS, none);
                    }
                    break;
                case 0x2B: // SET_READER_TECH: stored, and not answered
                    s_ReaderTech = data[0];
                    Console.WriteLine("cmd 0x{0:X2} tech {1}", cmd, s_ReaderTech);
                    break;
                case 0x2D: // REFLASH_CODE
                    Reply(cmd, Reflash(data), none);
                    break;
                default:
                    Reply(cmd, STAT_INVDATA, none);
                    break;
            }
        }

        /// <summary>
        /// Adds a record, or replaces the one with the same 4-byte id; a new one past the limit
        /// gives STAT_DB_FULL.
        /// </summary>
        static byte Store(List<byte[]> table, byte[] record, int limit)
        {
            int at = table.FindIndex(r => BitConverter.ToUInt32(r, 0) == BitConverter.ToUInt32(record, 0));
            if (at >= 0)
            {
                table[at] = record;
            }
            else if (table.Count >= limit)
            {
                return STAT_DB_FULL;
            }
            else
            {
                table.Add(record);
            }
            return STAT_SUCCESS;
        }

        static byte Reflash(byte[] data)
        {
            switch (data[0])
            {
                case 0x01:
                    s_Code = new List<byte>();
                    return STAT_SUCCESS;
                case 0x02:
                    if (s_Code == null)
                    {
                        return STAT_INVDATA;
                    }
                    s_Code.AddRange(data.Skip(5));
                    return STAT_SUCCESS;
                case 0x03:
                    bool valid = s_Code != null && BitConverter.ToUInt16(data, 1) == (ushort)s_Code.Sum(b => b);
                    s_Code = null;
                    return valid ? STAT_SUCCESS : STAT_INVDATA;
                default:
                    return STAT_INVDATA;
            }
        }
    }
}
