/*
 * Pairs a standard and a daylight cDbDateTime with a bias for each. The constructor allocates both
 * date-time objects so neither starts null, and ToString prints all four values on one line
 * through cDbDateTime.ToString.
 */
namespace Pelratec.BasisTransport
{
    // *****************************************************
    public class cDbDSTValueRecord
    {
        public cDbDateTime Std;
        public cDbDateTime Daylight;
        public int StdBias;
        public int DaylightBias;

        public cDbDSTValueRecord()
        {
            Std = new cDbDateTime();
            Daylight = new cDbDateTime();
            StdBias = DaylightBias = 0;
        }


        // *****************************************************
        public override string ToString()
        {
            return string.Format("cDbDSTValueRecord: Std={0}, Daylight={1}, StdBias={2}, DaylightBias={3}",
               Std, Daylight, StdBias, DaylightBias);
        }
    }
}
