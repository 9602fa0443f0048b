/*
 * Looks up Active Directory data for the alerts program: the default SIP domain, a default sender
 * account, Exchange database and server DNs, the recipients homed on an Exchange server, mailbox
 * database or RTC pool, and the expanded members of a group. hrGetImAdExConfigContainer builds the
 * shared static DirectoryEntry roots from RootDSE, and the searches under the IM and Exchange
 * roots read those fields, so it has to run before them; hrLookupDnMembers sets _deRoot the same
 * way. Group expansion runs hrLookupMembers and hrGetMember in mutual recursion, gathering users
 * into the static aMemberList and visited groups into a list passed by reference. Failures are
 * logged through CTrace and reported as int codes or null outputs rather than thrown, except where
 * noted below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows.Forms;

using System.Net;
using System.DirectoryServices;
using System.Security.Principal;


namespace IMAlertsStudio
{
    /// <summary>
    /// Static only: every field is process-wide state, so all callers share the same roots, the
    /// domain cache and the member accumulator.
    /// </summary>
    public static class CActiveDirectory
    {
        /// <summary>
        /// Domain-root entry for IM lookups, built once by hrGetImAdExConfigContainer and reused
        /// while it is non-null.
        /// </summary>
        public static DirectoryEntry _deImRoot = null;
        /// <summary>
        /// Configuration container searched for the default SIP domain and used as the base path in
        /// hrGetValidatedRtcPoolDn; when the first choice cannot be read, it is replaced by the RTC
        /// Service container under CN=System.
        /// </summary>
        public static DirectoryEntry _deImRootConfig = null;

        /// <summary>
        /// Domain-root search base for the mailbox and pool recipient searches.
        /// </summary>
        public static DirectoryEntry _deExRoot = null;
        /// <summary>
        /// CN=Configuration entry searched for Exchange database and server objects.
        /// </summary>
        public static DirectoryEntry _deExRootConfig = null;

        /// <summary>
        /// Domain root for the SIP address search in hrGetDefaultFromAccount; hrLookupDnMembers
        /// sets it from RootDSE when it is still null.
        /// </summary>
        public static DirectoryEntry _deRoot = null;

        /// <summary>
        /// Gathers users found while expanding a group, keyed by lower-cased SIP URI, so a user
        /// reached through several groups appears once; hrLookupDnMembers copies it out and clears
        /// it after each expansion.
        /// </summary>
        public static Dictionary<string, CRecipient> aMemberList = new Dictionary<string, CRecipient>();

        /// <summary>
        /// Cache for strGetDomainFromDN: maps the lower-cased DN suffix that starts at the first
        /// "dc=" to the domain name resolved for it, so later DNs in the same domain skip the bind
        /// and SID translation.
        /// </summary>
        public static Dictionary<string, string> aDomains = new Dictionary<string, string>();


        /// <summary>
        /// Sends every message of this class to CTrace.vLogMaster under the tag "AD", with the
        /// given type and description.
        /// </summary>
        private static void vLog(CTrace.eType iType, string strFunction, string strDescription)
        {
            CTrace.vLogMaster(iType, "AD",
                null,
                strDescription);
        }

        /// <summary>
        /// Escapes the characters that have meaning inside an LDAP filter value (RFC 4515) as a
        /// backslash plus two hex digits, so they match literally instead of acting as wildcards or
        /// grouping; for example "a*b(c)" becomes "a\2ab\28c\29". Null comes back as null.
        /// </summary>
        private static string strEscapeLdapFilterValue(string strValue)
        {
            if (strValue == null)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (char c in strValue)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    // All other characters, including non-ASCII ones, pass through unchanged.
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the domain part of the account name that the object's objectSid translates to,
        /// or null on any failure. Example: "CN=User1,OU=Staff,DC=example,DC=com" uses
        /// "dc=example,dc=com" as the cache key; on a miss the object is bound, its SID translates
        /// to something like "EXAMPLE\User1", and "EXAMPLE" is cached and returned.
        /// </summary>
        public static string strGetDomainFromDN(string strDn)
        {
            string strDomain = null;
            try
            {
                string strDnLower = strDn.ToLower(); 
                // A DN without "dc=" makes IndexOf return -1, so Substring throws and the catch
                // returns null. Because the key is lower-cased, DNs differing only in case share
                // one cache entry.
                string strLookup = strDnLower.Substring(strDnLower.IndexOf("dc="));
                if (aDomains.ContainsKey(strLookup))
                    return aDomains[strLookup];
                else
                {
                    if (!strDnLower.StartsWith("ldap://"))
                    {
                        strDnLower = "LDAP://" + strDn;
                    }
                    DirectoryEntry entry = new DirectoryEntry(strDnLower);
                    // Throws when the object cannot be bound or has no objectsid value; the catch
                    // then returns null and nothing is cached.
                    byte[] sidBytes = (byte[])entry.
                        Properties["objectsid"][0];
                    SecurityIdentifier sid = new SecurityIdentifier(sidBytes, 0);
                    NTAccount nt = (NTAccount)sid.Translate(typeof(NTAccount));
                    string str = nt.ToString();
                    string[] sArray = str.Split('\\');
                    strDomain = sArray[0];

                    // Add cannot collide here, since the key was checked as absent just above in
                    // the same call.
                    aDomains.Add(strLookup, strDomain);
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Exception, "strGetDomainFromDN", "Exception. " + e);
            }
            return strDomain;
        }
        
        /// <summary>
        /// Tests whether an entry can be bound and read: touching objectClass forces the bind, and
        /// any exception leaves bExists false and returns 500. The callers in this class test
        /// bExists and ignore the code.
        /// </summary>
        private static int hrExistsDe(DirectoryEntry de, out bool bExists)
        {
            int hr = 0;
            bExists = false;
            try
            {
                string strObjectClass = de.Properties["objectClass"].Value.ToString();
                bExists = true;
            }
            catch (System.Exception)
            {
                hr = 500;
            }
            return hr;

        }

        /// <summary>
        /// Creates the IM and Exchange root and configuration entries from the current domain's
        /// defaultNamingContext, each pair only while its root is still null, so repeated calls
        /// keep the first entries. Returns 0, or 500 when reading RootDSE or a later step throws.
        /// </summary>
        public static int hrGetImAdExConfigContainer()
        {
            string strFunction = "hrGetImAdExConfigContainer";

            int hr = 0;

            NetworkCredential networkCredentialIM = null;
            NetworkCredential networkCredentialEx = null;

            try
            {
                // RootDSE is read with the current Windows credentials to get the default naming
                // context, for example "DC=example,DC=com", on which every path below is built.
                DirectoryEntry deRootDse = new DirectoryEntry("LDAP://RootDSE");
                string strDefaultRootDN = deRootDse.Properties["defaultNamingContext"][0].ToString();
                vLog(CTrace.eType.Information, strFunction, 
                    " RootDN: " + strDefaultRootDN);

                if (_deImRoot == null)
                {
                    if (networkCredentialIM != null)
                    {
                        vLog(CTrace.eType.Information, strFunction,
                            "IMCredential is not null.");
                            vLog(CTrace.eType.Information, strFunction,
                            "   IMAccount Login: " + networkCredentialIM.UserName);
                            vLog(CTrace.eType.Information, strFunction,
                            "IMAccount Password: ********");
                        _deImRoot = new DirectoryEntry(
                            "LDAP://" + strDefaultRootDN,
                            networkCredentialIM.UserName, networkCredentialIM.Password);

                        _deImRootConfig = new DirectoryEntry(
                            "LDAP://CN=RTC Service,CN=Services,CN=Configuration," + strDefaultRootDN,
                            networkCredentialIM.UserName, networkCredentialIM.Password);

                        bool bExists;
                        hrExistsDe(_deImRootConfig, out bExists);
                        if (!bExists)
                        {
                            vLog(CTrace.eType.Information, strFunction,
                                "IM Configuration is not in AD's Configuration container");
                            _deImRootConfig = new DirectoryEntry(
                            "LDAP://CN=RTC Service,CN=Microsoft,CN=System," + strDefaultRootDN,
                            networkCredentialIM.UserName, networkCredentialIM.Password);
                            hrExistsDe(_deImRootConfig, out bExists);
                        }
                    }
                    else
                    {
                        // With no explicit credentials, IM lookups run as the current Windows
                        // user; CN=Configuration is tried first, and if it cannot be read, the RTC
                        // Service container under CN=System in the domain root is used instead.
                        vLog(CTrace.eType.Information, strFunction,
                            "Using default account credentials for IM Server Directory Lookups.");
                        _deImRoot = new DirectoryEntry(
                            "LDAP://" + strDefaultRootDN);

                        _deImRootConfig = new DirectoryEntry(
                            "LDAP://CN=Configuration," + strDefaultRootDN);

                        bool bExists;
                        hrExistsDe(_deImRootConfig, out bExists);
                        if (!bExists)
                        {
                            _deImRootConfig = new DirectoryEntry(
                            "LDAP://CN=RTC Service,CN=Microsoft,CN=System," + strDefaultRootDN);
                            hrExistsDe(_deImRootConfig, out bExists);
                        }
                    }
                }

                // The Exchange pair is checked separately from the IM pair, so each pair is
                // created on the first call that finds its root null.
                if (_deExRoot == null)
                {
                    if (networkCredentialEx != null)
                    {
                        vLog(CTrace.eType.Information, strFunction,
                            "ExchangeAccountCrential is not null.");
                            vLog(CTrace.eType.Information, strFunction,
                            "   ExAccount Login: " + networkCredentialEx.UserName);
                            vLog(CTrace.eType.Information, strFunction,
                            "ExAccount Password: ********");
                        _deExRoot = new DirectoryEntry(
                            "LDAP://" + strDefaultRootDN,
                            networkCredentialEx.UserName, networkCredentialEx.Password);
                        _deExRootConfig = new DirectoryEntry(
                            "LDAP://CN=Configuration," + strDefaultRootDN,
                            networkCredentialEx.UserName, networkCredentialEx.Password);
                    }
                    else
                    {
                        // Exchange searches use the domain root for recipients and
                        // CN=Configuration for databases and servers, both under the current
                        // Windows credentials.
                        _deExRoot = new DirectoryEntry(
                            "LDAP://" + strDefaultRootDN);
                        _deExRootConfig = new DirectoryEntry(
                            "LDAP://CN=Configuration," + strDefaultRootDN);
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, strFunction,
                    " Exception. More information: " + e.Message);
                hr = 500;
            }


            return hr;
        }


        /// <summary>
        /// Searches the IM configuration container for the msRTCSIP-Domain object flagged as
        /// default and returns its msRTCSIP-DomainName in strDomain. The return code is 0 in every
        /// case; a missing object, an empty attribute or an exception all leave strDomain null,
        /// which is the only sign of failure. Needs _deImRootConfig from
        /// hrGetImAdExConfigContainer.
        /// </summary>
        public static int hrGetDefaultSipDomain(out string strDomain)
        {
            int hr = 0;
            strDomain = null;

            try
            {
                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deImRootConfig,
                            "(&(msRTCSIP-Default=TRUE)(objectClass=msRTCSIP-Domain))"
                     ))
                {
                    vLog(CTrace.eType.Information, "hrGetDefaultSipDomain", " About to perform lookup of SIP Domain.");
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("msRTCSIP-DomainName");
                    // FindOne returns the first match or null; when several domains carry the
                    // default flag, the server decides which one comes first.
                    SearchResult result = searcher.FindOne();
                    vLog(CTrace.eType.Information, "hrGetDefaultSipDomain", " Perform lookup of SIP Domain - done.");
                    if (result != null)
                    {
                        int cnAccount = result.Properties["msRTCSIP-DomainName"].Count;
                        vLog(CTrace.eType.Information, "hrGetDefaultSipDomain", " Number of properties: " + cnAccount);

                        if (cnAccount > 0)
                        {
                            // Only the first value is taken when the attribute holds more than
                            // one.
                            strDomain = result.Properties["msRTCSIP-DomainName"][0].ToString();
                            vLog(CTrace.eType.Information, "hrGetDefaultSipDomain", " SipDomain: " + strDomain);
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, "hrGetDefaultSipDomain", " Failed to perform AD lookup of default SIP domain. Exception. More information: " + e.Message);
            }
            return hr;


        }

        /// <summary>
        /// Checks whether an object under _deRoot has the given SIP address as
        /// msRTCSIP-PrimaryUserAddress. Returns 0 with bFound true on a match, 501 with bFound
        /// false when nothing matches, and 500 on an exception. The account's samAccountName and
        /// displayName are only logged, not returned.
        /// </summary>
        public static int hrGetDefaultFromAccount(string strSipAddress, out bool bFound)
        {
            int hr = 0;
            bFound = false;

            try
            {
                if (strSipAddress.Substring(0, 4).ToLower() != "sip:")
                {
                    strSipAddress = "sip:" + strSipAddress;
                }

                // The address is escaped before it goes into the filter; the failure log further
                // down shows it unescaped.
                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deRoot,
                            "(msRTCSIP-PrimaryUserAddress=" + strEscapeLdapFilterValue(strSipAddress) + ")"
                     ))
                {
                    vLog(CTrace.eType.BlockEntry, "hrGetDefaultFromAccount", "About to lookup default From account.");
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("samAccountName");
                    searcher.PropertiesToLoad.Add("displayName");
                    SearchResult result = searcher.FindOne();

                    if (result == null)
                    {
                        hr = 501; // HR_DIRECTORY_OBJECT_NOT_FOUND;
                        vLog(CTrace.eType.Failure, "hrGetDefaultFromAccount", 
                            "Fail to lookup default From account. " +
                            "(msRTCSIP-PrimaryUserAddress=" + strSipAddress + ")");
                    }
                    else
                    {
                        bFound = true;

                        string strDisplayName = "";
                        string strSamAccountName = "";
                        int cnSamAccountName = result.Properties["samAccountName"].Count;
                        // Anything other than exactly one value leaves the empty string, so the
                        // log line still prints.
                        if (cnSamAccountName == 1)
                        {
                            strSamAccountName = result.Properties["samAccountName"][0].ToString();
                        }

                        int cnDisplayName = result.Properties["displayName"].Count;
                        if (cnDisplayName == 1)
                        {
                            strDisplayName = result.Properties["displayName"][0].ToString();
                        }

                        vLog(CTrace.eType.OutputVariable, "hrGetDefaultFromAccount", 
                            "Default From account: " + strDisplayName + " [" + strSamAccountName + "]");
                        vLog(CTrace.eType.BlockExit, "hrGetDefaultFromAccount", "Lookup default From account - done.");
                    }

                }

            }
            catch (System.Exception e)
            {
                hr = 500;

                vLog(CTrace.eType.Information, "hrGetDefaultFromAccount", " Failed to perform AD lookup default From account. Exception. More information: " + e.Message);
            }
            return hr;

        }

        /// <summary>
        /// Finds the mailbox database (class msExchPrivateMDB) with the given name under
        /// _deExRootConfig and returns its distinguishedName and legacyExchangeDN.
        /// strExchangeServer is only logged: the filter matches on the database name alone, and
        /// FindOne takes the first match. The code is 0 in every case; each output stays null when
        /// there is no match, when its attribute is empty, or when an exception occurs.
        /// </summary>
        public static int hrGetExchangeDbDn(
            string strExchangeServer, 
            string strDb, 
            out string strDn,
            out string strLegacyDn
            )
        {
            int hr = 0;
            strDn = null;
            strLegacyDn = null;

            vLog(CTrace.eType.FunctionEntry, "hrGetExchangeDbDn", "Entry.");

            try
            {
                vLog(CTrace.eType.Variable, "hrGetExchangeDbDn", "ExchangeServer: " + strExchangeServer);
                vLog(CTrace.eType.Variable, "hrGetExchangeDbDn", "            DB: " + strDb);

                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deExRootConfig,
                            "(&(objectClass=msExchPrivateMDB)(name=" + strEscapeLdapFilterValue(strDb) + "))"
 
                     ))
                {
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    searcher.PropertiesToLoad.Add("legacyExchangeDN");
                    vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " About to perform lookup.");
                    SearchResult result = searcher.FindOne();
                    vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " Perform lookup - done.");
                    if (result != null)
                    {
                        // The two attributes are checked on their own, so one output can be set
                        // while the other stays null.
                        int cnAccount = result.Properties["distinguishedName"].Count;
                        vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " Number of properties: " + cnAccount);

                        if (cnAccount > 0)
                        {
                            strDn = result.Properties["distinguishedName"][0].ToString();
                            vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " DbDistinguishedName: " + strDn);
                        }

                        int cnLegacyDn = result.Properties["legacyExchangeDN"].Count;
                        vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " Number of properties: " + cnLegacyDn);

                        if (cnLegacyDn > 0)
                        {
                            strLegacyDn = result.Properties["legacyExchangeDN"][0].ToString();
                            vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " DbLegacyExchangeDN: " + strLegacyDn);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, "hrGetExchangeDbDn", " Failed to perform AD lookup of Exchange objects. Exception. More information: " + e.Message);
            }
            vLog(CTrace.eType.FunctionExit, "hrGetExchangeDbDn", "Exit. Outcome: " + hr);
            return hr;
        }


        /// <summary>
        /// Same pattern for an Exchange server object (class msExchExchangeServer) found by name
        /// under _deExRootConfig, with the same 0 return and null outputs on a miss or an
        /// exception. hrGetMailboxesOnExchangeServer takes a server legacy DN as its filter value.
        /// </summary>
        public static int hrGetExchangeServerDn(
            string strExchangeServerName,
            out string strDn,
            out string strLegacyDn
            )
        {
            int hr = 0;
            strDn = null;
            strLegacyDn = null;

            try
            {
                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deExRootConfig,
                            "(&(objectClass=msExchExchangeServer)(name=" + strEscapeLdapFilterValue(strExchangeServerName) + "))"

                     ))
                {
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    searcher.PropertiesToLoad.Add("legacyExchangeDN");
                    SearchResult result = searcher.FindOne();
                    if (result != null)
                    {
                        int cnAccount = result.Properties["distinguishedName"].Count;
                        vLog(CTrace.eType.Information, "hrGetExchangeServerDn", " Number of properties: " + cnAccount);

                        if (cnAccount > 0)
                        {
                            strDn = result.Properties["distinguishedName"][0].ToString();
                            vLog(CTrace.eType.Information, "hrGetExchangeServerDn", " ServerDistinguishedName: " + strDn);
                        }

                        int cnLegacyDn = result.Properties["legacyExchangeDN"].Count;
                        vLog(CTrace.eType.Information, "hrGetExchangeServerDn", " Number of properties: " + cnLegacyDn);

                        if (cnLegacyDn > 0)
                        {
                            strLegacyDn = result.Properties["legacyExchangeDN"][0].ToString();
                            vLog(CTrace.eType.Information, "hrGetExchangeServerDn", " ServerLegacyExchangeDN: " + strLegacyDn);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, "hrGetExchangeServerDn", " Failed to perform AD lookup of Exchange objects. Exception. More information: " + e.Message);
            }
            return hr;

        }


        /// <summary>
        /// Lists the recipients whose msExchHomeServerName equals the given server legacy DN,
        /// searching the domain under _deExRoot. Only entries with a non-empty distinguishedName,
        /// SIP address and samAccountName become CRecipient objects; displayName may be null.
        /// Returns 0 even on failure: an exception is logged, and whatever was gathered before it
        /// is returned. The list is never null, since it is created before the try.
        /// </summary>
        public static int hrGetMailboxesOnExchangeServer(
            string strServerLegacyDN,
            out List<CRecipient> aMailboxes)
        {
            int hr = 0;
            aMailboxes = new List<CRecipient>();

            try
            {
                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deExRoot,
                            "(msExchHomeServerName=" + strEscapeLdapFilterValue(strServerLegacyDN) + ")"

                     ))
                {
                    // A non-zero page size makes the searcher fetch results in pages of 1000, so
                    // the result set is not cut off at the server's per-reply size limit.
                    searcher.PageSize = 1000;
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    searcher.PropertiesToLoad.Add("samAccountName");
                    searcher.PropertiesToLoad.Add("displayName");

                    // The if below is the body of the using statement, so the result collection is
                    // disposed when the loop ends or throws.
                    using (SearchResultCollection results = searcher.FindAll())
                    if (results != null)
                    {
                        foreach (SearchResult result in results)
                        {
                            string strMailboxDN = null;
                            string strSipAddress = null;
                            string strSamAccountName = null;
                            string strDisplayName = null;
                            
                            int cnAccount = result.Properties["distinguishedName"].Count;
                            if (cnAccount > 0)
                            {
                                strMailboxDN = result.Properties["distinguishedName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeServer", " MailboxDN: " + strMailboxDN);
                            }

                            // Users without a SIP address still reach this point, and their other
                            // values are logged before the check below drops them.
                            int cnSip = result.Properties["msRTCSIP-PrimaryUserAddress"].Count;
                            if (cnSip > 0)
                            {
                                strSipAddress = result.Properties["msRTCSIP-PrimaryUserAddress"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeServer", " SIPAddress: " + strSipAddress);
                            }

                            int cnSam = result.Properties["samAccountName"].Count;
                            if (cnSam > 0)
                            {
                                strSamAccountName = result.Properties["sAMAccountName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeServer", " SamAccountName: " + strSamAccountName);
                            }

                            int cnDis = result.Properties["displayName"].Count;
                            if (cnDis > 0)
                            {
                                strDisplayName = result.Properties["displayName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeServer", " DispayName: " + strDisplayName);
                            }

                            // An entry missing any of the three required values is dropped without
                            // a failure log; only the values it did have were logged above.
                            if (strMailboxDN != null && !(strMailboxDN == "") &&
                                strSipAddress != null && !(strSipAddress == "") &&
                                strSamAccountName != null && !(strSamAccountName == ""))
                            {
                                CRecipient recipient = new CRecipient(strMailboxDN, strSamAccountName, strDisplayName, strSipAddress);
                                aMailboxes.Add(recipient);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeServer", " Failed to lookup mailboxes. Exception. More information: " + e.Message);
            }
            return hr;

        }


        /// <summary>
        /// Same as hrGetMailboxesOnExchangeServer, but it selects recipients whose homeMDB equals
        /// the given database DN, such as the strDn returned by hrGetExchangeDbDn. Paging, the
        /// required values and the 0-on-failure return are the same.
        /// </summary>
        public static int hrGetMailboxesOnExchangeDB( 
            string strDatabaseDN, 
            out List<CRecipient> aMailboxes )
        {
            int hr = 0;
            aMailboxes = new List<CRecipient>();

            try
            {
                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deExRoot,
                            "(homeMDB=" + strEscapeLdapFilterValue(strDatabaseDN) + ")"

                     ))
                {
                    searcher.PageSize = 1000;
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    searcher.PropertiesToLoad.Add("samAccountName");
                    searcher.PropertiesToLoad.Add("displayName");

                    using (SearchResultCollection results = searcher.FindAll())
                    if (results != null)
                    {
                        foreach (SearchResult result in results)
                        {
                            string strMailboxDN = null;
                            string strSipAddress = null;
                            string strSamAccountName = null;
                            string strDisplayName = null;
                            int cnAccount = result.Properties["distinguishedName"].Count;
                            if (cnAccount > 0)
                            {
                                strMailboxDN = result.Properties["distinguishedName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeDB", " MailboxDN: " + strMailboxDN);
                            }

                            int cnSip = result.Properties["msRTCSIP-PrimaryUserAddress"].Count;
                            if (cnSip > 0)
                            {
                                strSipAddress = result.Properties["msRTCSIP-PrimaryUserAddress"][0].ToString();
                                 vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeDB", " SIPAddress: " + strSipAddress);
                           }

                            int cnSam = result.Properties["samAccountName"].Count;
                            if (cnSam > 0)
                            {
                                strSamAccountName = result.Properties["sAMAccountName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeDB", " SamAccountName: " + strSamAccountName);
                            }

                            int cnDis = result.Properties["displayName"].Count;
                            if (cnDis > 0)
                            {
                                strDisplayName = result.Properties["displayName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeDB", " DispayName: " + strDisplayName);
                            }

                            // Same rule as the server search: a distinguished name, a SIP address
                            // and a samAccountName are required, while displayName is optional.
                            if (strMailboxDN != null && !(strMailboxDN == "") &&
                                strSipAddress != null && !(strSipAddress == "") &&
                                strSamAccountName != null && !(strSamAccountName == ""))
                            {
                                CRecipient recipient = new CRecipient(strMailboxDN, strSamAccountName, strDisplayName, strSipAddress);
                                aMailboxes.Add(recipient);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, "hrGetMailboxesOnExchangeDB", " Failed to lookup mailboxes. Exception. More information: " + e.Message);
            }
            return hr;

        }


        /// <summary>
        /// Builds the DN of a pool's Lc Services object from the pool name and the path of
        /// _deImRootConfig, then checks that the object can be read. strPoolDn is set before the
        /// check, so it holds the built DN even when 522 is returned; the code is 0 when
        /// objectClass can be read.
        /// </summary>
        public static int hrGetValidatedRtcPoolDn(
            string strPoolName,
            out string strPoolDn)
        {
            int hr = 0;

            strPoolDn = string.Format("CN=Lc Services,CN=Microsoft,CN={0},CN=Pools,CN=RTC Service,CN=Services,{1}",
                               strPoolName,
                               _deImRootConfig.Path.Substring(7));
            using (DirectoryEntry de = new DirectoryEntry("LDAP://" + strPoolDn))
            {
                try
                {
                    // Reading objectClass forces the bind; the value itself is not used.
                    object objectClass = de.Properties["objectClass"].Value;
                }
                catch (System.Exception e)
                {
                    vLog(CTrace.eType.Information, "hrGetValidatedRtcPoolDn", " Failed to lookup pool. Exception. More information: " + e);
                    hr = 522;
                }
            }
            return hr;

        }

        /// <summary>
        /// Lists the users whose msRTCSIP-PrimaryHomeServer equals the given pool DN, searching
        /// under _deExRoot. Filtering, paging, the required values and the 0-on-failure return
        /// match the two mailbox searches.
        /// </summary>
        public static int hrGetRecipientsOnRtcPool(
            string strPoolDN,
            out List<CRecipient> aRecipients)
        {
            int hr = 0;

            aRecipients = new List<CRecipient>();

            try
            {
                using (DirectorySearcher searcher = new DirectorySearcher(
                            _deExRoot,
                            "(msRTCSIP-PrimaryHomeServer=" + strEscapeLdapFilterValue(strPoolDN) + ")"

                     ))
                {
                    searcher.PageSize = 1000;
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    searcher.PropertiesToLoad.Add("samAccountName");
                    searcher.PropertiesToLoad.Add("displayName");

                    using (SearchResultCollection results = searcher.FindAll())
                    if (results != null)
                    {
                        foreach (SearchResult result in results)
                        {
                            string strMailboxDN = null;
                            string strSipAddress = null;
                            string strSamAccountName = null;
                            string strDisplayName = null;
                            int cnAccount = result.Properties["distinguishedName"].Count;
                            if (cnAccount > 0)
                            {
                                strMailboxDN = result.Properties["distinguishedName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetRecipientsOnRtcPool", " MailboxDN: " + strMailboxDN);
                            }

                            int cnSip = result.Properties["msRTCSIP-PrimaryUserAddress"].Count;
                            if (cnSip > 0)
                            {
                                strSipAddress = result.Properties["msRTCSIP-PrimaryUserAddress"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetRecipientsOnRtcPool", " SIPAddress: " + strSipAddress);
                            }

                            int cnSam = result.Properties["samAccountName"].Count;
                            if (cnSam > 0)
                            {
                                strSamAccountName = result.Properties["sAMAccountName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetRecipientsOnRtcPool", " SamAccountName: " + strSamAccountName);
                            }

                            int cnDis = result.Properties["displayName"].Count;
                            if (cnDis > 0)
                            {
                                strDisplayName = result.Properties["displayName"][0].ToString();
                                vLog(CTrace.eType.Information, "hrGetRecipientsOnRtcPool", " DispayName: " + strDisplayName);
                            }

                            // Recipients need a distinguished name, a SIP address and a
                            // samAccountName; displayName may stay null.
                            if (strMailboxDN != null && !(strMailboxDN == "") &&
                                strSipAddress != null && !(strSipAddress == "") &&
                                strSamAccountName != null && !(strSamAccountName == ""))
                            {
                                CRecipient recipient = new CRecipient(strMailboxDN, strSamAccountName, strDisplayName, strSipAddress);
                                aRecipients.Add(recipient);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, "hrGetRecipientsOnRtcPool", " Failed to lookup mailboxes. Exception. More information: " + e.Message);
            }

            return hr;
        }
        
        /// <summary>
        /// Returns a single-valued attribute from a search result as a string, or null when it is
        /// absent, holds several values, or reading it throws. A search result only contains the
        /// attributes its searcher was told to load.
        /// </summary>
        public static string strGetAdProperty(SearchResult sr, string strName)
        {
            try
            {
                if (sr.Properties.Contains(strName) &&
                    sr.Properties[strName].Count == 1)
                {
                    return sr.Properties[strName][0].ToString();
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// DirectoryEntry counterpart with the same one-value rule, read from the entry's property
        /// cache; GetSelf fills that cache with RefreshCache for just two attributes.
        /// </summary>
        public static string strGetAdProperty(DirectoryEntry de, string strName)
        {
            try
            {
                if (de.Properties.Contains(strName) &&
                    de.Properties[strName].Count == 1)
                {
                    return de.Properties[strName].Value.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Handles one member DN found in a group. A normal user account with a SIP address is
        /// added to aMemberList once per lower-cased SIP URI, and a user without one is skipped.
        /// Any other object type is treated as a nested group and expanded through hrLookupMembers
        /// unless its DN is already in aGroups. Returns 0, the code from the nested expansion, or
        /// 501 when binding or reading the object throws.
        /// </summary>
        public static int hrGetMember(string strADDN, ref List<string> aGroups)
        {
            string strFunction = "hrGetMember";

            int hr = 0;
            vLog(CTrace.eType.Information, strFunction, "Entry.");
            try
            {

                vLog(CTrace.eType.Information, strFunction, "ADDN: " + strADDN);
                DirectoryEntry de = new DirectoryEntry("LDAP://" + strADDN);
                // An object with no samAccountType gives a null Value here, so ToString throws and
                // the call ends with 501.
                UInt64 iSamAccountType = UInt64.Parse(de.Properties["samAccountType"].Value.ToString());
                // Any other type, such as a group or computer account, goes to the group branch
                // below.
                if (iSamAccountType == 0x30000000UL) // SAM_NORMAL_USER_ACCOUNT
                {
                    vLog(CTrace.eType.Information, strFunction, "User Entry.");
                    string strDisplayName = strGetAdProperty(de, "displayName");
                    if (de.Properties.Contains("msRTCSIP-PrimaryUserAddress"))
                    {
                        string strSipUri = de.Properties["msRTCSIP-PrimaryUserAddress"].Value.ToString();
                        vLog(CTrace.eType.Information, strFunction, "User DisplayName: " + strDisplayName);
                        vLog(CTrace.eType.Information, strFunction, "        User Uri: " + strSipUri);
                        string strKey = strSipUri.ToLower();
                        if (aMemberList.ContainsKey(strKey))
                        {
                            vLog(CTrace.eType.Information, strFunction, "Already a member");
                        }
                        else
                        {
                            string strSamAccountName = strGetAdProperty(de, "samAccountName");
                            CRecipient recipient = new CRecipient(strADDN,
                                                  strSamAccountName,
                                                  strDisplayName,
                                                  strSipUri);
                            aMemberList.Add(strKey, recipient);
                            vLog(CTrace.eType.Information, strFunction, "aMembers.Add completed successfully");
                        }
                    }
                    else
                    {
                        vLog(CTrace.eType.Information, strFunction, "No SIP address.");
                    }
                }
                else
                {
                    // aGroups holds every group already expanded in this walk, compared by exact,
                    // case-sensitive DN text, so a group reached twice or through a cycle is
                    // expanded once and the recursion ends.
                    if (aGroups.Contains(strADDN))
                    {
                        vLog(CTrace.eType.Information, strFunction, "Already added group members.");
                    }
                    else
                    {
                        // The DN is recorded before recursing, so a path that leads back to this
                        // group stops at the check above.
                        aGroups.Add(strADDN);
                        hr = hrLookupMembers(de, ref aGroups);
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, strFunction, "Exception. More information:  " + e.Message);
                hr = 501; // HR_DIRECTORY_OBJECT_NOT_FOUND;
            }
            vLog(CTrace.eType.Information, strFunction, "Exit. Outcome: " + hr);

            return hr;
        }

        /// <summary>
        /// This function looks up the group members if they exist
        /// </summary>
        /// <param name="deDL">Object of type DirectoryEntry containing the group info</param>
        /// <returns>Returns the outcome of the function</returns>
        public static int hrLookupMembers(DirectoryEntry deDL, ref List<string> aGroups)
        {
            string strFunction = "hrLookupMembers";
            int hr = 0;
            vLog(CTrace.eType.Information, strFunction, "Entry.");
            try
            {
                // The search starts at the group entry and accepts any class, so FindOne returns
                // an entry with the requested slice of the member attribute.
                DirectorySearcher searcher = new DirectorySearcher(deDL);
                searcher.Filter = "(objectClass=*)";

                // search against the DL member attribute in sets of
                // 1000 entries at a time.
                uint iRangeDelta = 1000;
                // Ranges include both ends: start 0 with delta 1000 gives 0-999, then 1000-1999,
                // and so on.
                uint iRangeStart = 0;
                uint iRangeEnd = iRangeStart + (iRangeDelta - 1);
                bool bLastRange = false;
                bool bDone = false;

                // loop until done...
                while (!bDone)
                {
                    // flip searcher to use Range directive only when needed
                    string strRangeProp;
                    // Exact start-end ranges are requested until a slice fails to come back under
                    // its requested name; after that, one open-ended request reads the rest.
                    if (!bLastRange)
                    {
                        // more recipients to get - use sets of [iRangeDelta] entries
                        strRangeProp = String.Format("member;range={0}-{1}",
                            iRangeStart, iRangeEnd);
                    }
                    else
                    {
                        // final set - remaining entries (less than or equal to
                        // iRangeDelta entries remain to be retrieved)
                        strRangeProp = String.Format("member;range={0}-*", iRangeStart);
                    }

                    // build searcher
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add(strRangeProp);

                    // do the search
                    SearchResult sr = searcher.FindOne();

                    // parse the properties from the SearchResult object
                    foreach (string ss in sr.Properties.PropertyNames)
                    {
                        // Logs the attribute names the server returned, which shows the range it
                        // actually sent.
                        vLog(CTrace.eType.Information, strFunction, "Atribute: " + ss);
                    }

                    // Trace for 2500 members: 0-999 and 1000-1999 come back under their requested
                    // names; for 2000-2999 the server names the rest with an upper bound of *, so
                    // the exact name is missing, the loop asks for "member;range=2000-*" at the
                    // same start, reads the last 500 and stops. A group of 300 goes straight from
                    // 0-999 to 0-*.
                    if (sr.Properties.Contains(strRangeProp))
                    {
                        ResultPropertyValueCollection c = sr.Properties[strRangeProp];
                        foreach (Object v in c)
                        {
                            Type t = v.GetType();
                            //  The type for each item in the collection is a LDAP path in a string
                            if (!t.Equals(typeof(System.String)))
                            {
                                vLog(CTrace.eType.Information, strFunction, "Unexpected attribute value type: " + v.GetType());
                                continue;
                            }

                            string strADDN = v.ToString();
                            vLog(CTrace.eType.Information, strFunction, "Member ADDN: " + strADDN);
                            // A member's failure is kept, so a later success does not hide it.
                            int hrMember = hrGetMember(strADDN, ref aGroups);
                            if (hrMember != 0)
                            {
                                // With several failing members, the code of the last failure is
                                // returned.
                                hr = hrMember;
                            }
                        }

                        // done after parsing last set of members in 
                        // multivalued attribute...
                        if (bLastRange)
                        {
                            bDone = true;
                        }
                    }
                    else
                    {
                        if (!bLastRange)
                        {
                            // try one last range (handles case where the total
                            // number of members is a whole multiple of the range
                            // delta value.)
                            bLastRange = true;
                            // continue skips the range advance below, so the open-ended request
                            // starts at the same iRangeStart.
                            continue;
                        }
                        else
                        {
                            // hit end of range
                            bDone = true;
                        }
                    }

                    // advance to next range
                    if (!bLastRange)
                    {
                        // Reached only after a full slice has been read; the next slice starts
                        // right after the last end, so 1000-1999 follows 0-999.
                        iRangeStart = iRangeEnd + 1;
                        iRangeEnd = iRangeStart + (iRangeDelta - 1);
                    }
                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, strFunction, "Exception. More information:  " + e.Message);
                // A search that throws, including a null result from FindOne, replaces any earlier
                // member code with 501.
                hr = 501; // HR_DIRECTORY_OBJECT_NOT_FOUND;
            }
            vLog(CTrace.eType.Information, strFunction, "Exit. Outcome: " + hr);

            return hr;
        }

        /// <summary>
        /// Expands a group DN into its distinct SIP-enabled users, following nested groups. Returns
        /// 0 with aRecipients filled; a member failure code from the walk, with aRecipients still
        /// filled with what was found; or 500 with aRecipients null when RootDSE cannot be read.
        /// </summary>
        public static int hrLookupDnMembers(
            string strDN,
            out List<CRecipient> aRecipients)
        {
            string strFunction = "hrLookupDnMembers";

            int hr = 0;
            vLog(CTrace.eType.Information, strFunction, "Entry.");

            aRecipients = null;

            bool bLookupFailed = false;

            try
            {
                vLog(CTrace.eType.Information, strFunction, "Group DN: " + strDN);

                // open the group first
                if (_deRoot == null)
                {
                    string strDefaultRootDN;
                    DirectoryEntry deRootDse = new DirectoryEntry("LDAP://RootDSE");
                    strDefaultRootDN = deRootDse.Properties["defaultNamingContext"][0].ToString();
                    _deRoot = new DirectoryEntry("LDAP://" + strDefaultRootDN);


                }
            }
            catch (System.Exception e)
            {
                vLog(CTrace.eType.Information, strFunction, "Failed to perform AD lookup. Exception. More information: " + e.Message);
                hr = 500;
                bLookupFailed = true;
            }

            if (!bLookupFailed)
            {
                DirectoryEntry deDL = new DirectoryEntry("LDAP://" + strDN);

                try
                {
                    // Each call gets a fresh visited-group list. The starting group is not put in
                    // it, so a nested group that points back to it causes one more pass over it;
                    // duplicate users still collapse in aMemberList.
                    List<string> aGroups = new List<string>();

                    hr = hrLookupMembers(deDL, ref aGroups);
                    if (hr != 0)
                    {
                        // HR_DIRECTORY_OBJECT_NOT_FOUND
                        vLog(CTrace.eType.Information, strFunction, "Failed to get members.");
                    }
                }
                catch (System.Exception e)
                {
                    vLog(CTrace.eType.Information, strFunction, "Failed to perform AD lookup. Exception. More information: " + e.Message);
                    hr = 500;
                    bLookupFailed = true;
                }
            }

            if (!bLookupFailed)
            {
                // The values are copied out and the shared dictionary is cleared, so the next
                // expansion starts empty. Their order follows the dictionary's enumeration, not
                // the order in which the members were found.
                aRecipients = new List<CRecipient>(aMemberList.Count);


                vLog(CTrace.eType.Information, strFunction, "Member count: " + aMemberList.Count);
                aRecipients.AddRange(aMemberList.Values);

                aMemberList.Clear();
            }

            vLog(CTrace.eType.Information, strFunction, "Exit. Outcome: " + hr);
            return hr;
        }

        /// <summary>
        /// Returns the current Windows user's display name and SIP URI from the directory, plus the
        /// account parts from the Windows identity. The first Split part, the domain, goes to
        /// strUserDomain, and the second part to strUserName.
        /// </summary>
        public static void GetSelf(out string strDisplayName,   
                                  out string strUri,
                                  out string strUserName,
                                  out string strUserDomain)
        {
            // The identity is the Windows account this code runs as.
            WindowsIdentity wi = WindowsIdentity.GetCurrent();

            SecurityIdentifier sid = wi.User;
            // Binds through the <SID=...> path form, using the hex of the SID's binary bytes, so
            // no DN or account name is needed.
            string strSidPath = string.Format("LDAP://<SID={0}>", strSidOctetString(sid));
            DirectoryEntry de = new DirectoryEntry(strSidPath);

            // Tell the directory entry, we only need these two properties
            de.RefreshCache(new string[] { "displayName", "msRTCSIP-PrimaryUserAddress" });

            // Null when the user has no displayName or it cannot be read.
            strDisplayName = strGetAdProperty(de, "displayName");

            // ID
            NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));
            string str = account.ToString();
            string[] sArray = str.Split('\\');
            strUserName = sArray[1];
            strUserDomain = sArray[0];

            // Null for a user without a SIP address.
            strUri = strGetAdProperty(de, "msRTCSIP-PrimaryUserAddress");
        }

        /// <summary>
        /// Renders the SID's binary form as uppercase hex with two digits per byte, the form the
        /// &lt;SID=...&gt; binding path takes. Example: S-1-5-21-a-b-c-d is 28 bytes (8 header
        /// bytes plus five 4-byte sub-authorities) and gives 56 characters beginning "0105", for
        /// revision 1 and a sub-authority count of 5.
        /// </summary>
        private static string strSidOctetString(SecurityIdentifier sid)
        {
            byte[] bSid = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bSid, 0);

            StringBuilder strSid = new StringBuilder();
            for (int i = 0; i < bSid.Length; i++)
            {
                // X2 keeps the leading zero, so 0x05 becomes "05" rather than "5", and every byte
                // takes exactly two characters.
                strSid.Append(bSid[i].ToString("X2"));
            }

            return strSid.ToString();
        }
    }
}
