namespace Pelratec.BasisTransport
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data.SqlServerCe;
    using System.Diagnostics;
    using VistaDB.Provider;

    #region cDbReaderRecord
    /// <summary>
    /// Class representing database READER record.
    /// </summary>
    public class cDbReaderRecord
    {
        #region Constants

        /// <summary>
        /// Max name length in ASCII character string is 32 according to the reader command set.
        /// Last + 1 byte is used for NULL termination so NUL can be used as initializer and trim character.
        /// </summary>
        public const int MAX_BEST_NAMELEN = 33;

        #endregion

        #region Data declaration

        /// <summary>
        /// Unique identifier used by DB to identify reader material record.
        /// </summary>
        public int SysReaderId;

        /// <summary>
        /// Reader ID (In/Out).
        /// </summary>
        public short ReaderId;

        /// <summary>
        /// Unique identifier used by DB to identify host material record.
        /// </summary>
        public int SysId;

        /// <summary>
        /// ASCII name of address.
        /// </summary>
        public byte[] Name;
        
        /// <summary>
        /// Memory autopoll order of address - show before transfered in using firmware commands.
        /// </summary>
        public byte Memory;
    
        /// <summary>
        /// First card number supported (Val might be equal to trailing 10-digit barcode).
        /// </summary>
        public int FirstCardNumber;

        /// <summary>
        /// Range for GUEST access cards - # of cards following FirstCardNumber that are guest cards.
        /// </summary>
        public int GuestCardRange;

        /// <summary>
        /// Maximum number of users supported.
        /// </summary>
        public short NumberOfUsers;

        /// <summary>
        /// On-line mode default state. (Time zone based).
        /// </summary>
        public byte OnlineMode;

        /// <summary>
        /// Chassis volume - generic for display readers, specific for SYSTEM chassis.
        /// </summary>
        public int ChassisVolume;

        /// <summary>
        /// Timed open time read from DB
        /// </summary>
        public byte UnlockTime;

        /// <summary>
        /// Extended unlock time read from DB
        /// </summary>
        public byte ExtUnlockTime;

        /// <summary>
        /// Look ahead offset in seconds read from DB
        /// </summary>
        public byte LookAheadOffset;

        /// <summary>
        /// Look ahead range in minutes read from DB
        /// </summary>
        public byte LookAheadRange;

        /// <summary>
        /// Denied attempts limit read from DB
        /// </summary>
        public byte DeniedAttemptsLimit;

        /// <summary>
        /// Denied attempts timeout read from DB
        /// </summary>
        public short DeniedAttemptsTimeout;

        /// <summary>
        /// Various flags read from DB
        /// </summary>
        public byte ReaderFlags;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializing member data from known good DB read. (Note that  name is
        /// not = 0 terminated - but initialized to 0.)
        /// </summary>
        public cDbReaderRecord()
        {
            SysReaderId = 0;
            ReaderId = 0;
            SysId = 0;
            // Zero-filled buffer of the full name length, so the NUL bytes can be trimmed off when
            // the name is shown.
            Name = new Byte[MAX_BEST_NAMELEN];
            Memory = 0;
            FirstCardNumber = 0;
            GuestCardRange = 0;
            NumberOfUsers = 0;
            OnlineMode = 0;
            ChassisVolume = 0;
            UnlockTime = 0;
            ExtUnlockTime = 0;
            LookAheadOffset = 0;
            LookAheadRange = 0;
            DeniedAttemptsLimit = 0;
            DeniedAttemptsTimeout = 0;
            ReaderFlags = 0;
        }

        /// <summary>
        /// Initializes this readers database record with values obtained by querying
        /// the reader database for a pass in ID for the database. </summary>
        /// <param name="Connection">The database connection.</param>
        /// <param name="SysReaderIdToFind">Required sys level ID for searching reader configuration</param>
        public cDbReaderRecord(SqlCeConnection Connection, int SysReaderIdToFind)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord(SysReaderIdToFind={0})", SysReaderIdToFind));

            ASCIIEncoding ascii = new ASCIIEncoding();
            SqlCeCommand ReaderSelectCmd = new
                SqlCeCommand(String.Format(" SELECT  *  FROM  READER  WHERE  SYS_READER_ID = {0}", SysReaderIdToFind), Connection);
            SqlCeDataReader SelectReader = ReaderSelectCmd.ExecuteReader();

            // Columns are read by position, so this depends on the READER column order matching
            // the field order below; if no row matches, every field keeps its default of zero and
            // Name stays null because the default constructor is not chained.
            while (SelectReader.Read())
            {
                SysReaderId = SelectReader.GetInt32(0);
                ReaderId = SelectReader.GetInt16(1);
                SysId = SelectReader.GetInt32(2);
                // Name takes the exact byte length of the stored string here, so after a DB read
                // it is no longer MAX_BEST_NAMELEN long and not zero padded.
                Name = ascii.GetBytes(SelectReader.GetString(3));
                Memory = SelectReader.GetByte(4);
                FirstCardNumber = SelectReader.GetInt32(5);
                GuestCardRange = SelectReader.GetInt32(6);
                NumberOfUsers = SelectReader.GetInt16(7);
                OnlineMode = SelectReader.GetByte(8);
                ChassisVolume = SelectReader.GetInt32(9);
                UnlockTime = SelectReader.GetByte(10);
                ExtUnlockTime = SelectReader.GetByte(11);
                LookAheadOffset = SelectReader.GetByte(12);
                LookAheadRange = SelectReader.GetByte(13);
                DeniedAttemptsLimit = SelectReader.GetByte(14);
                DeniedAttemptsTimeout = SelectReader.GetInt16(15);
                ReaderFlags = SelectReader.GetByte(16);

                Trace.WriteLine(String.Format("DB> {0}", this));
            }
            SelectReader.Close();
        }

        /// <summary>
        /// Initializes this readers Vista database record with values obtained by querying
        /// the reader database for a pass in ID for the database. </summary>
        /// <param name="Connection">The database connection.</param>
        /// <param name="SysReaderIdToFind">Required sys level ID for searching reader configuration</param>
        public cDbReaderRecord(VistaDBConnection Connection, int SysReaderIdToFind)
        {
            Trace.WriteLine(String.Format("cVDbReaderRecord(SysReaderIdToFind={0})", SysReaderIdToFind));

            ASCIIEncoding ascii = new ASCIIEncoding();
            VistaDBCommand ReaderSelectCmd = new
                VistaDBCommand(String.Format(" SELECT  *  FROM  READER  WHERE  SYS_READER_ID = {0}", SysReaderIdToFind), Connection);
            VistaDBDataReader SelectReader = ReaderSelectCmd.ExecuteReader();

            // Columns are read by position, so this depends on the READER column order matching
            // the field order below; if no row matches, every field keeps its default of zero and
            // Name stays null because the default constructor is not chained.
            while (SelectReader.Read())
            {
                SysReaderId = SelectReader.GetInt32(0);
                ReaderId = SelectReader.GetInt16(1);
                SysId = SelectReader.GetInt32(2);
                // Name takes the exact byte length of the stored string here, so after a DB read
                // it is no longer MAX_BEST_NAMELEN long and not zero padded.
                Name = ascii.GetBytes(SelectReader.GetString(3));
                Memory = SelectReader.GetByte(4);
                FirstCardNumber = SelectReader.GetInt32(5);
                GuestCardRange = SelectReader.GetInt32(6);
                NumberOfUsers = SelectReader.GetInt16(7);
                OnlineMode = SelectReader.GetByte(8);
                ChassisVolume = SelectReader.GetInt32(9);
                UnlockTime = SelectReader.GetByte(10);
                ExtUnlockTime = SelectReader.GetByte(11);
                LookAheadOffset = SelectReader.GetByte(12);
                LookAheadRange = SelectReader.GetByte(13);
                DeniedAttemptsLimit = SelectReader.GetByte(14);
                DeniedAttemptsTimeout = SelectReader.GetInt16(15);
                ReaderFlags = SelectReader.GetByte(16);

                Trace.WriteLine(String.Format("DB> {0}", this));
            }
            SelectReader.Close();
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return
                "\n" + String.Format("cDbReaderRecord:\r\n") +
                String.Format("    SysReaderId             ={0}\r\n", SysReaderId) +
                String.Format("    ReaderId                ={0}\r\n", ReaderId) +
                String.Format("    SysId                   ={0}\r\n", SysId) +
                String.Format("    Name                    ={0}\r\n", Encoding.ASCII.GetString(Name, 0, Name.Length).Trim(new char[1] { '\0' })) +
                String.Format("    Memory                  ={0}\r\n", Memory) +
                String.Format("    FirstCardNumber         ={0}\r\n", FirstCardNumber) +
                String.Format("    GuestCardRange          ={0}\r\n", GuestCardRange) +
                String.Format("    NumberOfUsers           ={0}\r\n", NumberOfUsers) +
                String.Format("    OnlineMode              ={0}\r\n", OnlineMode) +
                String.Format("    ChassisVolume           ={0}\r\n", ChassisVolume) +
                String.Format("    UnlockTime              ={0}\r\n", UnlockTime) +
                String.Format("    ExtUnlockTime           ={0}\r\n", ExtUnlockTime) +
                String.Format("    LookAheadOffset         ={0}\r\n", LookAheadOffset) +
                String.Format("    LookAheadRange          ={0}\r\n", LookAheadRange) +
                String.Format("    DeniedAttemptsLimit     ={0}\r\n", DeniedAttemptsLimit) +
                String.Format("    DeniedAttemptsTimeout   ={0}\r\n", DeniedAttemptsTimeout) +
                String.Format("    ReaderFlags             ={0}\r\n", ReaderFlags) +
                String.Format("    EnableGuest             ={0}\r\n", EnableGuest) +
                String.Format("    EnableLookAhead         ={0}\r\n", EnableLookAhead) +
                String.Format("    EnableTwoTokenControl   ={0}\r\n", EnableTwoTokenControl) +
                String.Format("    EnableDeactivationDate  ={0}\r\n", EnableDeactivationDate) +
                String.Format("    EnableActivationDate    ={0}\r\n", EnableActivationDate) +
                String.Format("    EnableUseLimit          ={0}\r\n", EnableUseLimit);
        }

        /// <summary>
        /// Returns true if reader is enabled to perform use counted access control tasks.
        /// </summary>
        public bool EnableUseLimit
        {
            get
            {
                // ReaderFlags holds one option per bit; this is the top bit, 0x80, and the
                // properties below test 0x40 down to 0x04 in turn, leaving the two low bits unused
                // here.
                return (ReaderFlags & 0x80) > 0;
            }
        }

        /// <summary>
        /// Returns true if reader is enabled to limit access control tasks by date.
        /// </summary>
        public bool EnableActivationDate
        {
            get
            {
                return (ReaderFlags & 0x40) > 0;
            }
        }

        /// <summary>
        /// Returns true if reader is enabled to limit access control tasks to date of expiration.
        /// </summary>
        public bool EnableDeactivationDate
        {
            get
            {
                return (ReaderFlags & 0x20) > 0;
            }
        }

        /// <summary>
        /// Returns true if reader is enabled to limit access control tasks using two tokens in combination.
        /// </summary>
        public bool EnableTwoTokenControl
        {
            get
            {
                return (ReaderFlags & 0x10) > 0;
            }
        }

        /// <summary>
        /// Returns true if reader is enabled to limit access control tasks with a look ahead at opening time. (controlled exit).
        /// </summary>
        public bool EnableLookAhead
        {
            get
            {
                return (ReaderFlags & 0x08) > 0;
            }
        }

        /// <summary>
        /// Returns true if reader is enabled to limit access control tasks accepting "guest" cards.
        /// </summary>
        public bool EnableGuest
        {
            get
            {
                return (ReaderFlags & 0x04) > 0;
            }
        }

        /// <summary>
        /// Get this reader's first badge number
        /// </summary>
        public int FirstBadge
        {
            get
            {
                return FirstCardNumber;
            }
        }

        /// <summary>
        /// Get this reader's last badge number
        /// </summary>
        public int LastBadge
        {
            get
            {
                // LastBadge is inclusive, so FirstCardNumber 1000 with GuestCardRange 50 gives
                // 1049; it is 0 whenever either value is zero or negative, so callers must treat 0
                // as "no guest range" rather than a card number.
                return
                    (FirstCardNumber > 0 && GuestCardRange > 0) ?
                        (FirstCardNumber + GuestCardRange - 1) : 0;
            }
        }

        /// <summary>
        /// Delete this reader from the database
        /// </summary>
        /// <param name="Connection">The database connection.</param>
        public void Delete(SqlCeConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.Delete(SYS_READER_ID={0})",
                SysReaderId));
            SqlCeCommand ReaderDeleteCmd = new
                SqlCeCommand(String.Format("DELETE FROM READER WHERE SYS_READER_ID = {0}",
                SysReaderId), Connection);
            ReaderDeleteCmd.ExecuteNonQuery();
            // The reader row must be deleted before the searches below, otherwise it would still
            // count as a remaining reader and nothing further would be removed.
            SqlCeCommand HostDeleteCmd;

            // Delete the host record associated with this reader if no more
            // readers exist for it, otherwise leave the host
            SqlCeCommand SearchCmd = new
                SqlCeCommand(String.Format("SELECT * FROM READER WHERE SYS_ID = {0}",
                SysId), Connection);
            // Only the presence of rows is checked; the PANEL row for SysId is removed only when
            // this reader was the last one on that panel.
            SqlCeResultSet SearchReader = SearchCmd.ExecuteResultSet(ResultSetOptions.Scrollable);
            if (!SearchReader.HasRows)
            {
                HostDeleteCmd = new
                    SqlCeCommand(String.Format("DELETE FROM PANEL WHERE PANEL_ID = {0}",
                    SysId), Connection);
                HostDeleteCmd.ExecuteNonQuery();
            }
            SearchReader.Close();

            // Now delete the other tables
            SearchCmd = new SqlCeCommand(String.Format("SELECT * FROM READER"),
                Connection);
            // Shared tables are cleared only once READER is completely empty, because users, card
            // formats, DST values, holidays and time zones are used by every reader.
            SearchReader = SearchCmd.ExecuteResultSet(ResultSetOptions.Scrollable);
            if (!SearchReader.HasRows)
            {
                // Users
                SqlCeCommand UserDeleteCmd = new
                    SqlCeCommand(String.Format("DELETE FROM USERS"),
                    Connection);
                UserDeleteCmd.ExecuteNonQuery();

                // Card format
                SqlCeCommand CardFormatDeleteCmd = new
                    SqlCeCommand(String.Format("DELETE FROM CARD_FORMAT"),
                    Connection);
                CardFormatDeleteCmd.ExecuteNonQuery();

                // Dst Value
                SqlCeCommand DstValueDeleteCmd = new
                    SqlCeCommand(String.Format("DELETE FROM DST_VALUE"),
                    Connection);
                DstValueDeleteCmd.ExecuteNonQuery();

                // Holiday
                SqlCeCommand HolidayDeleteCmd = new
                    SqlCeCommand(String.Format("DELETE FROM HOLIDAY"),
                    Connection);
                HolidayDeleteCmd.ExecuteNonQuery();

                // Timezone
                SqlCeCommand TimezoneDeleteCmd = new
                    SqlCeCommand(String.Format("DELETE FROM TIMEZONE"),
                    Connection);
                TimezoneDeleteCmd.ExecuteNonQuery();
            }
            SearchReader.Close();
        }

        /// <summary>
        /// Delete this reader from the database
        /// </summary>
        /// <param name="Connection">The database connection.</param>
        public void Delete(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.Delete(SYS_READER_ID={0})",
                SysReaderId));
            VistaDBCommand ReaderDeleteCmd = new
                VistaDBCommand(String.Format("DELETE FROM READER WHERE SYS_READER_ID = {0}",
                SysReaderId), Connection);
            ReaderDeleteCmd.ExecuteNonQuery();
            // The reader row must be deleted before the searches below, otherwise it would still
            // count as a remaining reader and nothing further would be removed.
            VistaDBCommand HostDeleteCmd;

            // Delete the host record associated with this reader if no more
            // readers exist for it, otherwise leave the host
            VistaDBCommand SearchCmd = new
                VistaDBCommand(String.Format("SELECT * FROM READER WHERE SYS_ID = {0}",
                SysId), Connection);
            // Only the presence of rows is checked; the PANEL row for SysId is removed only when
            // this reader was the last one on that panel.
            VistaDBDataReader SearchReader = SearchCmd.ExecuteReader();
            if (!SearchReader.HasRows)
            {
                HostDeleteCmd = new
                    VistaDBCommand(String.Format("DELETE FROM PANEL WHERE PANEL_ID = {0}",
                    SysId), Connection);
                HostDeleteCmd.ExecuteNonQuery();
            }
            SearchReader.Close();

            // Now delete the other tables
            SearchCmd = new VistaDBCommand(String.Format("SELECT * FROM READER"),
                Connection);
            // Shared tables are cleared only once READER is completely empty, because users, card
            // formats, DST values, holidays and time zones are used by every reader.
            SearchReader = SearchCmd.ExecuteReader();
            if (!SearchReader.HasRows)
            {
                // Users
                VistaDBCommand UserDeleteCmd = new
                    VistaDBCommand(String.Format("DELETE FROM USERS"),
                    Connection);
                UserDeleteCmd.ExecuteNonQuery();

                // Card format
                VistaDBCommand CardFormatDeleteCmd = new
                    VistaDBCommand(String.Format("DELETE FROM CARD_FORMAT"),
                    Connection);
                CardFormatDeleteCmd.ExecuteNonQuery();

                // Dst Value
                VistaDBCommand DstValueDeleteCmd = new
                    VistaDBCommand(String.Format("DELETE FROM DST_VALUE"),
                    Connection);
                DstValueDeleteCmd.ExecuteNonQuery();

                // Holiday
                VistaDBCommand HolidayDeleteCmd = new
                    VistaDBCommand(String.Format("DELETE FROM HOLIDAY"),
                    Connection);
                HolidayDeleteCmd.ExecuteNonQuery();

                // Timezone
                VistaDBCommand TimezoneDeleteCmd = new
                    VistaDBCommand(String.Format("DELETE FROM TIMEZONE"),
                    Connection);
                TimezoneDeleteCmd.ExecuteNonQuery();
            }
            SearchReader.Close();
        }

        /// <summary>
        /// Initializes a reader format config database record with values obtained by querying
        /// the reader format database for this reader's ID. </summary>
        /// <param name="Connection">The database connection.</param>
        public List<cDbReaderFormatRecord> GetReaderFormatsFromSysReaderId(SqlCeConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetReaderFormatsFromSysReaderId(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbReaderFormatRecord> TempDbReaderFormatRecord = new List<cDbReaderFormatRecord>();
            SqlCeCommand SelectCmd = new
                SqlCeCommand(String.Format(" SELECT  *  FROM  READER_FORMAT  WHERE  SYS_READER_ID = {0}", SysReaderId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            // One record per READER_FORMAT row for this reader; an empty list is returned when the
            // reader has no formats.
            while (SelectReader.Read())
            {
                cDbReaderFormatRecord TempDbReaderFormatRecord1 = new cDbReaderFormatRecord();
                TempDbReaderFormatRecord1.SysReaderId = SelectReader.GetInt32(0);
                TempDbReaderFormatRecord1.FormatId = SelectReader.GetInt16(1);

                TempDbReaderFormatRecord.Add(TempDbReaderFormatRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbReaderFormatRecord1));
            }
            SelectReader.Close();
            return TempDbReaderFormatRecord;
        }

        /// <summary>
        /// Initializes a readers format config Vista database record with values obtained by querying
        /// the reader format database for this reader's ID. </summary>
        /// <param name="Connection">The database connection.</param>
        public List<cDbReaderFormatRecord> GetReaderFormatsFromSysReaderId(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetReaderFormatsFromSysReaderIdVista(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbReaderFormatRecord> TempDbReaderFormatRecord = new List<cDbReaderFormatRecord>();
            VistaDBCommand SelectCmd = new
                VistaDBCommand(String.Format(" SELECT  *  FROM  READER_FORMAT  WHERE  SYS_READER_ID = {0}", SysReaderId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            // One record per READER_FORMAT row for this reader; an empty list is returned when the
            // reader has no formats.
            while (SelectReader.Read())
            {
                cDbReaderFormatRecord TempDbReaderFormatRecord1 = new cDbReaderFormatRecord();
                TempDbReaderFormatRecord1.SysReaderId = SelectReader.GetInt32(0);
                TempDbReaderFormatRecord1.FormatId = SelectReader.GetInt16(1);

                TempDbReaderFormatRecord.Add(TempDbReaderFormatRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbReaderFormatRecord1));
            }
            SelectReader.Close();
            return TempDbReaderFormatRecord;
        }

        /// <summary>
        /// Initializes a reader mode config database record with values obtained by querying
        /// the reader mode database for this reader's ID. </summary>
        /// <param name="Connection">The database connection.</param>
        public List<cDbReaderModeRecord> GetReaderModesFromSysReaderId(SqlCeConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetReaderModesFromSysReaderId(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbReaderModeRecord> TempDbReaderModeRecord = new List<cDbReaderModeRecord>();
            SqlCeCommand SelectCmd = new
                SqlCeCommand(String.Format(" SELECT  *  FROM  READER_MODE  WHERE  SYS_READER_ID = {0}", SysReaderId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            // One record per READER_MODE row; each pairs a time zone with the start and end modes
            // used within it.
            while (SelectReader.Read())
            {
                cDbReaderModeRecord TempDbReaderModeRecord1 = new cDbReaderModeRecord();
                TempDbReaderModeRecord1.SysReaderId = SelectReader.GetInt32(0);
                TempDbReaderModeRecord1.TimezoneId = SelectReader.GetInt32(1);
                TempDbReaderModeRecord1.StartMode = SelectReader.GetByte(2);
                TempDbReaderModeRecord1.EndMode = SelectReader.GetByte(3);

                TempDbReaderModeRecord.Add(TempDbReaderModeRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbReaderModeRecord1));
            }
            SelectReader.Close();
            return TempDbReaderModeRecord;
        }

        /// <summary>
        /// Initializes a reader mode config Vista database record with values obtained by querying
        /// the reader mode database for this reader's ID. </summary>
        /// <param name="Connection">The database connection.</param>
        public List<cDbReaderModeRecord> GetReaderModesFromSysReaderId(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetReaderModesFromSysReaderIdVista(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbReaderModeRecord> TempDbReaderModeRecord = new List<cDbReaderModeRecord>();
            VistaDBCommand SelectCmd = new
                VistaDBCommand(String.Format(" SELECT  *  FROM  READER_MODE  WHERE  SYS_READER_ID = {0}", SysReaderId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            // One record per READER_MODE row; each pairs a time zone with the start and end modes
            // used within it.
            while (SelectReader.Read())
            {
                cDbReaderModeRecord TempDbReaderModeRecord1 = new cDbReaderModeRecord();
                TempDbReaderModeRecord1.SysReaderId = SelectReader.GetInt32(0);
                TempDbReaderModeRecord1.TimezoneId = SelectReader.GetInt32(1);
                TempDbReaderModeRecord1.StartMode = SelectReader.GetByte(2);
                TempDbReaderModeRecord1.EndMode = SelectReader.GetByte(3);

                TempDbReaderModeRecord.Add(TempDbReaderModeRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbReaderModeRecord1));
            }
            SelectReader.Close();
            return TempDbReaderModeRecord;
        }

        /// <summary>
        /// Find all the Users for a reader
        /// </summary>
        public List<cDbUserTzRecord> GetUsersFromSysReaderId(SqlCeConnection Connection)
        {
            Trace.WriteLine(String.Format("GetUsersFromSysReaderId(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbUserTzRecord> TempDbUserTzRecord = new List<cDbUserTzRecord>();
            // The join yields one row per time zone assignment, so a user with several time zones
            // on this reader appears once for each, and the time zone ID arrives as the column
            // after all USERS columns.
            SqlCeCommand SelectCmd = new SqlCeCommand(String.Format(
" SELECT  USERS.*, USER_READER_TZ.TIMEZONE_ID  FROM  USER_READER_TZ, USERS  WHERE  SYS_READER_ID = {0} AND USERS.CARD_NUMBER = USER_READER_TZ.CARD_NUMBER", SysReaderId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                cDbUserTzRecord TempDbUserTzRecord1 = new
                    cDbUserTzRecord();

                TempDbUserTzRecord1.CardNumber = SelectReader.GetInt32(0);
                TempDbUserTzRecord1.IssueCode = SelectReader.GetByte(1);
                TempDbUserTzRecord1.Activate.Set(SelectReader.GetDateTime(2));
                TempDbUserTzRecord1.Deactivate.Set(SelectReader.GetDateTime(3));
                TempDbUserTzRecord1.UseLimit = SelectReader.GetByte(4);
                TempDbUserTzRecord1.DefaultPin = SelectReader.GetInt16(5);
                TempDbUserTzRecord1.UserFlags = SelectReader.GetByte(6);
                // Index 7 is only correct while USERS has exactly seven columns ahead of the
                // appended TIMEZONE_ID.
                TempDbUserTzRecord1.tzId = (uint)SelectReader.GetInt32(7);

                TempDbUserTzRecord.Add(TempDbUserTzRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbUserTzRecord1));
            }
            SelectReader.Close();
            return TempDbUserTzRecord;
        }

        /// <summary>
        /// Find all the Users a Vista database for a reader
        /// </summary>
        public List<cDbUserTzRecord> GetUsersFromSysReaderId(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("GetUsersFromSysReaderIdVista(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbUserTzRecord> TempDbUserTzRecord = new List<cDbUserTzRecord>();
            // The join yields one row per time zone assignment, so a user with several time zones
            // on this reader appears once for each, and the time zone ID arrives as the column
            // after all USERS columns.
            VistaDBCommand SelectCmd = new VistaDBCommand(String.Format(
" SELECT  USERS.*, USER_READER_TZ.TIMEZONE_ID  FROM  USER_READER_TZ, USERS  WHERE  SYS_READER_ID = {0} AND USERS.CARD_NUMBER = USER_READER_TZ.CARD_NUMBER", SysReaderId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                cDbUserTzRecord TempDbUserTzRecord1 = new
                    cDbUserTzRecord();

                TempDbUserTzRecord1.CardNumber = SelectReader.GetInt32(0);
                TempDbUserTzRecord1.IssueCode = SelectReader.GetByte(1);
                TempDbUserTzRecord1.Activate.Set(SelectReader.GetDateTime(2));
                TempDbUserTzRecord1.Deactivate.Set(SelectReader.GetDateTime(3));
                TempDbUserTzRecord1.UseLimit = SelectReader.GetByte(4);
                TempDbUserTzRecord1.DefaultPin = SelectReader.GetInt16(5);
                TempDbUserTzRecord1.UserFlags = SelectReader.GetByte(6);
                // Index 7 is only correct while USERS has exactly seven columns ahead of the
                // appended TIMEZONE_ID.
                TempDbUserTzRecord1.tzId = (uint)SelectReader.GetInt32(7);

                TempDbUserTzRecord.Add(TempDbUserTzRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbUserTzRecord1));
            }
            SelectReader.Close();
            return TempDbUserTzRecord;
        }

        /// <summary>
        /// Find all the Guest Users for a reader
        /// </summary>
        public List<cDbUserTzRecord> GetGuestUsers(SqlCeConnection Connection, Int32 startId, Int32 endId)
        {
            Trace.WriteLine("GetGuestUsers");

            List<cDbUserTzRecord> TempDbUserTzRecord = new List<cDbUserTzRecord>();
            // Both bounds are inclusive and the range is not tied to this reader; SysReaderId is
            // passed to Format but the text has no placeholder for it.
            SqlCeCommand SelectCmd = new SqlCeCommand(String.Format(
" SELECT  USERS.* FROM USERS WHERE  USERS.CARD_NUMBER >= " + startId.ToString() + " AND USERS.CARD_NUMBER <= " + endId.ToString(), SysReaderId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                cDbUserTzRecord TempDbUserTzRecord1 = new
                    cDbUserTzRecord();

                TempDbUserTzRecord1.CardNumber = SelectReader.GetInt32(0);
                TempDbUserTzRecord1.IssueCode = SelectReader.GetByte(1);
                TempDbUserTzRecord1.Activate.Set(SelectReader.GetDateTime(2));
                TempDbUserTzRecord1.Deactivate.Set(SelectReader.GetDateTime(3));
                TempDbUserTzRecord1.UseLimit = SelectReader.GetByte(4);
                TempDbUserTzRecord1.DefaultPin = SelectReader.GetInt16(5);
                TempDbUserTzRecord1.UserFlags = SelectReader.GetByte(6);
                // Guest cards come from USERS alone, with no time zone assignment, so the time
                // zone is set to 0.
                TempDbUserTzRecord1.tzId = 0;

                TempDbUserTzRecord.Add(TempDbUserTzRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbUserTzRecord1));
            }
            SelectReader.Close();
            return TempDbUserTzRecord;
        }

        /// <summary>
        /// Find all the Guest Users for a Vista Database reader
        /// </summary>
        public List<cDbUserTzRecord> GetGuestUsers(VistaDBConnection Connection, Int32 startId, Int32 endId)
        {
            Trace.WriteLine("GetGuestUsersVista");

            List<cDbUserTzRecord> TempDbUserTzRecord = new List<cDbUserTzRecord>();
            // Both bounds are inclusive and the range is not tied to this reader; SysReaderId is
            // passed to Format but the text has no placeholder for it.
            VistaDBCommand SelectCmd = new VistaDBCommand(String.Format(
" SELECT  USERS.* FROM USERS WHERE  USERS.CARD_NUMBER >= " + startId.ToString() + " AND USERS.CARD_NUMBER <= " + endId.ToString(), SysReaderId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                cDbUserTzRecord TempDbUserTzRecord1 = new
                    cDbUserTzRecord();

                TempDbUserTzRecord1.CardNumber = SelectReader.GetInt32(0);
                TempDbUserTzRecord1.IssueCode = SelectReader.GetByte(1);
                TempDbUserTzRecord1.Activate.Set(SelectReader.GetDateTime(2));
                TempDbUserTzRecord1.Deactivate.Set(SelectReader.GetDateTime(3));
                TempDbUserTzRecord1.UseLimit = SelectReader.GetByte(4);
                TempDbUserTzRecord1.DefaultPin = SelectReader.GetInt16(5);
                TempDbUserTzRecord1.UserFlags = SelectReader.GetByte(6);
                // Guest cards come from USERS alone, with no time zone assignment, so the time
                // zone is set to 0.
                TempDbUserTzRecord1.tzId = 0;

                TempDbUserTzRecord.Add(TempDbUserTzRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbUserTzRecord1));
            }
            SelectReader.Close();
            return TempDbUserTzRecord;
        }

        /// <summary>
        /// Find all the User_Reader_Tz table records for a reader
        /// </summary>
        public List<cDbUserReaderTzRecord> GetUserRdrTzFromSysReaderId(SqlCeConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetUserRdrTzFromSysReaderId(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbUserReaderTzRecord> TempDbUserReaderTzRecord = new List<cDbUserReaderTzRecord>();
            SqlCeCommand SelectCmd = new SqlCeCommand(String.Format(
" SELECT  *  FROM  USER_READER_TZ  WHERE  SYS_READER_ID = {0}", SysReaderId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            // Columns come by position as card number, reader ID, then time zone ID, one record
            // per USER_READER_TZ row.
            while (SelectReader.Read())
            {
                cDbUserReaderTzRecord TempDbUserReaderTzRecord1 = new
                    cDbUserReaderTzRecord();

                TempDbUserReaderTzRecord1.CardNumber = SelectReader.GetInt32(0);
                TempDbUserReaderTzRecord1.SysReaderId = SelectReader.GetInt32(1);
                TempDbUserReaderTzRecord1.TimezoneId = SelectReader.GetInt32(2);

                TempDbUserReaderTzRecord.Add(TempDbUserReaderTzRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbUserReaderTzRecord1));
            }
            SelectReader.Close();
            return TempDbUserReaderTzRecord;
        }

        /// <summary>
        /// Find all the User_Reader_Tz table records for a reader in the Vista Database
        /// </summary>
        public List<cDbUserReaderTzRecord> GetUserRdrTzFromSysReaderId(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetUserRdrTzFromSysReaderIdVista(SYS_READER_ID={0})",
                SysReaderId));

            List<cDbUserReaderTzRecord> TempDbUserReaderTzRecord = new List<cDbUserReaderTzRecord>();
            VistaDBCommand SelectCmd = new VistaDBCommand(String.Format(
" SELECT  *  FROM  USER_READER_TZ  WHERE  SYS_READER_ID = {0}", SysReaderId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            // Columns come by position as card number, reader ID, then time zone ID, one record
            // per USER_READER_TZ row.
            while (SelectReader.Read())
            {
                cDbUserReaderTzRecord TempDbUserReaderTzRecord1 = new
                    cDbUserReaderTzRecord();

                TempDbUserReaderTzRecord1.CardNumber = SelectReader.GetInt32(0);
                TempDbUserReaderTzRecord1.SysReaderId = SelectReader.GetInt32(1);
                TempDbUserReaderTzRecord1.TimezoneId = SelectReader.GetInt32(2);

                TempDbUserReaderTzRecord.Add(TempDbUserReaderTzRecord1);

                Trace.WriteLine(String.Format("DB> {0}", TempDbUserReaderTzRecord1));
            }
            SelectReader.Close();
            return TempDbUserReaderTzRecord;
        }

        /// <summary>
        /// Returns the reader passwod as a UNICODE byte array of the maximum possible length (42).
        /// </summary>
        /// <param name="Connection">The database connection.</param>
        /// <returns>373-8000 Reader Unicode string with is null padded to max configurable length</returns>
        public byte[] GetReaderPassword(SqlCeConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetReaderPassword(SYS_READER_ID={0})",
                SysReaderId));

            // 42 bytes holds 21 UTF-16 characters; when no PANEL row matches SysId the array is
            // returned all zero.
            byte[] TempByteArray = new Byte[cProtocol.MAX_PASSWORD_LENGTH];
            SqlCeCommand SelectCmd = new
                SqlCeCommand(String.Format(" SELECT  PASSWD, NAME  FROM  PANEL  WHERE  PANEL_ID = {0}", SysId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                byte[] TempByteArray1 = Encoding.Unicode.GetBytes(
                    SelectReader.GetString(0));
                // The copy length is the encoded password length, so a password longer than 21
                // characters (42 bytes in UTF-16) makes BlockCopy throw; shorter ones leave the
                // remaining bytes zero, which serves as the null padding.
                Buffer.BlockCopy(TempByteArray1, 0, TempByteArray, 0, TempByteArray1.Length);
            }
            SelectReader.Close();

            // A byte array formats as its type name, so this trace line does not show the password
            // contents.
            Trace.WriteLine(String.Format("DB> {0}", TempByteArray));
            return TempByteArray;
        }

        /// <summary>
        /// Returns the Vista Database reader passwod as a UNICODE byte array of the maximum possible length (42).
        /// </summary>
        /// <param name="Connection">The database connection.</param>
        /// <returns>373-8000 Reader Unicode string with is null padded to max configurable length</returns>
        public byte[] GetReaderPassword(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDbReaderRecord.GetReaderPassword(SYS_READER_ID={0})",
                SysReaderId));

            // 42 bytes holds 21 UTF-16 characters; when no PANEL row matches SysId the array is
            // returned all zero.
            byte[] TempByteArray = new Byte[cProtocol.MAX_PASSWORD_LENGTH];
            VistaDBCommand SelectCmd = new
                VistaDBCommand(String.Format(" SELECT  PASSWD, NAME  FROM  PANEL  WHERE  PANEL_ID = {0}", SysId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                byte[] TempByteArray1 = Encoding.Unicode.GetBytes(
                    SelectReader.GetString(0));
                // The copy length is the encoded password length, so a password longer than 21
                // characters (42 bytes in UTF-16) makes BlockCopy throw; shorter ones leave the
                // remaining bytes zero, which serves as the null padding.
                Buffer.BlockCopy(TempByteArray1, 0, TempByteArray, 0, TempByteArray1.Length);
            }
            SelectReader.Close();

            // A byte array formats as its type name, so this trace line does not show the password
            // contents.
            Trace.WriteLine(String.Format("DB> {0}", TempByteArray));
            return TempByteArray;
        }

        /// <summary>
        /// Gets use DST flag
        /// </summary>
        /// <param name="Connection">The database connection</param>
        public bool GetPanelUseDst(SqlCeConnection Connection)
        {
            bool Result = false;

            Trace.WriteLine(String.Format("cDbReaderRecord.GetPanelUseDst(SYS_READER_ID={0})",
                SysReaderId));
            SqlCeCommand SelectCmd = new
                SqlCeCommand(String.Format(" SELECT  PANEL_FLAGS  FROM  PANEL  WHERE  PANEL_ID = {0}", SysId), Connection);
            SqlCeDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                const byte UseDstMask = 0x01;
                byte flags = SelectReader.GetByte(0);

                // Bit 0x01 of PANEL_FLAGS marks DST use; if no panel row matches SysId the result
                // stays false.
                Result = (flags & UseDstMask) > 0;
            }
            SelectReader.Close();

            Trace.WriteLine(String.Format("DB> {0}", Result));
            return Result;
        }

        /// <summary>
        /// Gets use DST flag for the Vista Database
        /// </summary>
        /// <param name="Connection">The database connection</param>
        public bool GetPanelUseDst(VistaDBConnection Connection)
        {
            bool Result = false;

            Trace.WriteLine(String.Format("cDbReaderRecord.GetPanelUseDstVista(SYS_READER_ID={0})",
                SysReaderId));
            VistaDBCommand SelectCmd = new
                VistaDBCommand(String.Format(" SELECT  PANEL_FLAGS  FROM  PANEL  WHERE  PANEL_ID = {0}", SysId), Connection);
            VistaDBDataReader SelectReader = SelectCmd.ExecuteReader();

            while (SelectReader.Read())
            {
                const byte UseDstMask = 0x01;
                byte flags = SelectReader.GetByte(0);

                // Bit 0x01 of PANEL_FLAGS marks DST use; if no panel row matches SysId the result
                // stays false.
                Result = (flags & UseDstMask) > 0;
            }
            SelectReader.Close();

            Trace.WriteLine(String.Format("DB> {0}", Result));
            return Result;
        }

        #endregion
    }
    #endregion
}
