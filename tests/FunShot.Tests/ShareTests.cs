using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FunShot.NewShare;
using Xunit;

namespace FunShot.Tests
{
    /// <summary>Sharing a shot to the photo sites through the relay, and the accounts in settings.</summary>
    public class ShareTests
    {
        /// <summary>A phone with one saved shot, on the share page's list of sites.</summary>
        private static Phone SharePage()
        {
            // The Phone constructor clears isolated storage by default. The red 384x640 shot is
            // written before Start, so the app finds it as the newest saved picture.
            var phone = new Phone();
            Phone.WritePicture(Path.Combine(phone.Pictures, "FS_00001.jpg"), 384, 640, new[] { SkiaSharp.SKColors.Red });
            return Share(phone);
        }

        /// <summary>Starts the app and opens the share page for the newest shot.</summary>
        private static Phone Share(Phone phone)
        {
            phone.Start();
            // As in the shot tests, appbar 1 opens the recent photos page. Its appbar 0 opens the
            // share page that the next line checks.
            phone.Do("tap btnHelp", "appbar 1", "wait 100", "appbar 0", "wait 100");
            Assert.True(phone.Shows("page /NewShare/ShareSiteListPage.xaml"));
            return phone;
        }

        /// <summary>From the share page, signs in to the password site and opens the upload page.</summary>
        private static void SignInToPhotobucket(Phone phone)
        {
            // List index 0 is the photobucket site, which signs in with an e-mail address and a
            // password typed on the phone.
            phone.Do("select lstSites 0", "type txbEmail alice@example.com", "type pwbPassWord secret", "appbar 0");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml");
        }

        private static void Upload(Phone phone, string title)
        {
            Assert.True(phone.Shows("page /NewShare/ShareUploadDetailPage.xaml"));
            // The picture must already be shown before the title is typed and the upload is
            // started.
            Assert.True(phone.Shows("Image imgPicture \"bitmap"));
            phone.Do("type txbTitle " + title, "appbar 0");
            phone.WaitFor("TextBlock txtTitle \"Uploaded\"");
        }

        private static string Uploaded(Relay relay, string site, string title)
        {
            // Single fails the test when the site folder holds no jpg or more than one. The relay
            // keeps each upload's title in a file named after the picture plus .title.txt.
            string file = Directory.GetFiles(Path.Combine(relay.Uploads, site), "*.jpg", SearchOption.AllDirectories).Single();
            Assert.Equal(title, File.ReadAllText(file + ".title.txt"));
            return file;
        }

        [Fact]
        public void PasswordSiteSignsInWithEmailAndPasswordThenUploads()
        {
            using var relay = new Relay();
            using Phone phone = SharePage();
            // Without a sign-in, choosing photobucket opens its log-in page with the site and the
            // DirectUpload mode in the query.
            phone.Do("select lstSites 0", "wait 100");
            Assert.True(phone.Shows("page /NewShare/ShareLogInPage.xaml?siteID=photobucket&mode=DirectUpload"));

            // Sending with an empty e-mail moves the focus to the e-mail box. Once an address is
            // typed, the focus goes to the password box instead. "tap #0" taps the first shown
            // element by its number.
            phone.Do("appbar 0");
            Assert.True(phone.Shows("TextBox txbEmail (focused)"));
            phone.Do("type txbEmail alice@example.com", "tap #0", "appbar 0");
            Assert.True(phone.Shows("PasswordBox pwbPassWord (focused)"));

            // A wrong password shows the relay's message. btnOK closes it so the password can be
            // typed again on the same page.
            phone.Do("type pwbPassWord wrong", "appbar 0");
            phone.WaitFor("TextBlock txtMessage \"The e-mail address or password is incorrect.\"");
            phone.Do("tap btnOK", "type pwbPassWord secret", "appbar 0");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml");

            Upload(phone, "Holiday");
            string file = Uploaded(relay, "photobucket", "Holiday");
            // The stored file matches the saved shot byte for byte, and its path holds the account
            // and a FunShot folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(phone.Pictures, "FS_00001.jpg")), File.ReadAllBytes(file));
            Assert.Contains(Path.Combine("alice@example.com", "FunShot"), file);
        }

