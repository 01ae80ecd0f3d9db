/*
 * Stores a holiday entry as a type byte, a day count and a cDbDate. The constructor allocates
 * Date, so it prints as 00/00/1900 until it is set.
 */
namespace Pelratec.BasisTransport
{
    using System;

    // *****************************************************
    public class cDbHolidayRecord
    {
        public Byte Type;
        public Int16 NumDays;
        public cDbDate Date;


        public cDbHolidayRecord()
        {
            Type = 0;
            NumDays = 0;
            Date = new cDbDate();
        }


        // *****************************************************
        public override string ToString()
        {
            return string.Format("cDbHolidayRecord: Type={0}, NumDays={1}, Date={2}",
                Type, NumDays, Date);

        }
    }
}
