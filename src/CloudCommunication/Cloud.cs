/*
 * Runs product licensing against a remote service. A login or license request is built as XML,
 * encrypted with the client session id and posted through HTTPCommunicator. The reply comes back
 * in PostDone, which decrypts it, checks that the session id was echoed back, and hands it on by
 * request identifier. Callers poll Login and GetLicense, and each starts a request only while its
 * state is Unset. Init must run before anything else, because it sets the file paths, both ids and
 * the PostDone handler. An accepted license is cached on disk, encrypted under a key built from
 * serial, computer id and short name, with an MD5 check so it can be read offline later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

namespace CloudCommunication{
    /// <summary>
    /// The constructor is protected, so outside code cannot create its own instance with new. All
    /// login, license and file state below lives in this one object.
    /// </summary>
    public class Cloud : Singleton<Cloud>
    {
        /// <summary>
        /// Set once LoadSerial has run, whether or not the file existed or could be read. GetSerial
        /// therefore reads the serial file at most once.
        /// </summary>
        private bool _SerialLoaded = false;
        /// <summary>
        /// Product short name. It is sent as the product name in the license request and compared
        /// with the server's product name. It must match the name stored in a cached license, and
        /// it forms the tail of the cache encryption key.
        /// </summary>
        private static string _ShortName = "belrinor_vr_photostory";
        /// <summary>
        /// MD5 hex made in Init. It goes into every request, and every reply must echo it in
        /// Session/ClientId, or PostDone reports SessionError. The crypter also receives it for
        /// encryption and decryption.
        /// </summary>
        private string _ClientSessionId = string.Empty;

        /// <summary>
        /// Filled only through the ref argument of DecryptCloudResponse. It is sent as ServerId in
        /// the license request, so that request depends on an earlier reply, such as a login.
        /// </summary>
        private string _ServerSessionId = string.Empty;
        private string _Serial = string.Empty;

        /// <summary>
        /// These paths stay empty until Init sets them, so file operations before Init do not reach
        /// the intended files.
        /// </summary>
        private string _SerialFile = string.Empty;
        private string _LicenseFile = string.Empty;
        private string _ComputerIdFile = string.Empty;

        /// <summary>
        /// Starts as the local clock at construction. Each decrypted reply with a
        /// Session/CurrentDate replaces it with the server's date. It is used for remaining days
        /// and as the stamp and month written into the cached license.
        /// </summary>
        private DateTime _currentDate = DateTime.Now;
        private string _ComputerId = string.Empty;
        /// <summary>
        /// These three values are sent unchanged in the license request as Phash, TrackingId and
        /// Lang.
        /// </summary>
        private string _Phash = "default";
        private string _trackingId = "1";
        private string _language = "en_ii";

        /// <summary>
        /// Login and license requests are posted to these endpoints. The register address is only
        /// handed out through GetRegisterURL.
        /// </summary>
        private const string _LoginURL = "https://services2.licensing.example/sipu/login";
        private const string _GetLicenseURL = "https://services2.licensing.example/sipu/getContracts";
        private const string _RegisterURL = "https://services2.licensing.example/register/";

        protected Cloud()
        {
        }

        /// <summary>
        /// Waiting lasts from the post until PostDone handles the reply. WrongUsername and
        /// WrongPassword can also be set locally, with no request, when an argument is empty.
        /// </summary>
        public enum LoginState
        {
            Unset,
            Waiting,
            Ok,
            Disabled,
            NotConfirmed,
            WrongPassword,
            WrongUsername,
            SessionError,
            UnknownError,
            InternetError
        }

        /// <summary>
        /// Value type describing one license. It can be built from fixed values, from a server
        /// Contract node, or from the decrypted cache string. Being a struct, each copy handed out
        /// by GetLicense is independent of the field inside Cloud.
        /// </summary>
        public struct License
        {
            public enum LicenseType
            {
                Unset,
                Waiting,
                Ok,
                Exceeded,
                Expired,
                None,
                WrongProduct,
                WrongState,
            }

            private LicenseType _type;
            private DateTime _beginDate;
            private DateTime _endDate;
            private int _remainingDays;
            private string _shortname;

            /// <summary>
            /// Used for status-only licenses such as Unset, Waiting or Expired. RemainingDays stays
            /// 0 and the short name is always this product's.
            /// </summary>
            public License(LicenseType aType, DateTime aBeginDate, DateTime aEndDate)
            {
                _type = aType;
                _beginDate = aBeginDate;
                _endDate = aEndDate;
                _remainingDays = 0;
                _shortname = Cloud._ShortName;
            }
            
            /// <summary>
            /// Parses a server Contract node. Type is Ok unless BeginDate or EndDate is missing,
            /// which sets None and leaves that date at the DateTime default. Dates are read from
            /// fixed positions: characters 0–3 are the year, 5–6 the month and 8–9 the day, and
            /// anything after index 9 is ignored. A shorter text makes Substring throw.
            /// </summary>
            public License(XmlNode xml)
            {
                _type = LicenseType.Ok;
                _beginDate = new DateTime();
                _endDate = new DateTime();
                _remainingDays = 0;
                _shortname = Cloud._ShortName;

                if (xml["BeginDate"] != null)
                {
                    string date = xml["BeginDate"].InnerText;
                    int Year = Convert.ToInt32(date.Substring(0, 4));
                    int Month = Convert.ToInt32(date.Substring(5, 2));
                    int Day = Convert.ToInt32(date.Substring(8, 2));
                    _beginDate = new DateTime(Year, Month, Day);
                }
                else
                {
                    _type = LicenseType.None;
                }
                if (xml["EndDate"] != null)
                {
                    string date = xml["EndDate"].InnerText;
                    int Year = Convert.ToInt32(date.Substring(0, 4));
                    int Month = Convert.ToInt32(date.Substring(5, 2));
                    int Day = Convert.ToInt32(date.Substring(8, 2));
                    _endDate = new DateTime(Year, Month, Day);
                }
                else
                {
                    _type = LicenseType.None;
                }
            }

            /// <summary>
            /// Parses the cache format: server stamp, begin, end, days, month, short name (each
            /// followed by '#'), then a 32-character MD5. File times are the ToFileTime values
            /// written by SaveLicense. Type stays Unset unless the name, month, hash and stamp-age
            /// checks all pass. If the fourth to sixth '#' are missing, Substring throws, and
            /// LoadLicense catches that.
            /// </summary>
            public License(string licenseString)
            {
                _type = LicenseType.Unset;
                _beginDate = DateTime.Now;
                _endDate = DateTime.Now;
                _remainingDays = 0;
                _shortname = string.Empty;

                int first = licenseString.IndexOf('#', 0);
                int second = licenseString.IndexOf('#', first + 1);
                int third = licenseString.IndexOf('#', second + 1);
                int forth = licenseString.IndexOf('#', third + 1);
                int fifth = licenseString.IndexOf('#', forth + 1);
                int sixth = licenseString.IndexOf('#', fifth + 1);

                if (first > 0 && second > first && third > second)
                {
                    DateTime ServerDate = DateTime.FromFileTime(Convert.ToInt64(licenseString.Substring(0, first)));
                    DateTime begin = DateTime.FromFileTime(Convert.ToInt64(licenseString.Substring(first + 1, second - (first + 1))));
                    DateTime end = DateTime.FromFileTime(Convert.ToInt64(licenseString.Substring(second + 1, third - (second + 1))));
                    int days = Convert.ToInt32(licenseString.Substring(third + 1, forth - (third + 1)));
                    int month = Convert.ToInt32(licenseString.Substring(forth + 1, fifth - (forth + 1)));
                    _shortname = licenseString.Substring(fifth + 1, sixth - (fifth + 1));

                    // Only a cache written in the current calendar month is accepted. The month is
                    // written from _currentDate and compared against the local clock. A cache
                    // stamped in one month is rejected on the first run in the next month, which
                    // forces a new online fetch.
                    if (_shortname.Equals(Cloud._ShortName) && month == DateTime.Now.Month)
                    {
                        // The hashed part includes the trailing '#' after the short name. This
                        // matches SaveLicense, which hashes the string before appending the MD5.
                        string rdata = licenseString.Substring(0, sixth + 1);
                        string md5 = licenseString.Substring(sixth + 1, licenseString.Length - (sixth + 1));
                        if (md5.Equals(CreateMd5String(rdata)))
                        {
                            DateTime currentDate = DateTime.Now;
                            TimeSpan ds = currentDate.Subtract(ServerDate);

                            // The stamp must lie in the past and be less than 14 days old. For
                            // example, a stamp 3.5 days old passes, while one exactly 14.0 days
                            // old or one in the future fails, and the type stays Unset.
                            if (ds.TotalDays >= 0 && ds.TotalDays < 14)
                            {
                                _beginDate = begin;
                                _endDate = end;
                                CalculateRemainingDays(currentDate);
                                // Remaining days are rounded from the end date. For example, an
                                // end 10.4 days away gives 10 and Ok, while 0.4 days rounds to 0
                                // and gives Expired.
                                if (_remainingDays <= 0)
                                {
                                    _type = LicenseType.Expired;
                                }
                                else
                                {
                                    _type = LicenseType.Ok;
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the name or month does not match, the type stays Unset. LoadLicense
                        // then deletes the file, and GetLicense may go online.
                        UnityEngine.Debug.Log("Re-Check license");
                    }
                }
            }

            public LicenseType Type
            {
                get
                {
                    return _type;
                }
            }

            public DateTime BeginDate
            {
                get
                {
                    return _beginDate;
                }
            }

            public DateTime EndDate
            {
                get
                {
                    return _endDate;
                }
            }

            public int RemainingDays
            {
                get
                {
                    return _remainingDays;
                }
            }

            public string ShortName
            {
                get
                {
                    return _shortname;
                }
            }

            /// <summary>
            /// Rounds the days between CurrentDate and the end date with Math.Round's default
            /// to-even rule, so 2.5 becomes 2 and 3.5 becomes 4. A past end date gives a negative
            /// value. It mutates this struct, so calling it on a copy leaves _License unchanged.
            /// </summary>
            public int CalculateRemainingDays(DateTime CurrentDate)
            {
                TimeSpan ts = _endDate.Subtract(CurrentDate);
                _remainingDays = (int)Math.Round(ts.TotalDays);
                return _remainingDays;
            }
        }

        /// <summary>
        /// Results are polled by callers: Login and GetLicense return these fields, and PostDone
        /// fills them when replies arrive.
        /// </summary>
        private LoginState _LoginState = LoginState.Unset;
        private RegisterState _RegisterState;
        /// <summary>
        /// Unset is the value GetLicense checks to decide whether to load the cache or send a
        /// request.
        /// </summary>
        private License _License = new License(License.LicenseType.Unset, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
        private CloudCrypter Crypter = new CloudCrypter();

        /// reset login state for lgin eas again
        public void ResetLogin()
        {
            // Puts both login and license back to Unset, so the next Login or GetLicense starts
            // fresh. The session ids, the register state and the files on disk are left as they
            // are.
            _LoginState = LoginState.Unset;
            _License = new License(License.LicenseType.Unset, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
        }
        
        /// <summary>
        /// Login with serial.
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public LoginState LoginSerial(string serial)
        {
            // The serial is kept because BuildGetLicenseRequest and SaveLicense use it later. The
            // password sent is the 32-character MD5 hex of the serial itself.
            _Serial = serial;

            string pass = CreateMd5String(serial);

            return Login(serial, pass, true);
        }

        /// <summary>
        /// Login with user name and password
        /// </summary>
        public LoginState Login(string UserName, string UserPassword, bool StayLoggedIn)
        {
            // Only an Unset state starts anything. Calls while Waiting, or after any result, just
            // return the stored state, so callers can poll until ResetLogin.
            if (_LoginState == LoginState.Unset)
            {
                // Empty arguments set a final state with no network call. That state then blocks
                // further attempts until ResetLogin.
                if (String.IsNullOrEmpty(UserName))
                {
                    _LoginState = LoginState.WrongUsername;
                }
                else if (String.IsNullOrEmpty(UserPassword))
                {
                    _LoginState = LoginState.WrongPassword;
                }
                else
                {
                    _LoginState = LoginState.Waiting;
                    XmlDocument XmlContent = BuildLoginRequest(UserName, UserPassword);
                           
                    byte[] EncryptedData = Crypter.EncryptCloudRequest(XmlContent,_ClientSessionId);
                    // The identifier "cloud_login" is what PostDone matches to route the reply to
                    // HandleLoginResponse.
                    HTTPCommunicator.Instance.StartPost(EncryptedData, _LoginURL, "cloud_login");
                }
            }

            return _LoginState;
        }

        private void HandleLoginResponse(XmlDocument loginResponse)
        {
            // LastChild is the root element, because the declaration is the first child. The
            // expected shape is root/User/State.
            XmlNode xn = loginResponse.LastChild;
            if (xn["User"] != null && xn["User"]["State"] != null)
            {
                string state = xn["User"]["State"].InnerText;
                if (String.Equals(state, "OK", StringComparison.OrdinalIgnoreCase))
                {
                    _LoginState = LoginState.Ok;
                }
                else if (String.Equals(state, "Disabled", StringComparison.OrdinalIgnoreCase))
                {
                    _LoginState = LoginState.Disabled;
                }
                else if (String.Equals(state, "NotConfirmed", StringComparison.OrdinalIgnoreCase))
                {
                    _LoginState = LoginState.NotConfirmed;
                }
                else if (String.Equals(state, "WrongPassword", StringComparison.OrdinalIgnoreCase))
                {
                    _LoginState = LoginState.WrongPassword;
                }
                else
                {
                    // Any state text not listed above, including unknown values, is reported as
                    // WrongUsername.
                    _LoginState = LoginState.WrongUsername;
                }
            }
            else
            {
                _LoginState = LoginState.UnknownError;
            }
        }
        
        /// <summary>
        /// Returns true only when Session/ClientId equals the id this instance generated. A missing
        /// Session or ClientId node returns false. As a side effect, it updates _currentDate from
        /// Session/CurrentDate even when the id then fails to match.
        /// </summary>
        private bool IsSessionNodeValid(XmlDocument ServerResponse)
        {
            XmlNode xn = ServerResponse.LastChild;
            if (xn["Session"] != null)
            {
                XmlNode Session = xn["Session"];
                if (Session["CurrentDate"] != null)
                {
                    string date = Session["CurrentDate"].InnerText;
                    int Year = Convert.ToInt32(date.Substring(0, 4));
                    int Month = Convert.ToInt32(date.Substring(5, 2));
                    int Day = Convert.ToInt32(date.Substring(8, 2));
                    
                    _currentDate = new DateTime(Year, Month, Day);
                }
                if (Session["ClientId"] != null)
                {
                    return (String.Compare(Session["ClientId"].InnerText, _ClientSessionId) == 0);
                }
            }
            return false;
        }

        /// <summary>
        /// Only access from Update() of another Unity class because of Unity's Dispatch problems
        /// </summary>
        private void PostDone(object sender, EventArgs e)
        {
            // These are direct casts, so a sender or argument of another type throws here. The
            // null check only covers null values.
            HTTPCommunicator hm = (HTTPCommunicator)sender;
            var args = (HTTPCommunicator.HttpComPostDoneEvent)e;

            if (hm != null && args != null)
            {
                // Other posts that share HTTPCommunicator carry identifiers without "cloud" and
                // are ignored here.
                if (args.identifier.Contains("cloud"))
                {
                    string ResponseXML = string.Empty;

                    // A transport error is reported through _LoginState for every cloud request,
                    // including a license request. In that case _License keeps its Waiting value,
                    // so GetLicense does not post again until ResetLogin.
                    if (args.isError)
                    {
                        UnityEngine.Debug.Log(args.error);
                        _LoginState = LoginState.InternetError;
                    }
                    else
                    {
                        try
                        {
                            // Passing _ServerSessionId by ref lets the crypter store the server
                            // session id from the reply. Any decryption exception is treated like
                            // an empty reply.
                            ResponseXML = Crypter.DecryptCloudResponse(args.response, _ClientSessionId, ref _ServerSessionId);
                        }
                        catch
                        {
                            ResponseXML = string.Empty;
                        }

                        if (String.IsNullOrEmpty(ResponseXML))
                        {
                            UnityEngine.Debug.Log(args.response);
                            _LoginState = LoginState.UnknownError;
                        }
                        else
                        {
                            XmlDocument doc = new XmlDocument();
                            // LoadXml throws if the decrypted text is not well-formed XML.
                            doc.LoadXml(ResponseXML);
                            if (IsSessionNodeValid(doc))
                            {
                                if (String.Equals(args.identifier, "cloud_login", StringComparison.Ordinal))
                                {
                                    HandleLoginResponse(doc);
                                }
                                else if (String.Equals(args.identifier, "cloud_register", StringComparison.Ordinal))
                                {
                                    // A register reply is not parsed, and it ends as UnknownError.
                                    _LoginState = LoginState.UnknownError;
                                }
                                else if (String.Equals(args.identifier, "cloud_license", StringComparison.Ordinal))
                                {
                                    HandleGetLicenseResponse(doc);
                                }
                                else
                                {
                                    _LoginState = LoginState.UnknownError;
                                }
                            }
                            else
                            {
                                // The reply belongs to another client session, so its content is
                                // discarded.
                                _LoginState = LoginState.SessionError;
                            }
                        }
                    }
                }
            }
        }

        public enum RegisterState
        {
            Unset,
            Waiting,
            Ok,
            AlreadyRegistered,
            UnknownError
        }

        /// <summary>
        /// Only acts while _RegisterState is Unset, which is its default value, and then moves it
        /// to Waiting.
        /// </summary>
        public RegisterState Register(string UserName, string UserPassword)
        {
            if (_RegisterState == RegisterState.Unset)
            {
                _RegisterState = RegisterState.Waiting;
                XmlDocument XmlContent = BuildRegisterRequest(UserName, UserPassword);
                byte[] EncryptedData = Crypter.EncryptCloudRequest(XmlContent, _ClientSessionId);
            }

            return _RegisterState;
        }

        private void Register_PostDone(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Checks the offline cache first, and only when that leaves the license Unset and
        /// offlineonly is false does it post a request. The request uses _Serial and
        /// _ServerSessionId, so it needs a serial and an earlier reply. With offlineonly true and
        /// no usable cache, the state stays Unset, so a later online call still tries. The returned
        /// value is a copy.
        /// </summary>
        public License GetLicense(bool offlineonly = false)
        {
            if (_License.Type == License.LicenseType.Unset)
            {
                LoadLicense();
                if (_License.Type == License.LicenseType.Unset
                && !offlineonly)
                {
                    _License = new License(License.LicenseType.Waiting, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
                    XmlDocument XmlContent = BuildGetLicenseRequest(_Serial);
                    byte[] EncryptedData = Crypter.EncryptCloudRequest(XmlContent, _ClientSessionId);
                    HTTPCommunicator.Instance.StartPost(EncryptedData, _GetLicenseURL, "cloud_license");
                }
            }

            return _License;
        }

        /// <summary>
        /// The XmlNode indexer returns the first matching child, so only the first Product and its
        /// first Contract are examined. The product name is compared case-insensitively and the
        /// state case-sensitively.
        /// </summary>
        private void HandleGetLicenseResponse(XmlDocument getLicenseResponse)
        {
            XmlNode xn = getLicenseResponse.LastChild;
            if (xn["Products"] != null && xn["Products"]["Product"] != null)
            {
                XmlNode product = xn["Products"]["Product"];
                if (product["Name"] != null && product["State"] != null && product["Contracts"] != null && product["Contracts"]["Contract"] != null)
                {
                    string stateString = product["State"].InnerText;
                    string productName = product["Name"].InnerText;

                    if (productName.Equals(_ShortName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (stateString.Equals("UNLOCKED", StringComparison.Ordinal))
                        {
                            // Type comes from the contract dates alone. Remaining days are then
                            // measured from the server's date and the result is cached to disk.
                            _License = new License(product["Contracts"]["Contract"]);
                            _License.CalculateRemainingDays(_currentDate);
                            SaveLicense();
                        }
                        else if (stateString.Equals("EXPIRED", StringComparison.Ordinal))
                        {
                            _License = new License(License.LicenseType.Expired, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
                        }
                        else if (stateString.Equals("COMPUTERS_EXCEEDED", StringComparison.Ordinal))
                        {
                            _License = new License(License.LicenseType.Exceeded, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
                        }
                        else
                        {
                            _License = new License(License.LicenseType.WrongState, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
                        }
                    }
                    else
                    {
                        _License = new License(License.LicenseType.WrongProduct, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
                    }
                }
                else
                {
                    _License = new License(License.LicenseType.None, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
                }
            }
            else
            {
                _License = new License(License.LicenseType.None, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
            }
        }

        /// <summary>
        /// Loads the serial lazily. Once the load has been attempted, an empty serial stays empty
        /// until LoginSerial sets one.
        /// </summary>
        public string GetSerial()
        {
            if (String.IsNullOrEmpty(_Serial) && !_SerialLoaded)
            {
                LoadSerial();
            }

            return _Serial;
        }

        /// <summary>
        /// The value returned is the MD5 hex of the stored raw id, never the raw "CID_" string
        /// itself.
        /// </summary>
        public string GetComputerId()
        {
            if (_ComputerId.Length == 0)
            {
                _ComputerId = GenerateComputerId();
            }
            return _ComputerId;
        }

        public string GetRegisterURL()
        {
            return _RegisterURL;
        }

        /// <summary>
        /// DocumentElement is still null here, so InsertBefore with a null reference appends the
        /// declaration. The Global root appended next becomes LastChild, which the reply handlers
        /// also rely on. The result is Global/Session/ClientId plus User/Name and User/Password.
        /// </summary>
        private XmlDocument BuildLoginRequest(string Name, string Password)
        {

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmlDeclaration, root);

            /// <Global> ... </Global>
            XmlElement loginElement = xmlDoc.CreateElement(string.Empty, "Global", string.Empty);
            xmlDoc.AppendChild(loginElement);

            //Sitzungsparameter
            //<Session><ClientId>abcd</ClientId></Session>
            XmlElement sessionElement = xmlDoc.CreateElement(string.Empty, "Session", string.Empty);
            loginElement.AppendChild(sessionElement);

            XmlElement clientElement = xmlDoc.CreateElement(string.Empty, "ClientId", string.Empty);
            clientElement.InnerText = _ClientSessionId;
            sessionElement.AppendChild(clientElement);

            //Nutzerdaten
            //<User><Name>Name</Name><Password>Password</Password></User>
            XmlElement userElement = xmlDoc.CreateElement(string.Empty, "User", string.Empty);
            loginElement.AppendChild(userElement);

            XmlElement nameElement = xmlDoc.CreateElement(string.Empty, "Name", string.Empty);
            nameElement.InnerText = Name;
            userElement.AppendChild(nameElement);

            XmlElement RegionPhoneElement = xmlDoc.CreateElement(string.Empty, "Password", string.Empty);
            RegionPhoneElement.InnerText = Password;
            userElement.AppendChild(RegionPhoneElement);

            return xmlDoc;
        }

        /// <summary>
        /// Uses a lowercase root, register, with name and pw children, and carries no session node.
        /// </summary>
        private XmlDocument BuildRegisterRequest(string Name, string Password)
        {

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmlDeclaration, root);

            XmlElement registerElement = xmlDoc.CreateElement(string.Empty, "register", string.Empty);
            xmlDoc.AppendChild(registerElement);

            //Nutzerdaten
            XmlElement nameElement = xmlDoc.CreateElement(string.Empty, "name", string.Empty);
            nameElement.InnerText = Name;
            registerElement.AppendChild(nameElement);

            XmlElement passwordElement = xmlDoc.CreateElement(string.Empty, "pw", string.Empty);
            passwordElement.InnerText = Password;
            registerElement.AppendChild(passwordElement);

            return xmlDoc;
        }

        /// <summary>
        /// Produces Global with a Session holding ClientId and ServerId, and a User holding Name
        /// (the serial), TrackingId and Lang. It adds a Computer holding the hashed computer id and
        /// the device name, and Products/Product holding the short name and Phash.
        /// </summary>
        private XmlDocument BuildGetLicenseRequest(string Name)
        {

            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmlDeclaration, root);

            XmlElement loginElement = xmlDoc.CreateElement(string.Empty, "Global", string.Empty);
            xmlDoc.AppendChild(loginElement);

            //Sitzungsparameter
            //<Session><ClientId>abcd</ClientId></Session>
            XmlElement sessionElement = xmlDoc.CreateElement(string.Empty, "Session", string.Empty);
            loginElement.AppendChild(sessionElement);

            XmlElement clientElement = xmlDoc.CreateElement(string.Empty, "ClientId", string.Empty);
            clientElement.InnerText = _ClientSessionId;
            sessionElement.AppendChild(clientElement);

            XmlElement serverElement = xmlDoc.CreateElement(string.Empty, "ServerId", string.Empty);
            serverElement.InnerText = _ServerSessionId;
            sessionElement.AppendChild(serverElement);

            //Nutzerdaten
            //<User><Name>Name</Name></User>
            XmlElement userElement = xmlDoc.CreateElement(string.Empty, "User", string.Empty);
            loginElement.AppendChild(userElement);

            XmlElement nameElement = xmlDoc.CreateElement(string.Empty, "Name", string.Empty);
            nameElement.InnerText = Name;
            userElement.AppendChild(nameElement);

            XmlElement trackingElement = xmlDoc.CreateElement(string.Empty, "TrackingId", string.Empty);
            trackingElement.InnerText = _trackingId;
            userElement.AppendChild(trackingElement);

            XmlElement languageElement = xmlDoc.CreateElement(string.Empty, "Lang", string.Empty);
            languageElement.InnerText = _language;
            userElement.AppendChild(languageElement);

            //Computerdaten
            //<Computer><Name>ZufallsBezeichnerDesComputers</Name><Description>DerTollePC</Description</Computer>
            XmlElement computerElement = xmlDoc.CreateElement(string.Empty, "Computer", string.Empty);
            loginElement.AppendChild(computerElement);
            XmlElement computerNameElement = xmlDoc.CreateElement(string.Empty, "Name", string.Empty);
            // This may create or rewrite the computer id file if no id is cached yet.
            computerNameElement.InnerText = GetComputerId();
            computerElement.AppendChild(computerNameElement);
            XmlElement computerDescriptionElement = xmlDoc.CreateElement(string.Empty, "Description", string.Empty);
            computerDescriptionElement.InnerText = GetDeviceName();
            computerElement.AppendChild(computerDescriptionElement);

            //Produktdaten
            //<Product><Name>shortname</Name><Phash>default</Phash></Product>
            XmlElement productsElement = xmlDoc.CreateElement(string.Empty, "Products", string.Empty);
            loginElement.AppendChild(productsElement);
            XmlElement productElement = xmlDoc.CreateElement(string.Empty, "Product", string.Empty);
            productsElement.AppendChild(productElement);
            XmlElement shortnameElement = xmlDoc.CreateElement(string.Empty, "Name", string.Empty);
            shortnameElement.InnerText = _ShortName;
            productElement.AppendChild(shortnameElement);
            XmlElement hashElement = xmlDoc.CreateElement(string.Empty, "Phash", string.Empty);
            hashElement.InnerText = _Phash;
            productElement.AppendChild(hashElement);

            return xmlDoc;
        }
        
        /// <summary>
        /// Hashes the tick count, the long time string and the millisecond into 32 hex characters.
        /// Two calls within the same millisecond and tick can give the same id.
        /// </summary>
        private string GenerateSessionId()
        {
            var InputString = string.Format("{0}_{1}_{2}", System.Environment.TickCount, DateTime.Now.ToLongTimeString(), DateTime.Now.Millisecond);
            return CreateMd5String(InputString);
        }

        /// <summary>
        /// Reuses the raw "CID_" id from the file, or makes a new one from the clock. It always
        /// saves the id again, which re-encrypts it under the current set of MAC addresses. It
        /// returns the MD5 of the raw id.
        /// </summary>
        private string GenerateComputerId()
        {
            string LoadedId = LoadComputerId();
            if (LoadedId.Length == 0)
            {
                LoadedId = string.Format("CID_{0}_{1}_{2}", System.Environment.TickCount, DateTime.Now.ToLongTimeString(), DateTime.Now.Millisecond);
            }

            SaveComputerId(LoadedId);
            return CreateMd5String(LoadedId);
        }

        /// <summary>
        /// Each line of the file is the raw id encrypted with one MAC address. Every current MAC is
        /// tried against every line, and the first result starting with "CID_" wins. The id
        /// therefore survives hardware changes as long as one adapter from the last save remains.
        /// Any exception deletes the file, which leads to a new id.
        /// </summary>
        private string LoadComputerId()
        {
            try
            {
                if (System.IO.File.Exists(_ComputerIdFile))
                {
                    System.IO.FileStream fileStream = System.IO.File.OpenRead(_ComputerIdFile);
                    byte[] bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, (int)fileStream.Length);
                    fileStream.Close();
                    string inputLidiDevice = System.Text.Encoding.ASCII.GetString(bytes);
                    string[] lidiDeviceArray = inputLidiDevice.Split('\n');
                    List<string> macArray = GetMacs();

                    foreach(string mac in macArray)
                    {
                        foreach(string lidiDevice in lidiDeviceArray)
                        {
                            var decryptLidiDevice = Crypter.OpenSSL_DecryptAES(lidiDevice, mac);
                            if(decryptLidiDevice.IndexOf("CID_") == 0)
                            {
                                return decryptLidiDevice;
                            }
                        }
                    }                    
                };
                return string.Empty;
            }
            catch
            {
                System.IO.File.Delete(_ComputerIdFile);
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Writes one encrypted line, ending in a newline, for every interface GetMacs returns. The
        /// file is overwritten, so lines from adapters that have been removed disappear.
        /// </summary>
        private bool SaveComputerId(string ComputerId)
        {
            try
            {
                var macArray = GetMacs();
                var saveString = string.Empty;
                foreach (string mac in macArray)
                {
                    saveString += Crypter.OpenSSL_EncryptAES(ComputerId, mac);
                    saveString += "\n";
                }
                var bytes = System.Text.Encoding.ASCII.GetBytes(saveString);
                System.IO.FileStream fileStream = System.IO.File.Create(_ComputerIdFile);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// PhysicalAddress.ToString gives uppercase hex with no separators, for example
        /// "001A2B3C4D5E". These strings serve directly as keys.
        /// </summary>
        private List<string> GetMacs()
        {
            var networkInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();
            var macArray = new List<string>();
            foreach (NetworkInterface networkInterface in networkInterfaceArray)
            {
                macArray.Add(networkInterface.GetPhysicalAddress().ToString());
            }
            return macArray;
        }
        
        /// <summary>
        /// Falls back from the device name to the device model, and then to a localized text,
        /// whenever Unity reports "n/a".
        /// </summary>
        private string GetDeviceName()
        {
            string DeviceName = SystemInfo.deviceName;
            if (String.Equals(DeviceName, "n/a", StringComparison.OrdinalIgnoreCase))
            {
                DeviceName = SystemInfo.deviceModel;
                if (String.Equals(DeviceName, "n/a", StringComparison.OrdinalIgnoreCase))
                {
                    DeviceName = LocalizationManager.Instance.GetString("IDS_UNNAMED_DEVICE", string.Empty);
                }
            }

            return DeviceName;
        }
        
        /// <summary>
        /// Reads the whole file as ASCII into _Serial. An empty or missing file leaves _Serial
        /// unchanged, and a read failure clears it. Either way the loaded flag is set, so there is
        /// no retry.
        /// </summary>
        private void LoadSerial()
        {
            try
            {
                if (System.IO.File.Exists(_SerialFile))
                {
                    System.IO.FileStream fileStream = System.IO.File.OpenRead(_SerialFile);
                    if (fileStream.Length > 0)
                    {
                        byte[] bytes = new byte[fileStream.Length];
                        fileStream.Read(bytes, 0, (int)fileStream.Length);
                        _Serial = System.Text.Encoding.ASCII.GetString(bytes);
                    }
                    fileStream.Close();
                }
            }
            catch
            {
                _Serial = string.Empty;
            }
            _SerialLoaded = true;
        }

        /// <summary>
        /// Overwrites the serial file with the current _Serial in ASCII and returns false on any
        /// I/O failure.
        /// </summary>
        private bool SaveSerial()
        {
            try
            {
                System.IO.FileStream fileStream = System.IO.File.Create(_SerialFile);
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(_Serial);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Decrypts the cache with the key serial + computer id + short name, the same key
        /// SaveLicense uses. A license that is not Ok is deleted. An Ok one is written again with
        /// the current _currentDate as its stamp, so starting the app at least every 14 days within
        /// one month keeps it usable offline. Any exception deletes the file and resets the license
        /// to Unset.
        /// </summary>
        private void LoadLicense()
        {
            try
            {
                if (System.IO.File.Exists(_LicenseFile))
                {
                    System.IO.FileStream fileStream = System.IO.File.OpenRead(_LicenseFile);
                    byte[] inputBytes = new byte[fileStream.Length];
                    fileStream.Read(inputBytes, 0, (int)fileStream.Length);
                    fileStream.Close();

                    var OutputFilename = string.Format("{0}{1}{2}", GetSerial(), GetComputerId(), _ShortName);
                    var InputString = System.Text.Encoding.ASCII.GetString(inputBytes);
                    _License = new License(Crypter.OpenSSL_DecryptAES(InputString, OutputFilename));
                    if(_License.Type != License.LicenseType.Ok)
                    {
                        System.IO.File.Delete(_LicenseFile);
                    }else{
                        // save it back with current time
                        SaveLicense();
                    }
                }
            }
            catch
            {
                System.IO.File.Delete(_LicenseFile);
                _License = new License(License.LicenseType.Unset, new DateTime(1953, 4, 12), new DateTime(1953, 4, 12));
            }
        }

        /// <summary>
        /// Saves the serial first, because the cache key depends on it. The plain text is six
        /// '#'-terminated fields followed by their MD5, for example
        /// "stamp#begin#end#days#month#name#" plus 32 hex characters. The month and stamp come from
        /// _currentDate.
        /// </summary>
        private bool SaveLicense()
        {
            SaveSerial();
            var InputString = string.Format("{0}{1}{2}", GetSerial(), GetComputerId(), _ShortName);

            var InputLicenseString =
                string.Format("{0}#{1}#{2}#{3}#{4}#{5}#", _currentDate.ToFileTime(),
                _License.BeginDate.ToFileTime(), _License.EndDate.ToFileTime(), _License.RemainingDays, _currentDate.Month, _License.ShortName);
            InputLicenseString += CreateMd5String(InputLicenseString);

            try
            {
                var OutputFilename = Crypter.OpenSSL_EncryptAES(InputLicenseString, InputString);
                var bytes = System.Text.Encoding.ASCII.GetBytes(OutputFilename);
                System.IO.FileStream fileStream = System.IO.File.Create(_LicenseFile);
                fileStream.Write(bytes, 0, bytes.Length);
                fileStream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the serial in memory and on disk. A failed delete is ignored.
        /// </summary>
        private void DeleteSerial()
        {
            try
            {
                _Serial = string.Empty;
                System.IO.File.Delete(_SerialFile);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Undoes EnryptSemiSafe in reverse order: the computer-id layer, then the MD5(pass) layer,
        /// then Base64 decoding to text. Data saved on another machine does not open here, because
        /// the computer id differs.
        /// </summary>
        public string DecryptSemiSafe(string content, string pass)
        {
            //decrypt OpenSSL !
            var decryptStringCid = Crypter.OpenSSL_DecryptAES(content, GetComputerId());
            var decryptStringPw = Crypter.OpenSSL_DecryptAES(decryptStringCid, CreateMd5String(pass));
            var decyrptData = Convert.FromBase64String(decryptStringPw);
            return System.Text.Encoding.Default.GetString(decyrptData);
        }

        /// <summary>
        /// Turns the text into Encoding.Default bytes and Base64, encrypts that with the MD5 of
        /// pass, then encrypts again with the hashed computer id. Decryption must use the same pass
        /// on the same machine.
        /// </summary>
        public string EnryptSemiSafe(string content, string pass)
        {
            var stringBytes = System.Text.Encoding.Default.GetBytes(content);
            var encodeString = Convert.ToBase64String(stringBytes);
            var encryptStringPw = Crypter.OpenSSL_EncryptAES(encodeString, CreateMd5String(pass));
            var encryptStringCid = Crypter.OpenSSL_EncryptAES(encryptStringPw, GetComputerId());
            return encryptStringCid;
        }

        /// <summary>
        /// MD5 always yields 16 bytes, written as 32 lowercase hex characters, so a 0x0A byte
        /// becomes "0a". Input bytes come from Encoding.Default, so non-ASCII text can hash
        /// differently on platforms whose default encoding differs.
        /// </summary>
        public static string CreateMd5String(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.Default.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }

                string output = sb.ToString();

                if (output.Length < 32)
                {
                    output.PadRight(32, '_');
                }
                else if (output.Length > 32)
                {
                    output = output.Substring(0, 32);
                }

                return output;
            }
        }

        /// <summary>
        /// Deletes the serial and license files only. _Serial and _License in memory keep their
        /// values until ResetLogin or new input replaces them.
        /// </summary>
        public void DeleteLogin()
        {
            try
            {
                System.IO.File.Delete(_SerialFile);
                System.IO.File.Delete(_LicenseFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Guards Init so that paths, ids and the PostDone subscription are set up only once per
        /// instance.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Initialize WebCommunication.
        /// Sets event handler for HTTPComminicator, generates ClientSessionId and ComputerId.
        /// </summary>
        public void Init()
        {
            // The order matters: the paths must exist before GenerateComputerId reads and writes
            // the device file, and the session id must exist before any request is built. The
            // device file goes in the all-users application data folder, or in Unity's persistent
            // data path when that folder is empty.
            if (!_isInitialized)
            {
                _SerialFile = Application.persistentDataPath + "/serial.vr";
                _LicenseFile = Application.persistentDataPath + "/license.vr";
                string LocalAppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                if (String.IsNullOrEmpty(LocalAppFolder))
                {
                    LocalAppFolder = Application.persistentDataPath;
                }
                _ComputerIdFile = LocalAppFolder + "/device.vr";
                _ClientSessionId = GenerateSessionId();
                _ComputerId = GenerateComputerId();

                HTTPCommunicator.Instance.PostDone += PostDone;
                _isInitialized = true;
            }
        }

        //!!! Important for Unity callbacks. 
        private void Start() 
        { 
        }
    }
} //namespace
