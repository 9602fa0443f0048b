/*
 * Collects recipients into a DataTable with four string columns, one row per added recipient;
 * callers read the rows through GetRecipientsTable.
 */
using System;
using System.Data;

namespace IMAlertsStudio
    {
    public class CRecipients
	    {
        DataTable dtRecipients;

        public CRecipients( )
            {
            dtRecipients = new DataTable( );
            dtRecipients.Columns.Add( new DataColumn( "DN", typeof( System.String ) ) );
            dtRecipients.Columns.Add( new DataColumn( "Uri", typeof( System.String ) ) );
            dtRecipients.Columns.Add( new DataColumn( "SamAccountName", typeof( System.String ) ) );
            dtRecipients.Columns.Add( new DataColumn( "DisplayName", typeof( System.String ) ) );
            }

        public void Add( CRecipient r )
            {
            // Values are matched to columns by position, so this order must follow the
            // constructor's column order; the domain is not stored.
            dtRecipients.Rows.Add( r._strDn, r._strUri, r._strSamAccountName, r._strDisplayName );
            }

        public DataTable GetRecipientsTable( )
            {
            // Returns the same table instance, so rows from later Add calls appear in it.
            return dtRecipients;
            }
	    }
    }
