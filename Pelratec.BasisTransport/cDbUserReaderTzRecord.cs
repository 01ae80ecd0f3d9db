/*
 * Associates a card number with a reader and a time zone through three integer ids. All three
 * start at zero, and ToString prints them on one line.
 */
namespace Pelratec.BasisTransport
{
    // *****************************************************
    public class cDbUserReaderTzRecord
    {
        public int CardNumber;
        public int SysReaderId;
        public int TimezoneId;

        public cDbUserReaderTzRecord()
        {
            CardNumber = 0;
            SysReaderId = 0;
            TimezoneId = 0;
        }


        // *****************************************************
        public override string ToString()
        {
            return
                string.Format("cDbUserReaderTzRecord: CardNumber={0}, SysReaderId={1}, TimezoneId={2}",
                    CardNumber, SysReaderId, TimezoneId);
        }
    }
}