        [Fact]
        public void BrowserSiteSignsInThroughTheSitesPageThenUploads()
        {
            using var relay = new Relay();
            using Phone phone = SharePage();
            // List index 1 is picasa. Before signing in it asks for permission to connect, and its
            // OK button reads Connect.
            phone.Do("select lstSites 1", "wait 100");
            var shown = phone.Show();
            Assert.Contains("TextBlock txtMessage \"Allow FunShot to access your internet connection?\"", shown);
            Assert.Contains("Button btnOK \"Connect\"", shown);

            // Chosen again after the popup was closed, the site still signs in once.
            phone.Do("back", "select lstSites 1", "wait 100", "tap btnOK");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml?siteID=picasa&referer=Login");
            // The title holds & and =, so the exact match on the title file shows that the form
            // encoding carries both.
            Upload(phone, "Sun & sea=fun");
            Uploaded(relay, "picasa", "Sun & sea=fun");
        }

        [Fact]
        public void SignedInSitesGoStraightToUploadAndOnlyKeptOrBrowserSignInsSurviveAQuit()
        {
            using var relay = new Relay();
            using Phone phone = SharePage();
            SignInToPhotobucket(phone);
            // Both sites get signed in during this one run. Choosing photobucket again then goes
            // straight to upload without the log-in page.
            phone.Do("back", "wait 100", "select lstSites 1", "tap btnOK");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml?siteID=picasa");
            phone.Do("back", "wait 100", "select lstSites 0");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml?siteID=photobucket");
            // Share restarts the same Phone without clearing storage, so only what the app kept in
            // storage survives the quit.
            phone.Do("quit");

            // Photobucket did not keep its sign-in; Picasa's, through the browser, is kept.
            Share(phone).Do("select lstSites 1");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml?siteID=picasa");
            phone.Do("back", "wait 100", "select lstSites 0", "wait 100");
            Assert.True(phone.Shows("page /NewShare/ShareLogInPage.xaml"));
            // With chbSave checked, the photobucket sign-in is kept, and after the next restart
            // the site again goes straight to upload.
            phone.Do("type txbEmail alice@example.com", "type pwbPassWord secret", "check chbSave", "appbar 0");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml");
            phone.Do("quit");

            Share(phone).Do("select lstSites 0");
            phone.WaitFor("page /NewShare/ShareUploadDetailPage.xaml?siteID=photobucket");
        }

        [Fact]
        public void SettingsListsTheSitesAndSignsOutAtTheRelay()
        {
            using var relay = new Relay();
            using Phone phone = SharePage();
            SignInToPhotobucket(phone);
            // Two backs return to the main page, where menu 0 opens the settings page.
            phone.Do("back", "wait 100", "back", "wait 100", "menu 0", "wait 100");
            Assert.True(phone.Shows("page /SettingPage.xaml"));

            phone.Do("select lstSites 0");
            phone.WaitFor("page /NewShare/ShareAccountSettingPage.xaml?siteID=photobucket");
            // The account page shows the signed-in address disabled. btnClear signs out and
            // returns to the settings page.
            Assert.True(phone.Shows("TextBox txbEmail \"alice@example.com\" (disabled)"));
            phone.Do("tap btnClear");
            phone.WaitFor("page /SettingPage.xaml");

            phone.Do("select lstSites 0");
            // After the sign-out, choosing photobucket from settings opens its log-in page again.
            phone.WaitFor("page /NewShare/ShareLogInPage.xaml?siteID=photobucket");
            phone.Do("back", "wait 100", "select lstSites 1");
            phone.WaitFor("Button btnOK \"Connect\"");

            // Chosen again after the popup was closed, the site opens its sign-in page once.
            phone.Do("back", "select lstSites 1");
            phone.WaitFor("Button btnOK \"Connect\"");
            phone.Do("tap btnOK");
            phone.WaitFor("page /SettingPage.xaml");

            // Done on a later connection error stays on the page.
            relay.Stop();
            phone.Do("select lstSites 1");
            phone.WaitFor("TextBlock txtMessage \"Cant connect right now to site, please try again later.\"");
            phone.Do("tap btnOK", "wait 100");
            Assert.True(phone.Shows("page /SettingPage.xaml"));
        }

