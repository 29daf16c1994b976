/*
 * Looks up one user in a directory and copies that user's attributes into an EmployeeDetail.
 * GetUserDetailsBySearch escapes the search text, builds a filter that matches users by a prefix
 * of given name, surname or mail or by an exact cn, and runs it against the server path with the
 * given service credentials. Only the first result is read, and from each attribute only its first
 * value; attributes the entry lacks leave their properties null. When nothing matches, the
 * returned object has every property null. LDAPData holds no state, so Dispose only suppresses
 * finalization.
 */
using System;
using System.DirectoryServices;
using System.Text;

namespace SYSALIN.ApprovalCenterMiddleWare.Common.Core
{
    /// <summary>
    /// A flat holder filled by GetUserDetailsBySearch. Each value is the text of one directory
    /// attribute, except Gender, which is mapped to "Male" or "Female", and ManagerNTLoginID, which
    /// is cut from the manager's distinguished name.
    /// </summary>
    public class EmployeeDetail
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string EmailID { get; set; }
        public string GGID { get; set; }
        public string EmployeeNumber { get; set; }
        public string Designation { get; set; }
        public string Grade { get; set; }
        public string Gender { get; set; }
        public string Location { get; set; }
        public string NTLoginID { get; set; }
        public string ManagerNTLoginID { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string DateOfJoining { get; set; }
        public string Account { get; set; }
        public string BusinessUnit { get; set; }
        public string BUName { get; set; }
        public string PUCode { get; set; }
        public string PUName { get; set; }
        public string BUCode { get; set; }
        public string ContactNO { get; set; }
        public string Mobile { get; set; }
        public string OtherContactNO { get; set; }
        public string Department { get; set; }
    }

