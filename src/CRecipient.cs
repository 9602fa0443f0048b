namespace IMAlertsStudio
    {
    /// <summary>
    /// A directory recipient. All fields are public and can be null when an attribute is missing.
    /// </summary>
    public class CRecipient
	    {
        /// <summary>
        /// Distinguished name
        /// </summary>
        public string _strDn;
        /// <summary>
        /// Recipient's URI, used for the "To" field for messages
        /// </summary>
        public string _strUri;
        /// <summary>
        /// The domain.
        /// </summary>
        public string _strDomain;
        /// <summary>
        /// Its samaccountname
        /// </summary>
        public string _strSamAccountName;
        /// <summary>
        /// The displayname
        /// </summary>
        public string _strDisplayName;

        /// <summary>
        /// Constructor. Infers the domain from the distinguished name.
        /// </summary>
        /// <param name="strDn">Distinguished name</param>
        /// <param name="strSamAccountName">SamAccountName</param>
        /// <param name="strDisplayName">DisplayName</param>
        /// <param name="strUri">URI to use for recipient.</param>
        public CRecipient( string strDn, string strSamAccountName, string strDisplayName, string strUri )
            {
            this._strDn = strDn;
            this._strSamAccountName = strSamAccountName;
            this._strDisplayName = strDisplayName;
            this._strUri = strUri;
            // The domain is derived from the DN at construction time. It is not recomputed if
            // _strDn changes later.
            _strDomain = CActiveDirectory.strGetDomainFromDN( strDn );
            }

        /// <summary>
        /// Constructor. The domain is provided.
        /// </summary>
        /// <param name="strDn">Distinguished name</param>
        /// <param name="strDomain">Its domain.</param>
        /// <param name="strSamAccountName">SamAccountName</param>
        /// <param name="strDisplayName">DisplayName</param>
        /// <param name="strUri">URI to use for recipient.</param>
        public CRecipient( string strDn, string strDomain, string strSamAccountName, string strDisplayName, string strUri )
            {
            this._strDn = strDn;
            this._strSamAccountName = strSamAccountName;
            this._strDisplayName = strDisplayName;
            this._strUri = strUri;
            this._strDomain = strDomain;
            }
	    }
    }
