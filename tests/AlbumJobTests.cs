/*
 * Drives the PicLocker app through PhoneRuntime's app-bar presses, taps and typing, then checks
 * the page text in Screen, which begins with a "== /Page.xaml ==" header or reads "closed" once
 * the app has exited. Answers supplies replies to message boxes in order, Asked records their
 * captions and Said records what tasks reported. A second call to Start within a test restarts the
 * app, so the checks that follow it test what was persisted: albums, names and options.
 */
using System.IO;
using System.Linq;
using System.Windows;
using PhoneStandIn;
using PicLocker;
using Xunit;

namespace Tests
{
    // Jobs 1 to 3 and 10 to 14: the album list, albums and the app's own pages.
    public class AlbumJobTests : PhoneTest
    {
        [Fact]
        public void StartListsTheAlbumsSavedInAnEarlierRun()
        {
            Start();
            Assert.StartsWith("== /MyAlbums.xaml ==", Screen);
            // The first run starts on an empty album list.
            Assert.DoesNotContain("item ", Screen);
            // The album is written straight through AppSettings and saved, so only the restart
            // below can bring it onto the list.
            var album = new AppSettings.Album { Id = "a1", Name = "Trip" };
            Encryption.CreatePasswordHash("pass1", out album.PasswordHash);
            Assert.True(AppSettings.AddAlbum(album));
            AppSettings.SaveAppSettings();

            Start();
            Assert.Contains("item \"Trip\"", Screen);
            Assert.Contains("appbar: add", Screen);
            Assert.Contains("menu: about | options", Screen);
            // Back on the first page ends the app rather than going to an earlier page.
            PhoneRuntime.Back();
            Assert.Equal("closed", Screen);
        }

        [Fact]
        public void CreateAlbumChecksNameAndPasswordThenOpensIt()
        {
            Start();
            PhoneRuntime.Bar("add");
            // Tapping Create with no name typed must give the name error before any password
            // check.
            PhoneRuntime.Tap("Create");
            Assert.Contains("text \"Album needs a name!\"", Screen);
            PhoneRuntime.Type("AlbumNameTextBox", "Trip");
            // " abc " is five characters but is rejected as too short, so the length check counts
            // the password after its spaces are trimmed: three characters, under the minimum of
            // four.
            PhoneRuntime.Type("AlbumPasswordTextBox", " abc ");
            PhoneRuntime.Tap("Create");
            Assert.Contains("text \"Minimum length is 4 characters!\"", Screen);
            PhoneRuntime.Type("AlbumPasswordTextBox", "abcd");
            PhoneRuntime.Tap("Create");
            Assert.StartsWith("== /AlbumView.xaml ==", Screen);
            Assert.Contains("text \"Trip\"", Screen);

            Start();
            Assert.Contains("item \"Trip\"", Screen);
        }

        [Fact]
        public void UnlockTakesTheRightPasswordAndStopsAfterThreeWrongOnes()
        {
            Start();
            CreateAlbum("Trip", "right");
            PhoneRuntime.Bar("lock");
            PhoneRuntime.Tap("Trip");
            PhoneRuntime.Tap("Unlock");
            Assert.Contains("text \"Minimum length is 4 characters!\"", Screen);
            // "wrong" passes the four-character minimum, so this try reaches the password
            // comparison.
            PhoneRuntime.Type("AlbumPasswordTextBox", "wrong");
            PhoneRuntime.Tap("Unlock");
            Assert.Contains("text \"Incorrect Password!\"", Screen);
            PhoneRuntime.Type("AlbumPasswordTextBox", "right");
            PhoneRuntime.Tap("Unlock");
            Assert.StartsWith("== /AlbumView.xaml ==", Screen);

            PhoneRuntime.Bar("lock");
            PhoneRuntime.Tap("Trip");
            // After three wrong tries the Unlock button is disabled, so the right password typed
            // next is ignored and the page stays on UnlockAlbum.
            for (int i = 0; i < 3; i++)
            {
                PhoneRuntime.Type("AlbumPasswordTextBox", "wrong");
                PhoneRuntime.Tap("Unlock");
            }
            Assert.Contains("button \"Unlock\" disabled", Screen);
            PhoneRuntime.Type("AlbumPasswordTextBox", "right");
            PhoneRuntime.Tap("Unlock");
            Assert.StartsWith("== /UnlockAlbum.xaml ==", Screen);
        }

