/*
 * Checks the database classes against a seeded database for each of the two engines. Each test
 * opens its own TestDb, which is disposed at the end, so no writes carry over from one test to the
 * next. The assertions pin the seeded contents as the classes read them: reader settings, formats,
 * modes, users, passwords, DST rules, holidays and timezone intervals. They also cover history
 * rows written by AddHistory and which rows go away as readers are deleted. db.Query reads the
 * rows back directly, so the results don't depend on the classes under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace Pelratec.BasisTransport.Tests
{
    /// <summary>
    /// Jobs 9 to 11 on both engines: each overload is picked by the connection's type, as a caller
    /// holding that connection would pick it.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Each InlineData runs the whole test once, against that engine's database.
        /// </summary>
        [Theory, InlineData("SqlCe"), InlineData("VistaDB")]
        public void ReaderDataIsReadFromTheDatabase(string engine)
        {
            using (TestDb db = new TestDb(engine))
            {
                cDbReaderRecord reader = new cDbReaderRecord(db.Connection, 10);
                Assert.Equal("Door A", Encoding.ASCII.GetString(reader.Name));
                // The casts to int are needed because Assert.Equal compares the boxed elements,
                // and a boxed short never equals a boxed int.
                Assert.Equal(new object[] { 1, 1, 500, 60, 1002 },
                    new object[] { (int)reader.ReaderId, reader.SysId, (int)reader.NumberOfUsers, (int)reader.DeniedAttemptsTimeout, reader.LastBadge });
                Assert.True(reader.EnableUseLimit && reader.EnableGuest && !reader.EnableLookAhead);

                List<cDbReaderFormatRecord> formats = reader.GetReaderFormatsFromSysReaderId(db.Connection);
                // Reader 10's formats come back as 26 then 37, and only the second has a card
                // format, with facility code 200.
                Assert.Equal(new short[] { 26, 37 }, formats.Select(f => f.FormatId));
                List<cDbCardFormatRecord> cardFormats = formats[1].GetCardFormatsFromReaderFormats(db.Connection);
                Assert.Equal(200, cardFormats.Single().FacilityCode);
                Assert.True(cardFormats[0].GuestFormat && cardFormats[0].MinLengthValidate && !cardFormats[0].TwoBitParity);

                List<cDbReaderModeRecord> modes = reader.GetReaderModesFromSysReaderId(db.Connection);
                // Each mode is written as TimezoneId:StartMode-EndMode, so "1:2-3" is timezone 1,
                // start mode 2, end mode 3.
                Assert.Equal(new[] { "1:2-3", "2:4-5" }, modes.Select(m => m.TimezoneId + ":" + m.StartMode + "-" + m.EndMode));

                List<cDbUserTzRecord> users = reader.GetUsersFromSysReaderId(db.Connection);
                Assert.Equal(new[] { "1000/1/1234", "1001/2/4321" }, users.Select(u => u.CardNumber + "/" + u.tzId + "/" + u.DefaultPin));
                // Activate's ToString gives month, day and four-digit year, so "01/02/2024".
                Assert.Equal("01/02/2024", users[0].Activate.ToString());

                List<cDbUserReaderTzRecord> rows = reader.GetUserRdrTzFromSysReaderId(db.Connection);
                Assert.Equal(new[] { 1000, 1001 }, rows.Select(r => r.CardNumber));

                // The password is stored as UTF-16 and padded with zero bytes, which are trimmed
                // before the comparison.
                Assert.Equal("secret", Encoding.Unicode.GetString(reader.GetReaderPassword(db.Connection)).TrimEnd('\0'));
                Assert.True(reader.GetPanelUseDst(db.Connection));

                cDb cdb = new cDb();
                List<cDbDSTValueRecord> dst = cdb.GetDstValues(db.Connection);
                Assert.Equal(new[] { "10/27/2024 03:00", "10/26/2025 03:00" }, dst.Select(d => d.Std.Date + " " + d.Std.Time));
                // The second DST rule's DaylightBias is -60.
                Assert.Equal(-60, dst[1].DaylightBias);

                List<cDbHolidayRecord> holidays = cdb.GetHolidays(db.Connection);
                Assert.Equal(new[] { "12/25/2024 1 2", "01/01/2025 2 1" }, holidays.Select(h => h.Date + " " + h.Type + " " + h.NumDays));

                List<cDbTzInterval> intervals = cdb.GetTzRecs(db.Connection, 1);
                Assert.Equal(new[] { "08:00-17:30/62/0", "18:00-22:00/65/1" }, intervals.Select(i => i.Start + "-" + i.End + "/" + i.DaysOfWeek + "/" + i.HolidayTypes));

                cDbUserRecord user = cdb.GetUserRecord(db.Connection, 1001);
                // The joined string is IssueCode 2, Deactivate 07/08/2025 and DefaultPin 4321.
                Assert.Equal("2/07/08/2025/4321", user.IssueCode + "/" + user.Deactivate + "/" + user.DefaultPin);
                if (engine == "VistaDB")
                {
                    // GetPanelTimezone is checked only on VistaDB, where it returns 5.
                    Assert.Equal(5, cdb.GetPanelTimezone(db.Connection));
                    // Nothing is left open that keeps another connection from writing.
                    db.Query("UPDATE PANEL SET NAME = 'Main' WHERE PANEL_ID = 1", 0);
                }
            }
        }

        [Theory, InlineData("SqlCe"), InlineData("VistaDB")]
        public void HistoryIsSavedWithTheEventsDateAndTime(string engine)
        {
            using (TestDb db = new TestDb(engine))
            {
                cDb cdb = new cDb();
                // Two rows go in, with event ids 20 and 21 and hours 10:30 and 11:30 on the same
                // day.
                for (int i = 0; i < 2; i++)
                {
                    cDbHistoryRecord record = new cDbHistoryRecord();
                    record.PanelId = 7;
                    record.ReaderId = 3;
                    record.EventId = (short)(20 + i);
                    record.CardNumber = 1000 + i;
                    record.IssueCode = 2;
                    record.DateTime.Set(new DateTime(2024, 3, 5, 10 + i, 30, 0));
                    cdb.AddHistory(db.Connection, record);
                }

                // ORDER BY EVENT_ID fixes the row order. The 6 matches the number of columns
                // selected.
                List<object[]> rows = db.Query("SELECT PANEL_ID, READER_ID, EVENT_ID, CARD_NUMBER, ISSUE_CODE, DATE_TIME FROM HISTORY ORDER BY EVENT_ID", 6);
                Assert.Equal(new[] { "7 3 20 1000 2", "7 3 21 1001 2" }, rows.Select(r => string.Join(" ", r.Take(5))));
                // The DATE_TIME column must give back the same hour and minute that were set on
                // the record.
                Assert.Equal(new[] { new DateTime(2024, 3, 5, 10, 30, 0), new DateTime(2024, 3, 5, 11, 30, 0) },
                    rows.Select(r => Convert.ToDateTime(r[5])));
            }
        }

        [Theory, InlineData("SqlCe"), InlineData("VistaDB")]
        public void DeleteKeepsThePanelWhileAnotherReaderUsesItAndClearsSharedTablesOnceReaderIsEmpty(string engine)
        {
            using (TestDb db = new TestDb(engine))
            {
                // After reader 10 is deleted, panels 1 and 2 and all four users remain.
                new cDbReaderRecord(db.Connection, 10).Delete(db.Connection);
                Assert.Equal(new[] { 1L, 2L }, db.Query("SELECT PANEL_ID FROM PANEL ORDER BY PANEL_ID", 1).Select(r => Convert.ToInt64(r[0])));
                Assert.Equal(4L, Convert.ToInt64(db.Query("SELECT COUNT(*) FROM USERS", 1)[0][0]));

                // Deleting reader 11 removes panel 1. The two holiday rows stay, because reader 12
                // still remains.
                new cDbReaderRecord(db.Connection, 11).Delete(db.Connection);
                Assert.Equal(new[] { 2L }, db.Query("SELECT PANEL_ID FROM PANEL", 1).Select(r => Convert.ToInt64(r[0])));
                Assert.Equal(2L, Convert.ToInt64(db.Query("SELECT COUNT(*) FROM HOLIDAY", 1)[0][0]));

                // Once reader 12 is deleted too, every one of the six shared tables is empty.
                new cDbReaderRecord(db.Connection, 12).Delete(db.Connection);
                foreach (string table in new[] { "PANEL", "USERS", "CARD_FORMAT", "DST_VALUE", "HOLIDAY", "TIMEZONE" })
                {
                    Assert.Equal(0L, Convert.ToInt64(db.Query("SELECT COUNT(*) FROM " + table, 1)[0][0]));
                }
            }
        }

        [Theory, InlineData("SqlCe"), InlineData("VistaDB")]
        public void ReaderLookupsFollowTheirRules(string engine)
        {
            using (TestDb db = new TestDb(engine))
            {
                cDbReaderRecord other = new cDbReaderRecord(db.Connection, 11);
                // Reader 11 has no reader formats, so the list is empty rather than null.
                Assert.Empty(other.GetReaderFormatsFromSysReaderId(db.Connection));
                Assert.False(new cDbReaderRecord(db.Connection, 12).GetPanelUseDst(db.Connection));
                Assert.Equal(0, other.LastBadge);
                // An unknown card number gives null rather than throwing.
                Assert.Null(new cDb().GetUserRecord(db.Connection, 9999));

                // Both ends of the card range are included. Guest users come back with tzId 0.
                List<cDbUserTzRecord> guests = other.GetGuestUsers(db.Connection, 1001, 1002);
                Assert.Equal(new[] { 1001, 1002 }, guests.Select(u => u.CardNumber));
                Assert.All(guests, g => Assert.Equal(0u, g.tzId));

                byte[] password = other.GetReaderPassword(db.Connection);
                // The password always has 42 bytes: "secret" fills the first 12 as UTF-16, and
                // every byte after that is zero.
                Assert.Equal(42, password.Length);
                Assert.Equal("secret", Encoding.Unicode.GetString(password, 0, 12));
                Assert.All(password.Skip(12), b => Assert.Equal(0, b));
            }
        }

        [Theory, InlineData("SqlCe"), InlineData("VistaDB")]
        public void UserFlagBitsAreIndependent(string engine)
        {
            using (TestDb db = new TestDb(engine))
            {
                cDbUserRecord user = new cDb().GetUserRecord(db.Connection, 1000);
                // User 1000 has only the use-limit and passage-mode flags set, while reader 10's
                // second user has only extended strike and deadbolt override. So each flag must
                // read its own bit.
                Assert.Equal(new[] { true, false, false, true },
                    new[] { user.EnableUseLimit, user.EnableExtendedStrike, user.EnableDeadboltOverride, user.EnablePassageMode });
                cDbUserTzRecord tzUser = new cDbReaderRecord(db.Connection, 10).GetUsersFromSysReaderId(db.Connection)[1];
                Assert.Equal(new[] { false, true, true, false },
                    new[] { tzUser.EnableUseLimit, tzUser.EnableExtendedStrike, tzUser.EnableDeadboltOverride, tzUser.EnablePassageMode });
            }
        }
    }
}
