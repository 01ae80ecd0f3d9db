/*
 * Links a reader to a card format through FormatId and loads the matching CARD_FORMAT rows into
 * cDbCardFormatRecord objects. Two overloads do the same work, one over a SQL Server Compact
 * connection and one over VistaDB; only the command and reader types differ. FormatId must be set
 * before either call because it is written into the WHERE clause, and the returned list is empty
 * when no row matches.
 */
namespace Pelratec.BasisTransport
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Data.SqlServerCe;
    using VistaDB.Provider;

    // *****************************************************
    public class cDbReaderFormatRecord
    {
        public int SysReaderId;
        public Int16 FormatId;


        public cDbReaderFormatRecord()
        {
            SysReaderId = 0;
            FormatId = 0;
        }


        // *****************************************************
        public List<cDbCardFormatRecord> GetCardFormatsFromReaderFormats(SqlCeConnection Connection)
        {
            Trace.WriteLine("cDbReaderFormatRecord.GetCardFormatsFromReaderFormats()");

            List<cDbCardFormatRecord> Formats = new List<cDbCardFormatRecord>();

            // FormatId is numeric, so string.Format writes it straight into the query text; with
            // FormatId 7 the query ends in FORMAT_ID = 7.
            string sqlStr = string.Format(" SELECT " +
                " *" +
                " FROM " +
                " CARD_FORMAT" +
                " WHERE " +
                " FORMAT_ID = {0}",
                FormatId);
            SqlCeCommand Command = new SqlCeCommand(sqlStr, Connection);
            SqlCeDataReader reader = Command.ExecuteReader();

            while ( reader.Read() )
            {
                cDbCardFormatRecord theFormat = new cDbCardFormatRecord();
                // Columns are read by position because the query uses SELECT *, so the table's
                // column order must match this sequence and each getter expects the matching type;
                // FacilityCode is the only 32-bit column.
                theFormat.FormatId = reader.GetInt16(0);
                theFormat.FormatType = reader.GetByte(1);
                theFormat.Length = reader.GetByte(2);
                theFormat.FacilityCode = reader.GetInt32(3);
                theFormat.CardNumberLocation = reader.GetByte(4);
                theFormat.CardNumberLength = reader.GetByte(5);
                theFormat.FacilityCodeLocation = reader.GetByte(6);
                theFormat.FacilityCodeLength = reader.GetByte(7);
                theFormat.IssueCodeLocation = reader.GetByte(8);
                theFormat.IssueCodeLength = reader.GetByte(9);
                theFormat.NumEvenBits = reader.GetByte(10);
                theFormat.NumOddBits = reader.GetByte(11);
                theFormat.CardFormatFlags = reader.GetByte(12);

                Formats.Add(theFormat);
                Trace.WriteLine(string.Format("DB> {0}", theFormat));
            }
            // The reader is closed after every row has been read and before the list is returned.
            reader.Close();
            return Formats;
        }



        // *****************************************************
        public List<cDbCardFormatRecord> GetCardFormatsFromReaderFormats(VistaDBConnection Connection)
        {
            Trace.WriteLine("cDbReaderFormatRecord.GetCardFormatsFromReaderFormats()");

            List<cDbCardFormatRecord> Formats = new List<cDbCardFormatRecord>();

            string sqlStr = string.Format(" SELECT " +
                " *" +
                " FROM " +
                " CARD_FORMAT" +
                " WHERE " +
                " FORMAT_ID = {0}",
                FormatId);
            VistaDBCommand Command = new VistaDBCommand(sqlStr, Connection);
            VistaDBDataReader reader = Command.ExecuteReader();

            while (reader.Read())
            {
                cDbCardFormatRecord theFormat = new cDbCardFormatRecord();
                theFormat.FormatId = reader.GetInt16(0);
                theFormat.FormatType = reader.GetByte(1);
                theFormat.Length = reader.GetByte(2);
                theFormat.FacilityCode = reader.GetInt32(3);
                theFormat.CardNumberLocation = reader.GetByte(4);
                theFormat.CardNumberLength = reader.GetByte(5);
                theFormat.FacilityCodeLocation = reader.GetByte(6);
                theFormat.FacilityCodeLength = reader.GetByte(7);
                theFormat.IssueCodeLocation = reader.GetByte(8);
                theFormat.IssueCodeLength = reader.GetByte(9);
                theFormat.NumEvenBits = reader.GetByte(10);
                theFormat.NumOddBits = reader.GetByte(11);
                theFormat.CardFormatFlags = reader.GetByte(12);

                Formats.Add(theFormat);
                Trace.WriteLine(string.Format("DB> {0}", theFormat));
            }
            reader.Close();
            return Formats;
        }


        // *****************************************************
        public override string ToString()
        {
            // Prints only the two key fields, on one line.
            return
                string.Format("SysReaderId={0}, FormatId={1}", SysReaderId, FormatId);
        }
    }
}