        [Fact]
        public void WithoutTheRelayASignedInSiteShowsTheConnectionErrorAndUploadFails()
        {
            // This Relay has no using because the test stops it by hand after signing in.
            var relay = new Relay();
            using Phone phone = SharePage();
            SignInToPhotobucket(phone);
            relay.Stop();

            // On the upload page, appbar 0 sends the upload, which fails because nothing listens
            // on the relay's port.
            phone.Do("appbar 0");
            phone.WaitFor("TextBlock txtTitle \"Upload Failed\"");
            // Tried again, the upload fails again, and Done leaves the page once.
            phone.Do("back", "appbar 0", "wait 300");
            phone.WaitFor("TextBlock txtTitle \"Upload Failed\"");
            phone.Do("tap btnOK", "wait 100");
            // After the failure, Done leads back to the site list. Choosing photobucket there
            // shows the connection error rather than the upload page.
            Assert.True(phone.Shows("page /NewShare/ShareSiteListPage.xaml"));
            phone.Do("select lstSites 0");
            phone.WaitFor("TextBlock txtMessage \"Cant connect right now to site, please try again later.\"");
        }
    }

    /// <summary>MobileBlogService's requests and answers, against the relay stand-in.</summary>
    public class MobileBlogServiceTests
    {
        [Fact]
        public async Task FailuresKeepTheRelaysCodeAndMessageAndAlbumsAreFoundOrMade()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Phone.ClearStorage();
            using var relay = new Relay();
            var service = new MobileBlogService();

            // A failed log-in keeps the relay's code 102 and its message. A sign-in check after
            // that gives 101, and the album list is null.
            Assert.False(await service.Login("photobucket", "alice@example.com", "nope"));
            Assert.Equal("102", service.GetLastErrorCode());
            Assert.Equal("The e-mail address or password is incorrect.", service.GetLastError());
            Assert.False(await service.LoginCheck("photobucket"));
            Assert.Equal("101", service.GetLastErrorCode());
            Assert.Null(await service.GetAlbumList("photobucket"));

            Assert.True(await service.Login("photobucket", "alice@example.com", "secret"));
            // GetAlbumID finds an album by name or makes one. The first FunShot call makes album1
            // and the second returns it. Other makes album2, so the list has two. The name B&B=1
            // becomes album3 once and is found on the repeat call.
            string made = await service.GetAlbumID("photobucket", "FunShot");
            Assert.Equal("album1", made);
            Assert.Equal(made, await service.GetAlbumID("photobucket", "FunShot"));
            Assert.Equal("album2", await service.GetAlbumID("photobucket", "Other"));
            Assert.Equal(2, (await service.GetAlbumList("photobucket")).Count);
            Assert.Equal("album3", await service.GetAlbumID("photobucket", "B&B=1"));
            Assert.Equal("album3", await service.GetAlbumID("photobucket", "B&B=1"));

            // Signs in and out with the characters that the address and the form use.
            Assert.True(await service.Login("photobucket", "carol+x@example.com", "p&ss#1+"));
            Assert.True(await service.Logout("photobucket", "carol+x@example.com"));

            relay.Stop();
            // With the relay stopped, the check fails and the last error is the connection message
            // instead of a relay code.
            Assert.False(await service.LoginCheck("photobucket"));
            Assert.Equal("Cant connect right now to site, please try again later.", service.GetLastError());
        }

        [Fact]
        public void TheMultipartBodyReadsBackFieldByField()
        {
            var photo = new MemoryStream(new byte[] { 0xFF, 0xD8, 10, 13, 0, 0xFF, 0xD9 });
            // Each query field becomes one form part. The photo field also carries the file name,
            // with the stream's bytes as its data.
            byte[] body = new MobileBlogService().GetParamAsMultiPart("?site=picasa&title=My day&albumId=album1&photo=FS_00002.jpg", photo);
            // The reader is given the boundary string that the service writes, and it returns the
            // parts keyed by field name.
            var parts = MblogServer.Multipart.Read(body, "--MULTIPART-FORM-DATA-BOUNDARY--");
            Assert.Equal(new[] { "albumId", "photo", "site", "title" }, parts.Keys.OrderBy(k => k));
            Assert.Equal("picasa", parts["site"].Text);
            Assert.Equal("My day", parts["title"].Text);
            Assert.Equal("album1", parts["albumId"].Text);
            Assert.Equal("FS_00002.jpg", parts["photo"].FileName);
            // The photo part must come back byte for byte, including its zero and line-break
            // bytes.
            Assert.Equal(photo.ToArray(), parts["photo"].Data);
        }
    }
}
