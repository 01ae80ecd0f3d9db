// Example caller: programs the reader whose SYS_READER_ID is given from the SQL Server Compact
// database named by the settings, then saves the reader's history into that database.
//
//   mono Example.exe SYS_READER_ID [COM_PORT]
//
// A COM port given on the command line is kept in the settings with Configuration.Save().
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;
using Pelratec.BasisTransport;
using static Pelratec.BasisTransport.cProtocol;

namespace Example
{
    /// <summary>
    /// Runs one whole session against a reader, and every step below must succeed for the next to
    /// start. It opens the database, reads the reader's row and password, and opens the link. It
    /// logs in, writes the reader's settings and copies each history record into the database. Then
    /// it logs out and closes the link. Any failed step returns 1 at once, and the using block
    /// still closes the connection.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints each call's name and its code, and counts only PROT_SUCCESS and PROT_STAT_SUCCESS
        /// as success. Callers join steps with ||, so a step that fails stops the steps after it
        /// from running.
        /// </summary>
        static bool Step(string name, ErrorCode ec)
        {
            Console.WriteLine("{0}: {1}", name, ec);
            return ec == ErrorCode.PROT_SUCCESS || ec == ErrorCode.PROT_STAT_SUCCESS;
        }

        public static int Main(string[] args)
        {
            // args[0] is required: int.Parse throws on text that isn't a number, and indexing
            // throws when no argument is given.
            int sysReaderId = int.Parse(args[0]);
            if (args.Length > 1)
            {
                Configuration.ComPort = args[1];
                // The port is saved before anything is opened, so it stays in the settings even if
                // a later step fails.
                Configuration.Save();
            }
            // SyncPath defaults to an empty string, and Path.Combine("", name) gives just the file
            // name, which is then found relative to the working directory.
            string database = Path.Combine(Configuration.SyncPath, Configuration.SyncDatabaseFilename);

            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + database))
            {
                connection.Open();
                cDbReaderRecord reader = new cDbReaderRecord(connection, sysReaderId);
                // The password is read once and used twice: it is copied into the login packet and
                // sent again in the SYSREC.
                byte[] password = reader.GetReaderPassword(connection);

                cProtocol protocol = new cProtocol();
                long baud;
                // ProtocolInit must succeed before the transfer mode is opened. The rate reached
                // comes back through baud, which is printed only once both steps succeed.
                if (!Step("ProtocolInit(" + Configuration.ComPort + ")", protocol.ProtocolInit(Configuration.ComPort))
                    || !Step("CommOpenTransferMode", protocol.CommOpenTransferMode(Configuration.MaxBaud, out baud)))
                {
                    return 1;
                }
                Console.WriteLine("Baud rate: {0}", baud);

                LOGIN login = new LOGIN();
                // The copy needs at least MAX_PASSWORD_LENGTH bytes in password, or
                // Buffer.BlockCopy throws ArgumentException.
                Buffer.BlockCopy(password, 0, login.password, 0, MAX_PASSWORD_LENGTH);
                LOGINRESPONSE response = new LOGINRESPONSE();
                ErrorCode ec;
                using (FormLoginProgress progress = new FormLoginProgress())
                {
                    progress.SubStatus = "Logging in to reader " + reader.ReaderId + "...";
                    progress.Show();
                    // DoEvents handles the pending window messages once, so the progress form is
                    // drawn before Login blocks this thread.
                    Application.DoEvents();
                    // Login fills response. Its Panel_ID and Reader_ID are later written into
                    // every history row.
                    ec = protocol.Login(login, response);
                    progress.Close();
                }
                if (!Step("Login", ec))
                {
                    return 1;
                }

                SYSREC sysrec = new SYSREC();
                sysrec.panel_id = (uint)reader.SysId;
                sysrec.reader_id = (ushort)reader.ReaderId;
                sysrec.password = password;
                sysrec.online_mode = reader.OnlineMode;
                sysrec.chassis_volume = (uint)reader.ChassisVolume;
                sysrec.num_users = (ushort)reader.NumberOfUsers;
                sysrec.memory_size = reader.Memory;
                sysrec.guest_start_number = (uint)reader.FirstCardNumber;
                sysrec.guest_number_range = (uint)reader.GuestCardRange;
                sysrec.unlock_duration = reader.UnlockTime;
                sysrec.ext_unlock_duration = reader.ExtUnlockTime;
                sysrec.denied_attempts_limit = reader.DeniedAttemptsLimit;
                sysrec.denied_attempts_timeout = (ushort)reader.DeniedAttemptsTimeout;
                sysrec.look_ahead_offset = reader.LookAheadOffset;
                sysrec.look_ahead_range = reader.LookAheadRange;
                sysrec.bit_field = reader.ReaderFlags;
                ushort count;
                // The settings are written before the history count is asked for. count bounds the
                // loop below.
                if (!Step("SetSysInfo", protocol.SetSysInfo(sysrec)) || !Step("GetHistCount", protocol.GetHistCount(out count)))
                {
                    return 1;
                }

                cDb db = new cDb();
                int saved = 0;
                // With count 0 the loop does nothing, and "History rows saved: 0" is printed.
                for (ushort i = 0; i < count; i++)
                {
                    HISTORY history = new HISTORY();
                    if (!Step("GetHistRec(" + i + ")", protocol.GetHistRec(i, history)))
                    {
                        // Rows saved before a failed record stay in the database, because each
                        // AddHistory call stands alone.
                        return 1;
                    }
                    cDbHistoryRecord record = new cDbHistoryRecord();
                    record.PanelId = (int)response.Panel_ID;
                    record.ReaderId = (short)response.Reader_ID;
                    record.EventId = history.event_id;
                    record.CardNumber = (int)history.token_id;
                    record.IssueCode = history.token_ic;
                    // The year is kept as an offset from 1900, so 124 gives 2024. Seconds aren't
                    // carried and are set to 0. A day or month out of range makes the DateTime
                    // constructor throw.
                    record.DateTime.Set(new DateTime(history.dt.date.year + 1900, history.dt.date.month, history.dt.date.day,
                        history.dt.time.hour, history.dt.time.minute, 0));
                    db.AddHistory(connection, record);
                    saved++;
                }
                Console.WriteLine("History rows saved: {0}", saved);

                // Logout must come before CommClose. A failure here still returns 1, although the
                // history is already saved.
                if (!Step("Logout", protocol.Logout()) || !Step("CommClose", protocol.CommClose()))
                {
                    return 1;
                }
            }
            return 0;
        }
    }
}
