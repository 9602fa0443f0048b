using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;

namespace IMAlertsStudio
    {
    /// <summary>
    /// Resolves one alert target to its recipients. Results come back as an int code plus an out
    /// list that stays null unless a user is found or a group lookup fills it.
    /// </summary>
    public static class CSingleTarget
        {
        #region logging
        /// <summary>
        /// The function name is accepted but never passed on, so every entry is logged under
        /// "SingleTarget" alone.
        /// </summary>
        static void vLog( CTrace.eType iType, string strFunction, string strDescription )
            {
            CTrace.vLogMaster( iType, "SingleTarget", null, strDescription );
            }
        #endregion logging

        /// <summary>
        /// Escapes a value so it can be placed inside an LDAP search filter.
        /// </summary>
        /// <param name="strValue">The raw value.</param>
        /// <returns>The escaped value.</returns>
        static string strEscapeLdapFilter( string strValue )
            {
            if ( strValue == null )
                return null;
            StringBuilder sb = new StringBuilder( strValue.Length );
            foreach ( char c in strValue )
                {
                switch ( c )
                    {
                    case '\\': sb.Append( "\\5c" ); break;
                    case '*': sb.Append( "\\2a" ); break;
                    case '(': sb.Append( "\\28" ); break;
                    case ')': sb.Append( "\\29" ); break;
                    case '\0': sb.Append( "\\00" ); break;
                    default: sb.Append( c ); break;
                    }
                }
            return sb.ToString( );
            }

        /// <summary>
        /// Looks for a single target recipient in the AD.
        /// </summary>
        /// <param name="strIdentity">The identity of the recipient we need to look up.</param>
        /// <param name="strFilter">The LDAP filter used for the search.</param>
        /// <param name="aRecipients">Will be a list of recipients. Basically, it will be a single recipient, or all the recipients if it's a distribution list.</param>
        /// <returns>0 if successfull.</returns>
        public static int hrGetSingleRecipientWithFilter( string strIdentity, string strFilter, out List<CRecipient> aRecipients )
            {
            int err = 0;
            const string strFunc = "hrGetSingleRecipientWithFilter";

            aRecipients = null;
            try
                {
                vLog( CTrace.eType.Variable, strFunc, "Identity: " + strIdentity );
                vLog( CTrace.eType.Variable, strFunc, "  Filter: " + strFilter );
                using ( DirectorySearcher dirSearcher = new DirectorySearcher( CActiveDirectory._deExRoot, strFilter ) )
                    {
                    // A page size makes the searcher fetch results in pages, so a filter that
                    // matches many objects is not cut off at the server's size limit.
                    dirSearcher.PageSize = 1000;

                    dirSearcher.PropertiesToLoad.Clear( );
                    dirSearcher.PropertiesToLoad.Add( "msRTCSIP-PrimaryUserAddress" );
                    dirSearcher.PropertiesToLoad.Add( "distinguishedName" );
                    dirSearcher.PropertiesToLoad.Add( "displayName" );
                    dirSearcher.PropertiesToLoad.Add( "samAccountName" );
                    dirSearcher.PropertiesToLoad.Add( "samAccountType" );

                    // The collection is never disposed, so its unmanaged resources are only
                    // released by the finalizer.
                    SearchResultCollection results = dirSearcher.FindAll( );

                    // -2 means the searcher returned no collection at all, -1 means it returned
                    // an empty one, and -3 means more than one object matched.
                    if ( results == null )
                        {
                        vLog( CTrace.eType.Information, strFunc, " No account found. (null)" );
                        err = -2;
                        goto hell;
                        }
                    if ( results.Count == 0 )
                        {
                        vLog( CTrace.eType.Information, strFunc, " No account found. (0)" );
                        err = -1;
                        goto hell;
                        }
                    if ( results.Count > 1 )
                        {
                        vLog( CTrace.eType.Information, strFunc, " More than 1 account found. (" + results.Count + ")" );
                        err = -3;
                        goto hell;
                        }

                    foreach ( SearchResult result in results )
                        {
                        CRecipient r = new CRecipient(
                            CActiveDirectory.strGetAdProperty( result, "distinguishedName" ),
                            CActiveDirectory.strGetAdProperty( result, "samAccountName" ),
                            CActiveDirectory.strGetAdProperty( result, "displayName" ),

                            CActiveDirectory.strGetAdProperty( result, "msRTCSIP-PrimaryUserAddress" )
                            );

                        vLog( CTrace.eType.Information, strFunc, "             DN: " + r._strDn );
                        vLog( CTrace.eType.Information, strFunc, "    DisplayName: " + r._strDisplayName );
                        vLog( CTrace.eType.Information, strFunc, " SamAccountName: " + r._strSamAccountName );
                        vLog( CTrace.eType.Information, strFunc, "            Uri: " + r._strUri );

                        // Only samAccountType 0x30000000 takes the single-user path. Any other
                        // type is expanded as a group through its distinguished name. Parse throws
                        // if the attribute is missing, and the catch below then turns that into
                        // 500.
                        if ( 0x30000000 == UInt64.Parse( result.Properties[ "samAccountType" ][ 0 ].ToString( ) ) )
                            {
                            // USER
                            aRecipients = new List<CRecipient>( 1 );
                            aRecipients.Add( r );
                            }
                        else
                            {
                            // GROUP
                            string strDn = CActiveDirectory.strGetAdProperty( result, "distinguishedName" );
                            err = CActiveDirectory.hrLookupDnMembers( strDn, out aRecipients );
                            }
                        }
                    }
                }
            catch ( Exception ex )
                {
                // 500 is the code for any exception thrown during the search or expansion.
                err = 500;
                vLog( CTrace.eType.Exception, strFunc, "Failed to lookup single recipient with domain. Exception. More information: " + ex.Message );
                }
        // Every exit, including the early gotos, passes through here so the outcome is always
        // logged.
        hell:
            vLog( CTrace.eType.FunctionExit, strFunc, "Outcome: " + err );
            return err;
            }

        /// <summary>
        /// Attempts to resolve a recipient from a target. Accepts mail, displayName, samAccountName or distinguishedName
        /// </summary>
        /// <param name="strTarget">The target, if it's an acceptable value.</param>
        /// <param name="aRecipients">The array of recipients that were found.</param>
        /// <returns>0 is success.</returns>
        public static int hrGetSingleTarget( string strTarget, out List<CRecipient> aRecipients )
            {
            int err = 0;
            aRecipients = null;
            try
                {
                vLog( CTrace.eType.Information, null, "Target: " + strTarget );

                // The escaped form goes only into the filters. The raw target is still used for
                // the prefix tests and for the directory path.
                string strEscaped = strEscapeLdapFilter( strTarget );

                // A null target throws here, and the catch below returns 500 with a null list.
                if ( strTarget.Contains( '@' ) )
                    {
                    err = hrGetSingleRecipientWithFilter( strTarget, "(|(mail=" + strEscaped + ")(msRTCSIP-PrimaryUserAddress=" + strEscaped + "))", out aRecipients );
                    }
                else
                if ( ( strTarget.Length > 8 ) && ( ( strTarget.Substring( 0, 3 ).ToLower( ) == "/o=" ) || ( strTarget.Substring( 0, 8 ).ToLower( ) == "x500:/o=" ) ) )
                    err = hrGetSingleRecipientWithFilter( strTarget, "(legacyExchangeDn=" + strEscaped + ")", out aRecipients );
                else
                if ( ( strTarget.Length > 8 ) && ( ( strTarget.Substring( 0, 3 ).ToLower( ) == "cn=" ) || strTarget.ToLower( ).StartsWith( "ldap://cn=" ) ) )
                    {
                    string strAdPath = strTarget;
                    vLog( CTrace.eType.Information, null, "AdPath: " + strAdPath );

                    if ( strAdPath.Substring( 0, 7 ).ToLower( ) != "ldap://" )
                        {
                        strAdPath = "LDAP://" + strTarget;
                        }
                    vLog( CTrace.eType.Information, null, "AdPath: " + strAdPath );
                    // The DN is bound directly with no searcher, so samAccountType is never
                    // checked. A group given by DN is returned as a single recipient and is not
                    // expanded.
                    DirectoryEntry result = new DirectoryEntry( strAdPath );
                    CRecipient r = new CRecipient( CActiveDirectory.strGetAdProperty( result, "distinguishedName" ), CActiveDirectory.strGetAdProperty( result, "samAccountName" ), CActiveDirectory.strGetAdProperty( result, "displayName" ), CActiveDirectory.strGetAdProperty( result, "msRTCSIP-PrimaryUserAddress" ) );
                    result.Dispose( );
                    aRecipients = new List<CRecipient>( 1 );
                    aRecipients.Add( r );
                    }
                else
                    {
                    vLog( CTrace.eType.Information, null, "Other" );
                    err = hrGetSingleRecipientWithFilter( strTarget, "(|(displayName=" + strEscaped + ")(samAccountname=" + strEscaped + "))", out aRecipients );
                    }
                }
            catch ( Exception ex )
                {
                // 500 is the code for any exception, as in hrGetSingleRecipientWithFilter.
                err = 500;
                vLog( CTrace.eType.Exception, null, "Exception " + ex );
                }
            return err;
            }
        }
    }
