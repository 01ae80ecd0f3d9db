/*
 * Ties a reader, by SysReaderId, to a time zone id, with a start mode byte and an end mode byte.
 * All four fields start at zero, and ToString prints them on one line.
 */
namespace Pelratec.BasisTransport
{
    using System;

    // *****************************************************
    public class cDbReaderModeRecord
    {
        public int SysReaderId;
        public int TimezoneId;
        public Byte StartMode;
        public Byte EndMode;

        public cDbReaderModeRecord()
        {
            SysReaderId = 0;
            TimezoneId = 0;
            StartMode = EndMode = 0;
        }


        // *****************************************************
        public override string ToString()
        {
            return
                string.Format("cDbReaderModeRecord: SysReaderId={0}, TimezoneId={1}, StartMode={2}, EndMode={3}",
                    SysReaderId, TimezoneId, StartMode, EndMode);
        }
    }
}