        [Fact]
        public void RenameSavesTheNewName()
        {
            Start();
            CreateAlbum("Trip", "right");
            PhoneRuntime.Bar("update album...");
            Assert.Contains("textbox AlbumNameTextBox \"Trip\"", Screen);
            // A name of a single space counts as no name.
            PhoneRuntime.Type("AlbumNameTextBox", " ");
            PhoneRuntime.Tap("Update");
            Assert.Contains("text \"Album needs a name!\"", Screen);
            PhoneRuntime.Type("AlbumNameTextBox", "Beach");
            PhoneRuntime.Tap("Update");
            Assert.StartsWith("== /AlbumView.xaml ==", Screen);
            Assert.Contains("text \"Beach\"", Screen);
            // Tapping the album title opens the update page as well as the app-bar item does.
            PhoneRuntime.Tap("PageTitle");
            Assert.StartsWith("== /UpdateAlbum.xaml ==", Screen);

            Start();
            Assert.Contains("item \"Beach\"", Screen);
        }

        [Fact]
        public void DeleteAlbumAsksFirstThenRemovesItsFolder()
        {
            Start();
            CreateAlbum("Trip", "right");
            // Read while the album is still open, so the check after deletion refers to this
            // album's folder.
            string folder = AlbumFolder;
            // The first confirmation gets Cancel and leaves the album open; the second finds
            // nothing queued, and the test expects the delete to go ahead.
            Answers.Enqueue(MessageBoxResult.Cancel);
            PhoneRuntime.Bar("delete");
            Assert.StartsWith("== /AlbumView.xaml ==", Screen);
            PhoneRuntime.Bar("delete");
            Assert.Equal(new[] { "Delete Album", "Delete Album" }, Asked);
            Assert.StartsWith("== /MyAlbums.xaml ==", Screen);
            Assert.DoesNotContain("item ", Screen);
            Assert.False(Directory.Exists(folder));
            PhoneRuntime.Back();
            Assert.Equal("closed", Screen);
            Start();
            Assert.DoesNotContain("item ", Screen);
        }

        [Fact]
        public void LockAndBackLeaveNoPlaintext()
        {
            Start();
            CreateAlbum("Trip", "right");
            AddPicture(Jpeg(400, 300));
            // An open album keeps its pictures in the store's "unlocked" folder, and locking must
            // remove that folder.
            Assert.True(Directory.Exists(Store("unlocked")));
            PhoneRuntime.Bar("lock");
            Assert.StartsWith("== /MyAlbums.xaml ==", Screen);
            Assert.False(Directory.Exists(Store("unlocked")));

            Unlock("Trip", "right");
            // Opening picture #1 and backing out twice goes through the picture page, which must
            // leave neither "unlocked" nor "temp" behind.
            PhoneRuntime.Tap("#1");
            PhoneRuntime.Back();
            PhoneRuntime.Back();
            Assert.StartsWith("== /MyAlbums.xaml ==", Screen);
            Assert.False(Directory.Exists(Store("unlocked")) || Directory.Exists(Store("temp")));
        }

        [Fact]
        public void OptionsAreSavedAndFollowed()
        {
            Start();
            PhoneRuntime.Bar("options");
            Assert.Contains("checkbox \"Show delete confirmation\" [x]", Screen);
            // Each tap flips one checkbox: delete confirmation and export status turn off, while
            // export confirmation stays on.
            PhoneRuntime.Tap("Show delete confirmation");
            PhoneRuntime.Tap("Show export status");

            Start();
            PhoneRuntime.Bar("options");
            Assert.Contains("checkbox \"Show delete confirmation\" [ ]", Screen);
            Assert.Contains("checkbox \"Show export confirmation\" [x]", Screen);
            Assert.Contains("checkbox \"Show export status\" [ ]", Screen);
            PhoneRuntime.Back();
            CreateAlbum("Trip", "right");
            // With delete confirmation off, delete removes the album without asking.
            PhoneRuntime.Bar("delete");
            Assert.Empty(Asked);
            Assert.DoesNotContain("item ", Screen);
        }

        [Fact]
        public void AboutOpensTheMailTask()
        {
            Start();
            PhoneRuntime.Bar("about");
            PhoneRuntime.Tap("email feedback");
            // Single also checks that the mail task is the only thing reported.
            Assert.Equal("email to feedback@mail.example: PicLocker Feedback", Said.Single());
        }
    }
}
