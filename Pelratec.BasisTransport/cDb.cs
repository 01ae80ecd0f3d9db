/*
 * Reads and writes access-control data in two embedded databases, SQL Server Compact and VistaDB,
 * with each operation written twice as overloads that differ only in connection type. Callers pass
 * an open connection, and each method builds a command on it, runs it synchronously and maps rows
 * by column position into record objects such as holidays, daylight-saving values, timezone
 * intervals and card holders, or inserts one history event. The list readers return an empty list
 * when no rows match, and the user lookup returns null. The class keeps no state, so calls can
 * come in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;
using System.Diagnostics;
using VistaDB;
using VistaDB.Provider;

namespace Pelratec.BasisTransport
{
    /// <summary>
    /// Each pair of overloads repeats the same SQL and column mapping, so a change to a table's
    /// layout needs the same edit in both provider versions.
    /// </summary>
    public class cDb
    {
        /// <summary>
        /// Inserts one event into HISTORY through SQL Server Compact; unlike the VistaDB overload
        /// it writes no UTC_TIME column, so the local DATE_TIME is the only timestamp stored.
        /// </summary>
        public void AddHistory(SqlCeConnection Connection, cDbHistoryRecord HistoryRecord)
        {
            Trace.WriteLine(String.Format("cDb.AddHistory()"));
            Trace.WriteLine(String.Format("DB< {0}", HistoryRecord));

            // Command: add a history record
            string s = "" +
                   "INSERT " +
                   "INTO  " +
                   "HISTORY  " +
                   "(PANEL_ID, READER_ID, EVENT_ID, CARD_NUMBER, ISSUE_CODE, DATE_TIME)  " +
                   "VALUES  " +
                   "(@panelId, @readerId, @eventId, @cardNumber, @issueCode, @datetime) ";

            SqlCeCommand Command = new SqlCeCommand(s, Connection);
            Command.Parameters.AddWithValue("@panelId", HistoryRecord.PanelId);
            Command.Parameters.AddWithValue("@readerId", HistoryRecord.ReaderId);
            Command.Parameters.AddWithValue("@eventId", HistoryRecord.EventId);
            Command.Parameters.AddWithValue("@cardNumber", HistoryRecord.CardNumber);
            Command.Parameters.AddWithValue("@issueCode", HistoryRecord.IssueCode);
            // The timestamp parameter gets an explicit DateTime type instead of AddWithValue, so
            // the provider binds it as a date rather than inferring the type. Its value comes from
            // converting the record's own date type with ToDateTime.
            Command.Parameters.Add("@datetime", SqlDbType.DateTime);
            Command.Parameters["@datetime"].Value = HistoryRecord.DateTime.ToDateTime();

            // The returned row count is discarded; a constraint or type failure reaches the caller
            // as a provider exception.
            Command.ExecuteNonQuery();
        }

        /// <summary>
        /// VistaDB version of the insert; it also fills UTC_TIME from the same moment.
        /// </summary>
        public void AddHistory(VistaDBConnection Connection, cDbHistoryRecord HistoryRecord)
        {
            Trace.WriteLine(String.Format("cDb.AddHistory()"));
            Trace.WriteLine(String.Format("DB< {0}", HistoryRecord));

            // Command: add a history record
            VistaDBCommand Command = new VistaDBCommand("INSERT INTO [HISTORY](PANEL_ID, READER_ID, EVENT_ID, CARD_NUMBER, ISSUE_CODE, DATE_TIME, UTC_TIME)" +
                                                        " VALUES (@panelId, @readerId, @eventId, @cardNumber, @issueCode, @datetime, @utctime)", Connection);
            Command.Parameters.AddWithValue("@panelId", HistoryRecord.PanelId);
            Command.Parameters.AddWithValue("@readerId", HistoryRecord.ReaderId);
            Command.Parameters.AddWithValue("@eventId", HistoryRecord.EventId);
            Command.Parameters.AddWithValue("@cardNumber", HistoryRecord.CardNumber);
            Command.Parameters.AddWithValue("@issueCode", HistoryRecord.IssueCode);
            Command.Parameters.Add("@datetime", VistaDBType.DateTime);
            Command.Parameters["@datetime"].Value = HistoryRecord.DateTime.ToDateTime();
            // ToUniversalTime treats an unspecified or local DateTime as machine-local time and
            // shifts it by that zone's offset, e.g. 14:00 local at UTC+2 is stored as 12:00; a
            // value already marked UTC is kept as is.
            Command.Parameters.AddWithValue("@utctime", HistoryRecord.DateTime.ToDateTime().ToUniversalTime());
            Command.ExecuteNonQuery();
        }


        /// <summary>
        /// Loads every DST_VALUE row with no filter or ordering.
        /// </summary>
        public List<cDbDSTValueRecord> GetDstValues(SqlCeConnection Connection   )
        {
            Trace.WriteLine(String.Format("cDb.GetDstValues()"));

            List<cDbDSTValueRecord> DstValues = new List<cDbDSTValueRecord>();

            // Command: get all DST values
            string s = "" +
                   " SELECT  " +
                   "*  " +
                   "FROM  " +
                   "DST_VALUE ";
            SqlCeCommand Command = new SqlCeCommand(s, Connection);
            SqlCeDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                cDbDSTValueRecord DstValueRecord = new cDbDSTValueRecord();

                // Columns are read by position from SELECT *, so the table must keep Std,
                // Daylight, StdBias and DaylightBias as its first four columns in that order, with
                // both biases stored as 32-bit integers.
                DstValueRecord.Std.Set(Reader.GetDateTime(0));
                DstValueRecord.Daylight.Set(Reader.GetDateTime(1));
                DstValueRecord.StdBias = Reader.GetInt32(2);
                DstValueRecord.DaylightBias = Reader.GetInt32(3);

                DstValues.Add(DstValueRecord);
                Trace.WriteLine(String.Format("DB> {0}", DstValueRecord));
            }
            Reader.Close();

            return DstValues;
        }

        /// <summary>
        /// VistaDB counterpart of the reader above; the mapping and column-order rules are
        /// identical.
        /// </summary>
        public List<cDbDSTValueRecord> GetDstValues(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDb.GetDstValues()"));

            List<cDbDSTValueRecord> DstValues = new List<cDbDSTValueRecord>();

            // Command: get all DST values
            VistaDBCommand Command = new VistaDBCommand(" SELECT  *  FROM  DST_VALUE ", Connection);
            VistaDBDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                cDbDSTValueRecord DstValueRecord = new cDbDSTValueRecord();

                DstValueRecord.Std.Set(Reader.GetDateTime(0));
                DstValueRecord.Daylight.Set(Reader.GetDateTime(1));
                DstValueRecord.StdBias = Reader.GetInt32(2);
                DstValueRecord.DaylightBias = Reader.GetInt32(3);

                DstValues.Add(DstValueRecord);
                Trace.WriteLine(String.Format("DB> {0}", DstValueRecord));
            }
            Reader.Close();

            return DstValues;
        }

        /// <summary>
        /// Loads all HOLIDAY rows in whatever order the database returns them; no ORDER BY is
        /// applied, so callers must not rely on date order.
        /// </summary>
        public List<cDbHolidayRecord> GetHolidays(SqlCeConnection Connection )
        {
            Trace.WriteLine( String.Format("cDb.GetHolidays()"));

            List<cDbHolidayRecord> Holidays = new List<cDbHolidayRecord>();

            // Command: get all holidays
            string s =  "" +
                        " SELECT  " + 
                        "*  " + 
                        "FROM  " + 
                        "HOLIDAY ";
            SqlCeCommand Command = new SqlCeCommand(s, Connection);
            SqlCeDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                cDbHolidayRecord HolidayRecord = new cDbHolidayRecord();

                HolidayRecord.Date.Set(Reader.GetDateTime(0));
                // Typed getters need matching stored types: column 1 must be a byte-sized integer
                // and column 2 a 16-bit one, or the reader throws an invalid cast.
                HolidayRecord.Type = Reader.GetByte(1);
                HolidayRecord.NumDays = Reader.GetInt16(2);
                
                Holidays.Add(HolidayRecord);
                Trace.WriteLine(String.Format("DB> {0}", HolidayRecord));
            }
            Reader.Close();

            return Holidays;
        }

        /// <summary>
        /// VistaDB version; identifiers are bracketed but the positional mapping is the same.
        /// </summary>
        public List<cDbHolidayRecord> GetHolidays(VistaDBConnection Connection)
        {
            Trace.WriteLine(String.Format("cDb.GetHolidaysVista()"));

            List<cDbHolidayRecord> Holidays = new List<cDbHolidayRecord>();

            // Command: get all holidays
            VistaDBCommand Command = new VistaDBCommand(" SELECT  *  FROM  [HOLIDAY] ", Connection);
            VistaDBDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                cDbHolidayRecord HolidayRecord = new cDbHolidayRecord();

                HolidayRecord.Date.Set(Reader.GetDateTime(0));
                HolidayRecord.Type = Reader.GetByte(1);
                HolidayRecord.NumDays = Reader.GetInt16(2);

                Holidays.Add(HolidayRecord);
                Trace.WriteLine(String.Format("DB> {0}", HolidayRecord));
            }
            Reader.Close();

            return Holidays;
        }


        /// <summary>
        /// Returns the intervals of one timezone; an id with no rows gives an empty list.
        /// </summary>
        public List<cDbTzInterval> GetTzRecs(SqlCeConnection Connection, int TimezoneId)
        {
            Trace.WriteLine(String.Format("cDb.GetTzRecs(TimezoneId={0})", TimezoneId));

            List<cDbTzInterval> DbTzIntervals = new List<cDbTzInterval>();

            // Command: get the intervals of the specified timezone
            string s = "" +
                        " SELECT  " +
                        "TIMEZONE_ID, START_TIME, END_TIME, DAYS_OF_WEEK, HOLIDAY_TYPES  " +
                        "FROM  " +
                        "TIMEZONE  " +
                        "WHERE  " +
                        "TIMEZONE_ID = " + TimezoneId.ToString();

            // TimezoneId is formatted straight into the SQL text, e.g. 7 yields WHERE TIMEZONE_ID
            // = 7.
            SqlCeCommand Command = new SqlCeCommand(s, Connection);

            SqlCeDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                cDbTzInterval DbTzInterval = new cDbTzInterval();

                // Ordinal 0 holds TIMEZONE_ID, already fixed by the filter, so mapping starts at
                // ordinal 1; the explicit column list pins these positions whatever the table's
                // physical layout.
                DbTzInterval.Start.Set(Reader.GetDateTime(1));
                DbTzInterval.End.Set(Reader.GetDateTime(2));
                DbTzInterval.DaysOfWeek = Reader.GetByte(3);
                DbTzInterval.HolidayTypes = Reader.GetByte(4);

                DbTzIntervals.Add(DbTzInterval);
                Trace.WriteLine(String.Format("DB> {0}", DbTzInterval));
            }
            Reader.Close();

            return DbTzIntervals;
        }

        /// <summary>
        /// VistaDB version with bracketed identifiers and the same ordinal mapping.
        /// </summary>
        public List<cDbTzInterval> GetTzRecs(VistaDBConnection Connection, int TimezoneId)
        {
            Trace.WriteLine(String.Format("cDb.GetTzRecs(TimezoneId={0})", TimezoneId));

            List<cDbTzInterval> DbTzIntervals = new List<cDbTzInterval>();

            // Command: get the intervals of the specified timezone
            VistaDBCommand Command = new VistaDBCommand(" SELECT  [TIMEZONE_ID], [START_TIME], [END_TIME], [DAYS_OF_WEEK], [HOLIDAY_TYPES]  FROM  [TIMEZONE]  WHERE  [TIMEZONE_ID] = " + TimezoneId.ToString(), Connection);
            VistaDBDataReader Reader = Command.ExecuteReader();

            while (Reader.Read())
            {
                cDbTzInterval DbTzInterval = new cDbTzInterval();

                DbTzInterval.Start.Set(Reader.GetDateTime(1));
                DbTzInterval.End.Set(Reader.GetDateTime(2));
                DbTzInterval.DaysOfWeek = Reader.GetByte(3);
                DbTzInterval.HolidayTypes = Reader.GetByte(4);

                DbTzIntervals.Add(DbTzInterval);
                Trace.WriteLine(String.Format("DB> {0}", DbTzInterval));
            }
            Reader.Close();

            return DbTzIntervals;
        }

        /// <summary>
        /// Builds the card-holder record for one card number from USERS, reading activation and
        /// deactivation dates, use limit, default PIN and flags. An unknown card number gives null.
        /// </summary>
        public cDbUserRecord GetUserRecord(SqlCeConnection Connection, int CardNumber)
        {
            Trace.WriteLine(String.Format("cDb.GetUserRecord(CardNumber={0})", CardNumber));

            // Created before the query but returned only when a row is found.
            cDbUserRecord DbUserRecord = new cDbUserRecord(); // user record

            // Command: get user using specified card number
            string s = "" +
                   " SELECT  " +
                   "*  " +
                   "FROM  " +
                   "USERS  " +
                   "WHERE  " +
                   "CARD_NUMBER = " + CardNumber.ToString();

            SqlCeCommand Command = new SqlCeCommand(s, Connection);
            SqlCeDataReader Reader = Command.ExecuteReader();
            // Only the first matching row is mapped; if USERS holds the same CARD_NUMBER more than
            // once, the rest are ignored.
            if (!Reader.Read())
            {
                // The reader is closed before the early return so it is not left open on the
                // no-match path.
                Reader.Close();
                return null;
            }

            // The mapping relies on USERS' column order under SELECT *: card number, issue code,
            // activate, deactivate, use limit, default PIN, flags.
            DbUserRecord.CardNumber = Reader.GetInt32(0);
            DbUserRecord.IssueCode = Reader.GetByte(1);
            DbUserRecord.Activate.Set(Reader.GetDateTime(2));
            DbUserRecord.Deactivate.Set(Reader.GetDateTime(3));
            DbUserRecord.UseLimit = Reader.GetByte(4);
            DbUserRecord.DefaultPin = Reader.GetInt16(5);
            DbUserRecord.UserFlags = Reader.GetByte(6);

            Reader.Close();
            Trace.WriteLine(String.Format("DB> {0}", DbUserRecord));
            return DbUserRecord;
        }

        /// <summary>
        /// VistaDB version; it returns null on no match in the same way.
        /// </summary>
        public cDbUserRecord GetUserRecord(VistaDBConnection Connection, int CardNumber)
        {
            Trace.WriteLine(String.Format("cDb.GetUserRecordVista(CardNumber={0})", CardNumber));

            cDbUserRecord DbUserRecord = new cDbUserRecord(); // user record

            // Command: get user using specified card number
            VistaDBCommand Command = new VistaDBCommand(" SELECT  *  FROM  [USERS]  WHERE  [CARD_NUMBER] = " + CardNumber.ToString(), Connection);
            VistaDBDataReader Reader = Command.ExecuteReader();
            if (!Reader.Read())
            {
                Reader.Close();
                return null;
            }

            DbUserRecord.CardNumber = Reader.GetInt32(0);
            DbUserRecord.IssueCode = Reader.GetByte(1);
            DbUserRecord.Activate.Set(Reader.GetDateTime(2));
            DbUserRecord.Deactivate.Set(Reader.GetDateTime(3));
            DbUserRecord.UseLimit = Reader.GetByte(4);
            DbUserRecord.DefaultPin = Reader.GetInt16(5);
            DbUserRecord.UserFlags = Reader.GetByte(6);

            Reader.Close();
            Trace.WriteLine(String.Format("DB> {0}", DbUserRecord));
            return DbUserRecord;
        }

        /// <summary>
        /// Reads the first column of the first Panel row as an int; an empty table gives 0, so
        /// callers cannot tell a missing panel from a stored 0.
        /// </summary>
        public int GetPanelTimezone(VistaDBConnection Connection)
        {
            VistaDBCommand Command = new VistaDBCommand(" SELECT  * FROM  Panel ", Connection);

            // The using block disposes the reader both on the early return and when no row is
            // found.
            using (VistaDBDataReader Reader = Command.ExecuteReader())
            {
                if (Reader.Read())
                {
                    // Convert.ToInt32 accepts whatever numeric type the column holds, e.g. a byte
                    // 3 or a long 3 both become 3; a value outside int range throws
                    // OverflowException.
                    return Convert.ToInt32(Reader[0]);
                }
            }

            return 0;
        }

    }
}
