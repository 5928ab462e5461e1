/*
 * Keeps the app's list of photo-sharing sites, a queue of photos to upload and the last error, and
 * talks to one blog server over HTTP POST to sign in and out, list or create albums and upload
 * photos. Site settings live in SiteData.dat in isolated storage: Load reads them or falls back to
 * the built-in list, and Save writes them back, which Login and Logout do after a successful
 * reply. Every request carries device headers built from two random IDs that the constructor
 * stores in IMEI.DAT and IMSI.DAT. Each server call parses an XML reply whose response element's
 * status attribute decides success, and failures are stored in error fields shared by all
 * operations, so a later call overwrites an earlier call's error. UploadPhoto needs SetCurrentSite
 * to have chosen a site first, and it turns its query string into a multipart body whose last
 * field carries the image bytes.
 */
using FunShot.NewShare;
using Microsoft.Phone.Info;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Globalization;
using System.Threading.Tasks;

namespace FunShot.NewShare
{
    public class MobileBlogService
    {
        // Singleton
        private class Nested
        {
            /// <summary>
            /// The runtime runs this initializer once, before Instance first returns it, even when
            /// several threads read Instance together; the public constructor still lets other code
            /// make separate instances.
            /// </summary>
            internal static readonly MobileBlogService instance = new MobileBlogService();
        }

        public static MobileBlogService Instance
        {
                get { return Nested.instance; }
        }

        private string mobileblogServerAddress = "mblog.example";

        // Multipart의 start Boundary와 End Boundary
        private const string preBoundary = "--MULTIPART-FORM-DATA-BOUNDARY--";

        /// <summary>
        /// Site chosen by SetCurrentSite; it stays null until a matching ID is found, and
        /// UploadPhoto returns false while it is null.
        /// </summary>
        private SiteData currentSiteData;

        /// <summary>
        /// Photos queued by the AddToUploadPhotos overloads; GetUploadPhotos hands out this same
        /// list object, so changes made through it are seen here.
        /// </summary>
        private List<PhotoData> uploadPhotos = new List<PhotoData>();
        /// <summary>
        /// Starts empty; the constructor does not read storage, so lookups by site ID find nothing
        /// until Load runs or the setter assigns a list.
        /// </summary>
        private List<SiteData> currentSites = new List<SiteData>();
        /// <summary>
        /// Shared by every operation: HttpPostAsync clears both at its start,
        /// HttpPostMultiPartAsync clears only the message, and each failure path overwrites them,
        /// so read them right after the call they describe.
        /// </summary>
        private string lastErrorMessage = "";
        private string lastErrorCode = "";

        public List<SiteData> CurrentSites
        {
            get { return currentSites; }
            set { currentSites = value; }
        }
        
        /// <summary>
        /// Only makes sure the device ID files exist; site data is read later by Load.
        /// </summary>
        public MobileBlogService()
        {
            InitService();
        }

        private void InitService()
        {
            // Only the IMEI file is tested; if it is missing, both IDs are generated again and
            // each is offered for saving by CreateDeviceInfo.
            if (Utility.IsFileExist("IMEI.DAT") == false)
            {
                CreateDeviceInfo();
            }
        }