    public class LDAPData : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Escapes characters that carry meaning in an LDAP filter value as a backslash plus two
        /// hex digits, e.g. "a*b" becomes "a\2ab", so user text cannot add wildcards or close a
        /// clause. Null or empty input gives an empty string.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Returns a new EmployeeDetail even when no user matches. Directory errors, such as a
        /// failed bind, reach the caller through the catch, which rethrows them.
        /// </summary>
        public EmployeeDetail GetUserDetailsBySearch(string serverName, string serviceUserName, string servicePWD, string searchString)
        {
            EmployeeDetail EmployeeDetailObj = new EmployeeDetail();
            try
            {
                DirectoryEntry DE = new DirectoryEntry(serverName, serviceUserName, servicePWD);

                DirectorySearcher Searcher = new DirectorySearcher();
                string DomainPathString = "";
                //get the default path for our directory searcher object
                DomainPathString = Searcher.SearchRoot?.Path ?? "";

                // defaultDE points at the current domain root with Secure authentication and
                // becomes userSearcher's root; the query that returns results is mysearcher over
                // DE.
                DirectoryEntry defaultDE = new DirectoryEntry();
                defaultDE.Path = DomainPathString;
                defaultDE.AuthenticationType = AuthenticationTypes.Secure;
                //Search for Users
                DirectorySearcher userSearcher = new DirectorySearcher();
                userSearcher.SearchRoot = defaultDE;

                string escapedSearch = EscapeLdapFilterValue(searchString);
                // With search text "ann", the filter matches users whose givenname, sn or mail
                // starts with "ann", or whose cn is exactly "ann".
                userSearcher.Filter = "(&(objectClass=user)(|(givenname=" + escapedSearch + "*)(sn=" + escapedSearch + "*)(mail=" + escapedSearch + "*)(cn=" + escapedSearch + ")))";

                // The search runs against DE, the entry for serverName bound with the service
                // account, using the filter string built above.
                DirectorySearcher mysearcher = new DirectorySearcher(DE, userSearcher.Filter);

                // The stacked using statements dispose every directory object and the result
                // collection when the block ends, including when an exception is thrown.
                using (DE)
                using (Searcher)
                using (defaultDE)
                using (userSearcher)
                using (mysearcher)
                using (SearchResultCollection results = mysearcher.FindAll())
                {

                    if (results.Count > 0)
                    {

                        foreach (SearchResult sr in results)
                        {
                            // Each attribute is copied only if present, and [0] takes its first
                            // value, so any further values of a multi-valued attribute such as
                            // othertelephone are dropped.
                            if (sr.Properties.Contains("fentavio-entitylevel4"))
                            {
                                EmployeeDetailObj.Account = sr.Properties["fentavio-entitylevel4"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-bucode"))
                            {
                                EmployeeDetailObj.BUCode = sr.Properties["fentavio-bucode"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-buname"))
                            {
                                EmployeeDetailObj.BUName = sr.Properties["fentavio-buname"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-businessunit"))
                            {
                                EmployeeDetailObj.BusinessUnit = sr.Properties["fentavio-businessunit"][0].ToString();
                            }
                            if (sr.Properties.Contains("msrtcsip-line"))
                            {
                                EmployeeDetailObj.ContactNO = sr.Properties["msrtcsip-line"][0].ToString();
                            }
                            if (sr.Properties.Contains("mobile"))
                            {
                                EmployeeDetailObj.Mobile = sr.Properties["mobile"][0].ToString();
                            }
                            if (sr.Properties.Contains("othertelephone"))
                            {
                                EmployeeDetailObj.OtherContactNO = sr.Properties["othertelephone"][0].ToString();
                            }
                            if (sr.Properties.Contains("co"))
                            {
                                EmployeeDetailObj.Country = sr.Properties["co"][0].ToString();
                            }
                            if (sr.Properties.Contains("c"))
                            {
                                EmployeeDetailObj.CountryCode = sr.Properties["c"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-startdate"))
                            {
                                EmployeeDetailObj.DateOfJoining = sr.Properties["fentavio-startdate"][0].ToString();
                            }
                            if (sr.Properties.Contains("department"))
                            {
                                EmployeeDetailObj.Department = sr.Properties["department"][0].ToString();
                            }
                            if (sr.Properties.Contains("title"))
                            {
                                EmployeeDetailObj.Designation = sr.Properties["title"][0].ToString();
                            }
                            if (sr.Properties.Contains("mail"))
                            {
                                EmployeeDetailObj.EmailID = sr.Properties["mail"][0].ToString();
                            }
                            if (sr.Properties.Contains("employeenumber"))
                            {
                                EmployeeDetailObj.EmployeeNumber = sr.Properties["employeenumber"][0].ToString();
                            }
                            if (sr.Properties.Contains("givenname"))
                            {
                                EmployeeDetailObj.FirstName = sr.Properties["givenname"][0].ToString();
                            }
                            if (sr.Properties.Contains("displayname"))
                            {
                                EmployeeDetailObj.FullName = sr.Properties["displayname"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-gender"))
                            {
                                // Gender becomes "Male" only for the exact value "GM"; any other
                                // value, including an empty one, becomes "Female".
                                EmployeeDetailObj.Gender = Convert.ToString(sr.Properties["fentavio-gender"][0]).Equals("GM") ? "Male" : "Female";
                            }
                            if (sr.Properties.Contains("fentavio-globalid"))
                            {
                                EmployeeDetailObj.GGID = sr.Properties["fentavio-globalid"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-grade"))
                            {
                                EmployeeDetailObj.Grade = sr.Properties["fentavio-grade"][0].ToString();
                            }
                            if (sr.Properties.Contains("sn"))
                            {
                                EmployeeDetailObj.LastName = sr.Properties["sn"][0].ToString();
                            }
                            if (sr.Properties.Contains("l"))
                            {
                                EmployeeDetailObj.Location = sr.Properties["l"][0].ToString();
                            }
                            if (sr.Properties.Contains("manager"))
                            {
                                // manager holds a distinguished name; for
                                // "CN=abc,OU=Staff,DC=example", the first part "CN=abc" loses its
                                // "CN=" and gives "abc".
                                string[] managerLogin = sr.Properties["manager"][0].ToString().Split(',');
                                EmployeeDetailObj.ManagerNTLoginID = managerLogin[0].Replace("CN=", "");
                            }
                            if (sr.Properties.Contains("cn"))
                            {
                                EmployeeDetailObj.NTLoginID = sr.Properties["cn"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-pucode"))
                            {
                                EmployeeDetailObj.PUCode = sr.Properties["fentavio-pucode"][0].ToString();
                            }
                            if (sr.Properties.Contains("fentavio-puname"))
                            {
                                EmployeeDetailObj.PUName = sr.Properties["fentavio-puname"][0].ToString();
                            }

                            //only the first matching user is read, so fields of different users are not mixed
                            break;
                        }
                    }//if end
                }
            }
            catch (Exception ex)
            {
                // Passes any directory or parsing error to the caller, so no partly filled
                // EmployeeDetail is returned in that case.
                throw ex;
            }
            return EmployeeDetailObj;
        }
    }
}
