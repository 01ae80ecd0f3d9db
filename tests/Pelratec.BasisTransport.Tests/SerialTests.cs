using System;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using static Pelratec.BasisTransport.cProtocol;

// cProtocol waits on fixed timings, so no other test runs beside the serial ones.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelratec.BasisTransport.Tests
{
    /// <summary>
    /// Jobs 1 to 6 through cProtocol against the stand-in panel over a pseudo-terminal.
    /// </summary>
    public class SerialTests
    {
        /// <summary>
        /// Any test using this fails at once if ProtocolInit cannot open the port.
        /// </summary>
        private static cProtocol Open(PanelStandIn panel)
        {
            cProtocol protocol = new cProtocol();
            Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.ProtocolInit(panel.HostPort));
            return protocol;
        }

        /// <summary>
        /// The password goes in as UTF-16, two bytes per character, so "open sesame" fills 22
        /// bytes. The rest of login.password stays as the LOGIN constructor left it, and a password
        /// longer than the array makes BlockCopy throw.
        /// </summary>
        private static LOGIN Login(string password)
        {
            LOGIN login = new LOGIN();
            byte[] bytes = Encoding.Unicode.GetBytes(password);
            Buffer.BlockCopy(bytes, 0, login.password, 0, bytes.Length);
            return login;
        }

        [Fact]
        public void LinkOpensStepsUpTheRateAndCloses()
        {
            using (PanelStandIn panel = new PanelStandIn())
            {
                cProtocol protocol = Open(panel);
                long actual;
                // The rate reached comes back through actual, and ActualBaudRate must agree with
                // it.
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.CommOpenTransferMode(38400, out actual));
                Assert.Equal(38400, actual);
                Assert.Equal(38400, protocol.ActualBaudRate);
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.CommClose());
                // Closing drops the rate back to 9600, which is where the following CommOpen
                // starts.
                Assert.Equal(9600, protocol.ActualBaudRate);
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.CommOpen());
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.CommAutoBaud(57600, out actual));
                Assert.Equal(57600, actual);
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.CommTransfer());
            }
        }

        [Fact]
        public void LoginAnswersWithThePanelAndLogoutEndsIt()
        {
            using (PanelStandIn panel = new PanelStandIn())
            {
                cProtocol protocol = Open(panel);
                LOGINRESPONSE response = new LOGINRESPONSE();
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.Login(Login(PanelStandIn.Password), response));
                Assert.Equal("7 3 STANDIN 1", string.Format("{0} {1} {2} {3}", response.Panel_ID, response.Reader_ID,
                    Encoding.ASCII.GetString(response.Software_ID), response.Version_Major));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.Logout());
            }
        }

        [Fact]
        public void ReaderIsProgrammed()
        {
            using (PanelStandIn panel = new PanelStandIn())
            {
                cProtocol protocol = Open(panel);
                SYSREC sysrec = new SYSREC();
                sysrec.panel_id = 70;
                sysrec.reader_id = 30;
                sysrec.num_users = 500;
                sysrec.guest_number_range = 25;
                // The test expects this value to turn on both ena_use_limit and ena_guest when the
                // record is read back.
                sysrec.bit_field = 0x84;
                // "new" in UTF-16 is 3 × 2 = 6 bytes, so exactly six are copied.
                Buffer.BlockCopy(Encoding.Unicode.GetBytes("new"), 0, sysrec.password, 0, 6);
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.SetSysInfo(sysrec));
                SYSREC stored = new SYSREC();
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetSysInfo(stored));
                // Comparing the serialised bytes checks every stored field, not just the ones set
                // here.
                Assert.Equal(sysrec.ToByteArray(), stored.ToByteArray());
                Assert.True(stored.ena_use_limit && stored.ena_guest);
                LOGINRESPONSE response = new LOGINRESPONSE();
                // Logging in with the new password and getting panel ID 70 shows that the panel
                // applied the system record.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.Login(Login("new"), response));
                Assert.Equal(70u, response.Panel_ID);

                DATETIME_DST now = new DATETIME_DST();
                now.dt.date.day = 5;
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.SetDateTime(now));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddWorldTZ(new WORLDTZ()));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddModTF(new TOKENFORMAT()));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddHoliday(new HOLIDAY()));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddRdrMode(new READERMODE()));

                TOKEN token = new TOKEN();
                token.id = 1000;
                token.dflt_pin = 1234;
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddRawToken(token));
                TOKEN_REC record = new TOKEN_REC();
                record.tkn.id = 1001;
                record.user_pin = 4321;
                // This call keeps user_pin from the record, while AddRawToken took its PIN from
                // dflt_pin. GetUserPIN reads by position, so index 1 is the second token added
                // (1001) and index 0 is the first (1000).
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddRawTokenPreservePin(record));
                USER_PIN pin = new USER_PIN();
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetUserPIN(1, pin));
                Assert.Equal("1001 4321", pin.token_id + " " + pin.user_pin);
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetUserPIN(0, pin));
                Assert.Equal("1000 1234", pin.token_id + " " + pin.user_pin);

                // Adds two zones with IDs 1 and 2 and an end hour of 16 + id in interval 5, giving
                // 17 and 18.
                for (uint id = 1; id <= 2; id++)
                {
                    TIMEZONE tz = new TIMEZONE();
                    tz.tz_id = id;
                    tz.tz_interval[5].end.hour = (byte)(16 + id);
                    Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddModTZ(tz));
                }
                TIMEZONE second = new TIMEZONE();
                // GetTZ takes a position, not an ID: position 1 holds the second zone added, which
                // has ID 2 and end hour 18.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetTZ(1, second));
                Assert.Equal("2 18", second.tz_id + " " + second.tz_interval[5].end.hour);
            }
        }

        [Fact]
        public void HistoryIsReadAndReset()
        {
            // Each history line is event, token ID, token ic and date time; the lines come back as
            // record positions 0 and 1 in the order given.
            using (PanelStandIn panel = new PanelStandIn("57600", "3,1000,1,2024-03-05 10:30", "4,70000,2,2025-12-31 23:59"))
            {
                cProtocol protocol = Open(panel);
                ushort count;
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetHistCount(out count));
                Assert.Equal(2, count);
                HISTORY history = new HISTORY();
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetHistRec(1, history));
                // Record 1 is the second seeded line, and ToString prints the date month first.
                Assert.Equal("HISTORY: event_id=4, token_id=70000, token_ic=2, dt=12/31/2025 23:59", history.ToString());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetHistRec(0, history));
                Assert.Equal("HISTORY: event_id=3, token_id=1000, token_ic=1, dt=03/05/2024 10:30", history.ToString());
                // After ResetHist the count drops from 2 to 0.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ResetHist());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetHistCount(out count));
                Assert.Equal(0, count);
            }
        }

        [Fact]
        public void DiagnosticsAndControl()
        {
            using (PanelStandIn panel = new PanelStandIn("57600", "3,1000,1,2024-03-05 10:30"))
            {
                cProtocol protocol = Open(panel);
                DIAGINFO diag = new DIAGINFO();
                // The expected use count of 2 matches these two unlocks.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.UnlockOnce());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.UnlockOnce());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.SetOnline(RDRMD_ONLINE_CARD));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetDiagInfo(diag));
                Assert.Equal("258 2 2", diag.Diag_code + " " + diag.Online_Mode + " " + diag.Use_Count);
                // Both counters read 0 again after these resets.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ResetDiagCode());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ResetUseCount());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetDiagInfo(diag));
                Assert.Equal("0 0", diag.Diag_code + " " + diag.Use_Count);

                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.SetReaderTech(RDR_TECH_MAG));
                // ResetAll wipes the one seeded history line, so the count reads 0.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ResetAll());
                ushort count;
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetHistCount(out count));
                Assert.Equal(0, count);
                Assert.Contains("cmd 0x2B tech 1", panel.Log);

                // A blank system record overwrites the stored one; the final Login with the
                // starting password then checks that DeepReset brought that password back.
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.SetSysInfo(new SYSREC()));
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.DeepReset());
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.Login(Login(PanelStandIn.Password), new LOGINRESPONSE()));
            }
        }

        [Fact]
        public void FirmwareIsUpdated()
        {
            using (PanelStandIn panel = new PanelStandIn())
            {
                cProtocol protocol = Open(panel);
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ReflashEntry(new REFLASH_ENTRY()));
                REFLASH_CODE block = new REFLASH_CODE();
                // Writes 64 bytes of 0xFF at address 0, then 3 bytes at address 64, straight after
                // them.
                block.data = Enumerable.Repeat((byte)0xFF, 64).ToArray();
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ReflashCode(block));
                block.address = 64;
                block.data = new byte[] { 1, 2, 3 };
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ReflashCode(block));
                REFLASH_EXEC exec = new REFLASH_EXEC();
                // The checksum is the byte sum of both blocks: 64 × 255 = 16320, plus 1 + 2 + 3 =
                // 6, which gives 16326.
                exec.image_checksum = 64 * 0xFF + 6;
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ReflashExec(exec));
            }
        }

        [Fact]
        public void LinkFailures()
        {
            Assert.Equal(ErrorCode.PROT_FAILED, new cProtocol().ProtocolInit("/dev/no-such-port"));
            using (PanelStandIn panel = new PanelStandIn("19200"))
            {
                cProtocol protocol = Open(panel);
                long actual;
                Assert.Equal(ErrorCode.PROT_FAILED, protocol.CommAutoBaud(115200, out actual));
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.CommAutoBaud(57600, out actual));
                Assert.Equal(19200, actual);
                Assert.Equal(19200, protocol.ActualBaudRate);
            }
        }

        [Fact]
        public void DeviceRefusalsAreReported()
        {
            using (PanelStandIn panel = new PanelStandIn("57600", "3,1000,1,2024-03-05 10:30"))
            {
                cProtocol protocol = Open(panel);
                // A wrong password is refused with NOLOGIN, not a link error. The panel holds no
                // time zones, so position 0 has no record, and with one seeded history line,
                // position 1 is past the end.
                Assert.Equal(ErrorCode.PROT_STAT_NOLOGIN, protocol.Login(Login("wrong"), new LOGINRESPONSE()));
                Assert.Equal(ErrorCode.PROT_STAT_NOREC, protocol.GetTZ(0, new TIMEZONE()));
                Assert.Equal(ErrorCode.PROT_STAT_NOREC, protocol.GetHistRec(1, new HISTORY()));

                SYSREC sysrec = new SYSREC();
                // num_users of 2 lets exactly two tokens in; after the loop token.id is 3, and
                // that third add is refused with DB_FULL.
                sysrec.num_users = 2;
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.SetSysInfo(sysrec));
                TOKEN token = new TOKEN();
                for (token.id = 1; token.id <= 2; token.id++)
                {
                    Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.AddRawToken(token));
                }
                Assert.Equal(ErrorCode.PROT_STAT_DB_FULL, protocol.AddRawToken(token));

                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ReflashEntry(new REFLASH_ENTRY()));
                REFLASH_CODE block = new REFLASH_CODE();
                block.data = new byte[] { 1, 2, 3 };
                Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.ReflashCode(block));
                REFLASH_EXEC exec = new REFLASH_EXEC();
                // The written block sums to 1 + 2 + 3 = 6, so a checksum of 7 is refused as
                // invalid data.
                exec.image_checksum = 7;
                Assert.Equal(ErrorCode.PROT_STAT_INVDATA, protocol.ReflashExec(exec));
            }
        }

        [Fact]
        public void PingsKeepGoingBetweenCommandsUntilDisabled()
        {
            using (PanelStandIn panel = new PanelStandIn())
            {
                cProtocol protocol = Open(panel);
                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.PingEnable());
                ushort count;
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(ErrorCode.PROT_STAT_SUCCESS, protocol.GetHistCount(out count));
                    Thread.Sleep(1600);
                }
                Assert.InRange(panel.Count("cmd 0x21 status 0"), 2, 6);

                Assert.Equal(ErrorCode.PROT_SUCCESS, protocol.PingDisable());
                // Takes the count right after disabling; no new ping line may appear during the
                // next 2.5 s.
                int pings = panel.Count("cmd 0x21 status 0");
                Thread.Sleep(2500);
                Assert.Equal(pings, panel.Count("cmd 0x21 status 0"));
            }
        }
    }
}
