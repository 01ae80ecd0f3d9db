/*
 * Defines compact date and time holders and the records built from them. cDbDate keeps month, day
 * and year as bytes, with the year stored as an offset from 1900; cDbTime keeps hour and minute;
 * cDbDateTime joins the two and converts to and from System.DateTime. cDbTzInterval and
 * cDbTimeZoneRecord describe a time window with two byte masks, and cDbHistoryRecord carries an
 * event stamped with a cDbDateTime. Each constructor allocates its nested objects, so no field
 * starts null.
 */
namespace Pelratec.BasisTransport
{
    using System;

    // *****************************************************
    public class cDbDate
    {
        public Byte Month;
        public Byte Day;
        public Byte Year;

        // *****************************************************
        public cDbDate()
        {
            this.Month = this.Day = this.Year = 0;
        }


        // *****************************************************
        public void Set(DateTime dt)
        {
            this.Month = (byte)dt.Month;
            this.Day = (byte)dt.Day;
            // The year is kept as its distance from 1900 in one byte, so 2024 is stored as 124;
            // only the years 1900 through 2155 fit in the byte.
            this.Year = (byte)(dt.Year - 1900);
        }


        // *****************************************************
        public override string ToString()
        {
            // Adds 1900 back for display, so Month 3, Day 9 and Year 124 print as 03/09/2024, and
            // a fresh record prints 00/00/1900.
            string str =
                string.Format("{0:D2}/{1:D2}/{2:D4}", 
                    this.Month, this.Day, this.Year + 1900);

            return str;
        }
    }



    // *****************************************************
    public class cDbTime
    {
        public byte Hour;
        public byte Minutes;

        public cDbTime()
        {
            this.Minutes = this.Hour = 0;
        }



        // *****************************************************
        public void Set(DateTime dt)
        {
            // Seconds and any smaller parts of the DateTime are dropped.
            this.Hour = (byte)dt.Hour;
            this.Minutes = (byte)dt.Minute;
        }


        // *****************************************************
        public override string ToString()
        {
            string str =
                string.Format("{0:D2}:{1:D2}", 
                    this.Hour, this.Minutes);
            return str;
        }
    }



    // *****************************************************
    public class cDbDateTime
    {
        public cDbDate Date;
        public cDbTime Time;
        public cDbDateTime()
        {
            this.Date = new cDbDate();
            this.Time = new cDbTime();
        }


        // *****************************************************
        public void Set(DateTime dt)
        {
            // Both parts come from the same DateTime, so the date and the time stay in step.
            this.Date.Set(dt);
            this.Time.Set(dt);
        }


        // *****************************************************
        public DateTime ToDateTime()
        {
            // This is the fallback result. If the stored bytes do not form a valid date, as in the
            // fresh all-zero state with month 0, the DateTime constructor throws, the empty catch
            // absorbs it, and 2000-01-01 00:00 is returned.
            DateTime dt = new DateTime(2000,1,1,0,0,0);
            try
            {
                dt = new DateTime(this.Date.Year + 1900, this.Date.Month, this.Date.Day, 
                this.Time.Hour, this.Time.Minutes, 0);
            }
            catch
            {
            }

            return dt;
        }



        // *****************************************************
        public override string ToString()
        {
            // Formats through ToDateTime with the current culture's default DateTime pattern, so
            // an invalid stored value prints as the 2000-01-01 fallback.
            return string.Format("{0}", ToDateTime());
        }
    }

    // *****************************************************
    public class cDbTzInterval
    {
        public cDbTime Start;
        public cDbTime End;
        public byte DaysOfWeek;
        public byte HolidayTypes;

        public cDbTzInterval()
        {
            Start = new cDbTime();
            End = new cDbTime();
            DaysOfWeek = HolidayTypes = 0;
        }


        // *****************************************************
        public override string ToString()
        {
            return 
                string.Format("cDbTzInterval: Start={0}, End={1}, DaysOfWeek={2}, HolidayTypes={3}",
                    Start, End, DaysOfWeek, HolidayTypes);
        }
    }

    // *****************************************************
    public class cDbTimeZoneRecord
    {
        public int TimeZoneId;
        public cDbTzInterval Interval;


        public cDbTimeZoneRecord()
        {
            TimeZoneId = 0;
            Interval = new cDbTzInterval();
        }


        // *****************************************************
        public override string ToString()
        {
            return string.Format("cDbTimeZoneRecord: TimeZoneId={0}, Interval=({1})",
                TimeZoneId, Interval);
        }
    }

    // *****************************************************
    public class cDbHistoryRecord
    {
        public Int32 PanelId;
        public Int16 ReaderId;
        public Int16 EventId;
        public Int32 CardNumber;
        public Byte IssueCode;
        public cDbDateTime DateTime;

        public cDbHistoryRecord()
        {
            PanelId = 0;
            ReaderId = 0;
            EventId = 0;
            CardNumber = 0;
            IssueCode = 0;
            DateTime = new cDbDateTime();
        }


        // *****************************************************
        public override string ToString()
        {
            return
                string.Format("cDbHistoryRecord: PanelId={0}, ReaderId={1}, EventId={2}, CardNumber={3}, IssueCode={4}, DateTime={5}",
                PanelId, ReaderId, EventId, CardNumber, IssueCode, DateTime);
        }
    }
}