        /// <summary>
        /// Replaces currentSites with the XML-serialized list in SiteData.dat; if the file is
        /// missing or fails to deserialize, the two built-in sites are used instead, and they are
        /// not written to storage until Save is called.
        /// </summary>
        public void Load()
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists("SiteData.dat"))
                {
                    using (var stream = iso.OpenFile("SiteData.dat", FileMode.Open))
                    {
                        try
                        {
                            var serializer = new XmlSerializer(currentSites.GetType());
                            currentSites = (List<SiteData>)serializer.Deserialize(stream);
                        }
                        catch (Exception)
                        {
                            currentSites = GetPredefinedSiteList();
                            return;
                        }
                    }
                }
                else
                {
                    currentSites = GetPredefinedSiteList();
                }
            }
        }

        /// <summary>
        /// Writes the whole site list, including each site's stored user ID, to SiteData.dat;
        /// CreateFile replaces any existing file, so the last Save wins.
        /// </summary>
        public void Save()
        {
            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = iso.CreateFile("SiteData.dat"))
                {
                    var serializer = new XmlSerializer(currentSites.GetType());
                    serializer.Serialize(stream, currentSites);
                }
            }
        }

        public string GetLastError()
        {
            return lastErrorMessage;
        }

        public string GetLastErrorCode()
        {
            return lastErrorCode;
        }

        public void SetLastErrorCode(string errorcode)
        {
            lastErrorCode = errorcode;
        }
        
        /// <summary>
        /// Updates only the first site whose ID matches; returns false and changes nothing when no
        /// site has that ID.
        /// </summary>
        public bool SetUserIDtoSite(string siteID, string userID)
        {
            for (int i = 0; i < currentSites.Count; i++)
            {
                if (currentSites[i].ID == siteID)
                {
                    currentSites[i].UserID = userID;
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Keeps a reference to the list item itself, so later edits to that SiteData, such as a
        /// user ID set by Login, show through CurrentSite; a failed lookup leaves the previous
        /// choice in place.
        /// </summary>
        public bool SetCurrentSite(string siteID)
        {
            for (int i = 0; i < currentSites.Count; i++)
            {
                if (currentSites[i].ID == siteID)
                {
                    currentSiteData = currentSites[i];
                    return true;
                }
            }
            return false;
        }
        public SiteData CurrentSite
        {
            get { return currentSiteData; }
        }
        
        public void AddToUploadPhotos(PhotoData photo)
        {
            uploadPhotos.Add(photo);
        }

        /// <summary>
        /// A null picture is ignored; otherwise it is queued with its own name, two empty strings
        /// and "FunShot" as the remaining constructor arguments.
        /// </summary>
        public void AddToUploadPhotos(Picture picture)
        {
            if (picture != null)
            {
                uploadPhotos.Add(new PhotoData(picture.Name, "", "", "FunShot", picture));
            }
        }
        public List<PhotoData> GetUploadPhotos()
        {
            return uploadPhotos;
        }
        /// <summary>
        /// Removes only the first item equal to photoData; a photo not in the queue is ignored.
        /// </summary>
        public void RemoveFromUploadPhotos(PhotoData photoData)
        {
            uploadPhotos.Remove(photoData);
        }
        public void ClearUploadPhotos()
        {
            uploadPhotos.Clear();
        }

        #region Device Information
        /// <summary>
        /// Makes two random IDs and writes each to its file as UTF-8 text unless it contains the
        /// tested run of zeros; a skipped IMEI file makes InitService try again on the next start,
        /// and a skipped IMSI file leaves GetIMSI returning its default.
        /// </summary>
        private void CreateDeviceInfo()
        {
            Encoding textEncoding = System.Text.Encoding.UTF8;
            string imei = CreateIMEI();
            string imsi = CreateIMSI();

            if (!imei.Contains("00000000"))
            {
                Utility.SaveByteAsFile("IMEI.DAT", textEncoding.GetBytes(imei));
            }

            if (!imsi.Contains("0000000"))
            {
                Utility.SaveByteAsFile("IMSI.DAT", textEncoding.GetBytes(imsi));
            }
        }
        /// <summary>
        /// Thirty-two lowercase hex digits: a new GUID with its hyphens removed; CreateIMSI builds
        /// its value the same way, so the two IDs are independent.
        /// </summary>
        private string CreateIMEI()
        {
            return Guid.NewGuid().ToString().Replace("-", "");
        }
        private string CreateIMSI()
        {
            return Guid.NewGuid().ToString().Replace("-", "");
        }
        /// <summary>
        /// Returns the stored ID, or the default string when the file is missing; text holding a
        /// bell character ('\a') is split and its second piece used, while files written by
        /// CreateDeviceInfo hold no such character, so their whole text is returned.
        /// </summary>
        private string GetIMEI()
        {
            string imei = "000000000000000";

            if (Utility.IsFileExist("IMEI.DAT"))
            {
                MemoryStream ms = new MemoryStream(Utility.ReadFileAsByte("IMEI.DAT"));
                StreamReader sr = new StreamReader(ms);


                String buffer = sr.ReadToEnd();
                char[] separator = { '\a' };
                string[] values = buffer.Split(separator);

                if (values.Length > 1)
                {
                    imei = values[1];   // 0은 Product Code
                }
                else
                {
                    imei = buffer;
                }
            }
            return imei;
        }
        /// <summary>
        /// Same reading rule as GetIMEI, applied to IMSI.DAT with its own default.
        /// </summary>
        private string GetIMSI()
        {
            string imsi = "00000000000000000";

            if (Utility.IsFileExist("IMSI.DAT"))
            {
                MemoryStream ms = new MemoryStream(Utility.ReadFileAsByte("IMSI.DAT"));
                StreamReader sr = new StreamReader(ms);


                String buffer = sr.ReadToEnd();
                char[] separator = { '\a' };
                string[] values = buffer.Split(separator);

                if (values.Length > 1)
                {
                    imsi = values[1];   // 0은 Product Code
                }
                else
                {
                    imsi = buffer;
                }
            }
            return imsi;
        }
        /// <summary>
        /// Reads the device name from the phone's extended properties; MakeRequestHeaders sends it
        /// as the model header.
        /// </summary>
        public string GetDeviceName()
        {
            return DeviceExtendedProperties.GetValue("DeviceName").ToString();
        }
        private string GetNationalCode()
        {
            String cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
            // The region is the last part of the name ("zh-Hans-CN" gives "CN"); a name without one gives "".
            return cultureName.Split('-').Skip(1).LastOrDefault() ?? "";
        }
        /// <summary>
        /// Two-letter ISO 639-1 language of the current culture, for example "en" for "en-US"; sent
        /// as the language header.
        /// </summary>
        private string GetLanguageCode()
        {
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }
        #endregion

        #region HTTP Service

        /// <summary>
        /// Adds the five device headers sent with every request; both ID files are read again on
        /// each call rather than cached.
        /// </summary>
        private void MakeRequestHeaders(HttpWebRequest httpRequest)
        {
            httpRequest.Headers["userNo"] = GetIMSI();
            httpRequest.Headers["imeiNo"] = GetIMEI();
            httpRequest.Headers["model"] = GetDeviceName();
            httpRequest.Headers["nation"] = GetNationalCode();
            httpRequest.Headers["language"] = GetLanguageCode();
        }

        /// <summary>
        /// Posts to uri and returns the raw response stream, which the caller must dispose, or null
        /// after any exception, with a resource connection message stored. Both error fields are
        /// cleared first, so a caller that gets a stream finds them empty until it records its own
        /// result. Callers that pass no form put their parameters in the URI's query string, and no
        /// body is written.
        /// </summary>
        private async Task<Stream> HttpPostAsync(string uri, string form = null)
        {
            lastErrorMessage = "";
            lastErrorCode = "";

            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                // A fresh cookie container per request means no cookies from an earlier call are
                // sent; the container is dropped with the request.
                httpRequest.CookieContainer = new CookieContainer();

                MakeRequestHeaders(httpRequest);

                // Sign-in details go in the form body, so that they are not part of the address.
                if (form != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(form);
                    using (var requestStream = await httpRequest.GetRequestStreamAsync())
                    {
                        await requestStream.WriteAsync(body, 0, body.Length);
                    }
                }

                // Awaited after the body is fully written and its stream disposed, since the
                // request must be complete before its response can be read.
                var response = await httpRequest.GetResponseAsync();


                return response.GetResponseStream();
            }
            catch (Exception)
            {
                lastErrorMessage = FunShot.Resources.Resource.WP7_FUNSHOT_ERRMSGCONNECT;
            }

            return null;
        }

        /// <summary>
        /// Turns the query string built by UploadPhoto into a multipart/form-data body. The first
        /// character is dropped, so param must start with one character such as '?'. Each
        /// '&amp;'-separated pair becomes a part opened by the boundary line; every pair but the
        /// last is a text field, and the last pair becomes the file part filled from stream. For
        /// "?site=a&amp;photo=b.jpg" the body holds field site with value a, then part photo with
        /// filename b.jpg, type image/pjpeg and the image bytes, then the closing boundary. Returns
        /// null for null param or after any exception, keeping its message.
        /// </summary>
        public byte[] GetParamAsMultiPart(string param, Stream stream)
        {
            try
            {
                if (param == null) return null;

                byte[] buffer = null;
                Encoding textEncoding = System.Text.Encoding.UTF8;
                MemoryStream ms = new MemoryStream();
                // Every delimiter line in the body is "--" plus the boundary declared in the
                // Content-Type header; the closing delimiter adds another "--" further down.
                string boundary = "--" + preBoundary;
                param = param.Substring(1, param.Length - 1);

                string[] pairs = param.Split('&');
                for (int i = 0; i < pairs.Length; i++)
                {
                    // Splitting happens before unescaping, so an escaped '=' (%3D) inside a value
                    // stays in value[1]; each pair must contain '=', since value[1] is read for
                    // every part.
                    string[] value = Array.ConvertAll(pairs[i].Split('='), Uri.UnescapeDataString);

                    buffer = textEncoding.GetBytes(boundary);
                    ms.Write(buffer, 0, buffer.Length);

                    // Position decides the part type: the last pair is taken as the file, so
                    // callers must put the photo name last.
                    if (i == pairs.Length - 1)
                    {
                        // Each header block starts with a line break that ends the boundary line
                        // before it, and ends with an empty line separating headers from content.
                        StringBuilder sb = new StringBuilder();

                        sb.AppendLine();
                        sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"",
                            value[0], value[1]);
                        sb.AppendLine();
                        sb.AppendLine("Content-Type: image/pjpeg");
                        sb.AppendLine();


                        buffer = textEncoding.GetBytes(sb.ToString());
                        ms.Write(buffer, 0, buffer.Length);

                        if (stream != null)
                        {
                            // The whole image is read into memory at once; the stream must report
                            // its Length and sit at its start, or ReadExactly runs out of data and
                            // throws.
                            byte[] photoBytes = new byte[stream.Length];
                            stream.ReadExactly(photoBytes, 0, (int)stream.Length);
                            ms.Write(photoBytes, 0, photoBytes.Length);

                            // The line break after the image bytes puts the closing boundary on
                            // its own line.
                            StringBuilder sb2 = new StringBuilder();
                            sb2.AppendLine();

                            buffer = textEncoding.GetBytes(sb2.ToString());
                            ms.Write(buffer, 0, buffer.Length);
                        }
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine();
                        sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"",
                            value[0]);
                        sb.AppendLine();
                        sb.AppendLine();
                        // AppendLine after the value likewise puts the next boundary on a new
                        // line.
                        sb.AppendLine(value[1]);

                        buffer = textEncoding.GetBytes(sb.ToString());
                        ms.Write(buffer, 0, buffer.Length);
                    }
                }

                string boundaryEnd = boundary + "--";
                buffer = textEncoding.GetBytes(boundaryEnd);
                ms.Write(buffer, 0, buffer.Length);

                // Copies the built body out of the MemoryStream; rewinding to 0 first is needed
                // because writing left the position at the end.
                byte[] bodyContents = new byte[(int)ms.Length];

                ms.Position = 0;
                ms.Read(bodyContents, 0, bodyContents.Length);
                ms.Close();

                return bodyContents;

            }
            catch (Exception ex)
            {
                lastErrorMessage = ex.Message;
            }

            return null;
        }

        /// <summary>
        /// Sends param and stream as one multipart POST and returns the response stream, or null
        /// after any failure, with the exception's message stored. The boundary in Content-Type
        /// must match the one GetParamAsMultiPart writes. Cancellation is checked after the request
        /// stream opens, after the body is written and after the response arrives; the
        /// OperationCanceledException it throws lands in the general catch, so the caller sees null
        /// rather than an exception. With a null stream no body is written.
        /// </summary>
        public async Task<Stream> HttpPostMultiPartAsync(string address, string param, Stream stream, CancellationToken ct)
        {
            lastErrorMessage = "";

            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(address);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "multipart/form-data; boundary=" + preBoundary;

                MakeRequestHeaders(httpRequest);

                var requestStream = await httpRequest.GetRequestStreamAsync();

                ct.ThrowIfCancellationRequested();
                if (stream != null)
                {
                    var bodyContents = GetParamAsMultiPart(param, stream);
                    await requestStream.WriteAsync(bodyContents, 0, bodyContents.Length);
                    ct.ThrowIfCancellationRequested();
                    requestStream.Close();
                }
                
                var response = await httpRequest.GetResponseAsync();

                ct.ThrowIfCancellationRequested();

                return response.GetResponseStream();
            }
            catch (WebException e2)
            {
                lastErrorMessage = e2.Message;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }


            return null;
        }

        #endregion

        #region Processing Functions

        /// <summary>
        /// Sends the site, user ID and password as a URL-encoded form body. An "ok" status stores
        /// the user ID on the matching site and saves the list; a "failure" status stores the
        /// server's error code and text. Any other status, a null stream or a reply without a
        /// response element returns false with the error fields left as HttpPostAsync cleared them;
        /// parse errors and missing elements or attributes are caught and their message stored.
        /// </summary>
        public async Task<bool> Login(string siteID, string userID, string password)
        {
            try
            {
                string uri;
                string param;
 
                uri = "http://" + mobileblogServerAddress + "/mblog/v1/auth/login";
                param = "site=" + Uri.EscapeDataString(siteID) + "&userId=" + Uri.EscapeDataString(userID) + "&password=" + Uri.EscapeDataString(password);

                using (var stream = await HttpPostAsync(uri, param))
                {
                    if (stream != null)
                    {
                        // XDocument.Load reads the whole reply; a body that is not valid XML
                        // throws and is caught below.
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            // Contains, not equality, so any status text holding "ok" counts as
                            // success; the same test appears in each call below.
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                SetUserIDtoSite(siteID, userID);
                                Save();
                                return true;
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Asks the server to start an OAuth sign-in and returns the call_back_url from its reply;
        /// every failure path returns "". The site ID goes into the query string as given, without
        /// escaping.
        /// </summary>
        public async Task<string> LoginOAuth(string siteID)
        {
            String redirection = "";

            try
            {
                string uri;
                string param;

                uri = "http://" + mobileblogServerAddress + "/mblog/v1/oauth/login";
                param = "?site=" + siteID + "&skipResult=true";

                using (var stream = await HttpPostAsync(uri + param))
                {
                    if (stream != null)
                    {
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                redirection = xdoc.Element("response").Element("call_back_url").Value;
                                return redirection;
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
                return "";
            }

            return redirection;
        }

        /// <summary>
        /// Works like Login with the same form encoding; on success the site's user ID is reset to
        /// "" and the list saved, which marks the site as signed out.
        /// </summary>
        public async Task<bool> Logout(string siteID, string userID)
        {
            try
            {
                string uri;
                string param;

                uri = "http://" + mobileblogServerAddress + "/mblog/v1/auth/logout";
                param = "site=" + Uri.EscapeDataString(siteID) + "&userId=" + Uri.EscapeDataString(userID);

                using (var stream = await HttpPostAsync(uri, param))
                {
                    if (stream != null)
                    {
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                SetUserIDtoSite(siteID, "");
                                Save();
                                return true;
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for an "ok" status; false covers failure replies, other statuses and
        /// connection or parse errors alike, so GetLastError and GetLastErrorCode must be read to
        /// tell them apart.
        /// </summary>
        public async Task<bool> LoginCheck(string siteID)
        {
            try
            {
                string uri;
                string param;

                uri = "http://" + mobileblogServerAddress + "/mblog/v1/auth/logincheck";
                param = "?site=" + siteID;

                using (var stream = await HttpPostAsync(uri + param))
                {
                    if (stream != null)
                    {
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                return true;
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }

            return false;
        }

        /// <summary>
        /// Creates an album and returns the id attribute of the reply's album element; "" means it
        /// was not created.
        /// </summary>
        public async Task<string> CreateAlbum(string siteName, string albumName)
        {
            try
            {
                string uri;
                string param;

                uri = "http://" + mobileblogServerAddress + "/mblog/v1/mkalbum";
                param = "?site=" + siteName + "&albumName=" + Uri.EscapeDataString(albumName);

                using (var stream = await HttpPostAsync(uri + param))
                {
                    if (stream != null)
                    {
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                return xdoc.Element("response").Element("album").Attribute("id").Value;
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }

            return "";
        }

        /// <summary>
        /// Returns every album element anywhere in the reply as AlbumData, in document order; null
        /// signals a failed request, so an empty list means the site has no albums.
        /// </summary>
        public async Task<List<AlbumData>> GetAlbumList(string siteID)
        {
            try
            {
                string uri;
                string param;

                uri = "http://" + mobileblogServerAddress + "/mblog/v1/albums";
                param = "?site=" + siteID;

                using (var stream = await HttpPostAsync(uri + param))
                {
                    if (stream != null)
                    {
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                return xdoc.Descendants("album").Select(item => new AlbumData(item)).ToList();
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }

            return null;
        }

        /// <summary>
        /// Builds a new list on each call, so changes to the result never alter the defaults; Load
        /// falls back to it.
        /// </summary>
        public List<SiteData> GetPredefinedSiteList()
        {
            return new List<SiteData>() 
            {
                new SiteData() { ID="photobucket", Name="Photobucket", IsOAuthLogin=false, IsSupportTitle=true, IsSupportContents=false, IsSupportAlbum=true},
                new SiteData() { ID="picasa", Name="Picasa", IsOAuthLogin=true, IsSupportTitle=true, IsSupportContents=false, IsSupportAlbum=true}
            };
        }

        /// <summary>
        /// Finds an album by title, creating it when none matches. Items are checked in list order,
        /// and for "photobucket" a title that merely contains albumName also matches, so when
        /// looking up "Trip" an earlier "Trip 2" wins over a later exact "Trip". A failed list
        /// request (null) also leads to creation, and "" comes back if creation fails too.
        /// </summary>
        public async Task<string> GetAlbumID(string siteID, string albumName)
        {
            var albumList = await GetAlbumList(siteID);

            if (albumList != null)
            {
                for (int i = 0; i < albumList.Count; i++)
                {
                    if (albumList[i].Title == albumName) return albumList[i].ID;

                    //html encode 이슈가 있으므로 부분 스트링 비교하여 처리한다.
                    if (siteID == "photobucket" && albumList[i].Title.Contains(albumName)) return albumList[i].ID;
                }
            }

            var id = await CreateAlbum(siteID, albumName);

            return id;
        }

        /// <summary>
        /// Uploads one photo to siteData's site and returns true on an "ok" reply, or false at once
        /// if no site was chosen with SetCurrentSite. Title, content and album fields are added
        /// only when the site supports them; the album lookup may create an album and can add an
        /// albumId of "". The photo name must stay last, because GetParamAsMultiPart turns the
        /// final pair into the file part.
        /// </summary>
        public async Task<bool> UploadPhoto(SiteData siteData, PhotoData photoData, CancellationToken ct)
        {
            try
            {
                if (currentSiteData == null || photoData == null) return false;

                string uri = "http://" + mobileblogServerAddress + "/mblog/v1/upload";
                string param = "?site=" + siteData.ID;

                if (siteData.IsSupportTitle)
                {
                    param += "&title=" + Uri.EscapeDataString(photoData.Title);
                }
                if (siteData.IsSupportContents)
                {
                    param += "&content=" + Uri.EscapeDataString(photoData.Content);
                }

                if (siteData.IsSupportAlbum)
                {
                    var albumID = await GetAlbumID(siteData.ID, photoData.AlbumName);

                    param += "&albumId=" + Uri.EscapeDataString(albumID) + "&albumName=" + Uri.EscapeDataString(photoData.AlbumName);
                }

                // groupKey is the current local time as text and is added without escaping; the
                // trailing '&' joins the photo pair that follows.
                param += "&tags=&mimetype=image/jpeg&type=P&groupKey=" + DateTime.Now.ToLongTimeString() + "&groupItemNum=1&groupCnt=1&";
                param += "photo=" + Uri.EscapeDataString(photoData.Name);
                
                // Both streams are disposed on leaving the block; a null response stream is
                // allowed by using and simply fails the check below.
                using (Stream image = photoData.Photo.GetImage(), stream = await HttpPostMultiPartAsync(uri, param, image, ct))
                {
                    if (stream != null)
                    {
                        XDocument xdoc = XDocument.Load(stream);

                        if (xdoc.Element("response") != null)
                        {
                            if (xdoc.Element("response").Attribute("status").Value.Contains("ok"))
                            {
                                return true;
                            }
                            else if (xdoc.Element("response").Attribute("status").Value.Contains("failure"))
                            {
                                lastErrorCode = xdoc.Element("response").Element("error").Attribute("code").Value;
                                lastErrorMessage = xdoc.Element("response").Element("error").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;
            }

            return false;
        }

        #endregion
    }
}
