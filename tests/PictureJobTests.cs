/*
 * Drives the picture jobs from start to finish: adding, taking, viewing, deleting and exporting
 * pictures, importing a shared picture, and upgrading an album. Each test starts the app, creates
 * the "Trip" album with password "right", queues photos or answers, and then checks the screen
 * text and the files stored under the album folder. The original, thumbnail and resized files in
 * the album folder are encrypted, so the helpers decrypt them with "right" and decode the JPEG
 * before comparing sizes.
 */
using System.IO;
using System.Linq;
using System.Windows;
using PhoneStandIn;
using PicLocker;
using Xunit;

namespace Tests
{
    // Jobs 4 to 9, 15 and 16: pictures in an album.
    public class PictureJobTests : PhoneTest
    {
        private byte[] Decrypted(string file)
        {
            byte[] encrypted = File.ReadAllBytes(file), clear;
            // Every test uses "right" as its album password, so decryption fails the test if the
            // file was encrypted with anything else.
            Assert.True(Encryption.Decrypt(out clear, ref encrypted, "right"));
            return clear;
        }

        private string Size(string file)
        {
            // The decoded size comes back as text such as "133x100" so it can be compared in one
            // assertion.
            var bitmap = Microsoft.Phone.PictureDecoder.DecodeJpeg(new MemoryStream(Decrypted(file)));
            return bitmap.PixelWidth + "x" + bitmap.PixelHeight;
        }

        [Fact]
        public void AddPictureStoresThreeEncryptedCopies()
        {
            Start();
            CreateAlbum("Trip", "right");
            string picture = Jpeg(400, 300);
            AddPicture(picture);
            // A 400 by 300 picture is scaled by a third to a 133 by 100 thumbnail, with the short
            // side at 100.
            Assert.Contains("image #1 133x100", Screen);
            Assert.Equal("133x100", Size(Path.Combine(AlbumFolder, "thumbnails", "pic400x300.jpg")));
            // The resized copy puts the short side at 800, which scales up here: 400 by 300
            // becomes 1066 by 800.
            Assert.Equal("1066x800", Size(Path.Combine(AlbumFolder, "resized", "pic400x300.jpg")));
            // The copy kept under the original name decrypts to exactly the bytes that were added.
            Assert.Equal(File.ReadAllBytes(picture), Decrypted(Path.Combine(AlbumFolder, "pic400x300.jpg")));

            // The photo queue is now empty, so the pick returns an empty path. Nothing is added,
            // no progress is shown, and the app bar is back.
            PhoneRuntime.Bar("add");
            Assert.DoesNotContain("image #2", Screen);
            Assert.DoesNotContain("progress", Screen);
            Assert.Contains("appbar: add", Screen);
        }

        [Fact]
        public void TakePhotoAddsItThroughTheCamera()
        {
            Start();
            CreateAlbum("Trip", "right");
            Photos.Enqueue(Jpeg(300, 400));
            PhoneRuntime.Bar("camera");
            Assert.Contains("image #1 100x133", Screen);
            Assert.True(File.Exists(Path.Combine(AlbumFolder, "pic300x400.jpg")));
        }

        [Fact]
        public void FullScreenViewFlicksZoomsPansAndTogglesTheBar()
        {
            Start();
            CreateAlbum("Trip", "right");
            AddPicture(Jpeg(300, 400));
            AddPicture(Jpeg(400, 300));
            PhoneRuntime.Tap("#1");
            // The view opens on the resized portrait, 800 by 1066, and shows no app bar at first.
            Assert.Equal("== /AlbumImageView2.xaml ==\nimage #1 800x1066", Screen.Replace("\r", ""));
            // A flick to the right on the first picture has no earlier picture to go to, so the
            // view stays put.
            PhoneRuntime.Flick(500, 0);
            Assert.Contains("image #1 800x1066", Screen);
            // A left flick moves to the landscape picture. The label stays "#1" while the size
            // changes, and a second left flick on the last picture stays put.
            PhoneRuntime.Flick(-500, 0);
            Assert.Contains("image #1 1066x800", Screen);
            PhoneRuntime.Flick(-500, 0);
            Assert.Contains("image #1 1066x800", Screen);
            // A drag does nothing while the picture is not zoomed.
            PhoneRuntime.Drag(10, 20);
            Assert.DoesNotContain("moved", Screen);
            PhoneRuntime.Tap("#1");
            // A tap zooms in by 2 around the centre.
            Assert.Contains("zoomed 2x at 0.5,0.5", Screen);
            PhoneRuntime.Drag(10, 20);
            PhoneRuntime.Drag(5, 0);
            // Drags add up while zoomed: 10 + 5 = 15 across and 20 + 0 = 20 down.
            Assert.Contains("moved 15,20", Screen);
            PhoneRuntime.Flick(500, 0);
            // A right flick would lead back to 800 by 1066, so the unchanged size shows that
            // flicks do not change pictures while zoomed.
            Assert.Contains("image #1 1066x800", Screen);
            PhoneRuntime.Tap("#1");
            Assert.DoesNotContain("zoomed", Screen);
            PhoneRuntime.DoubleTap();
            Assert.Contains("appbar: delete | export | lock", Screen);
            // A vertical flick hides the bar that the double tap showed.
            PhoneRuntime.Flick(0, 300);
            Assert.DoesNotContain("appbar", Screen);
            PhoneRuntime.Rotate(true);
            Assert.Contains("image #1 1066x800", Screen);
            PhoneRuntime.Back();
            Assert.StartsWith("== /AlbumView.xaml ==", Screen);
            PhoneRuntime.Tap("#2");
            PhoneRuntime.DoubleTap();
            PhoneRuntime.Bar("lock");
            Assert.StartsWith("== /MyAlbums.xaml ==", Screen);
            // Locking from the full screen view goes back to the album list and removes the
            // unlocked folder from the store.
            Assert.False(Directory.Exists(Store("unlocked")));
        }

        [Fact]
        public void DeletePictureRemovesItsFilesAndShowsTheNext()
        {
            Start();
            CreateAlbum("Trip", "right");
            AddPicture(Jpeg(300, 400));
            AddPicture(Jpeg(400, 300));
            PhoneRuntime.Tap("#1");
            ShowBar();
            // The first delete is cancelled and the file stays. The second gets OK by default, and
            // both prompts are captioned "Delete Image".
            Answers.Enqueue(MessageBoxResult.Cancel);
            PhoneRuntime.Bar("delete");
            Assert.True(File.Exists(Path.Combine(AlbumFolder, "pic300x400.jpg")));
            ShowBar();
            PhoneRuntime.Bar("delete");
            Assert.Equal(new[] { "Delete Image", "Delete Image" }, Asked);
            Assert.Contains("image #1 1066x800", Screen);
            // The deleted picture may remain as a source file in Data, but no copy of it is left
            // in the store.
            Assert.DoesNotContain(Directory.GetFiles(Data, "pic300x400.jpg", SearchOption.AllDirectories), f => f.Contains("IsolatedStore"));
            ShowBar();
            PhoneRuntime.Bar("delete");
            // Deleting the last picture leaves nothing to show, so the view goes back to the empty
            // album.
            Assert.StartsWith("== /AlbumView.xaml ==", Screen);
            Assert.DoesNotContain("image #", Screen);
        }

        [Fact]
        public void ExportPictureAsksThenSavesTheOriginal()
        {
            Start();
            CreateAlbum("Trip", "right");
            string picture = Jpeg(400, 300);
            AddPicture(picture);
            PhoneRuntime.Tap("#1");
            ShowBar();
            // The cancelled export creates no Pictures folder. The next export raises two prompts,
            // both answered OK by default, so three captions are recorded in total.
            Answers.Enqueue(MessageBoxResult.Cancel);
            PhoneRuntime.Bar("export");
            Assert.False(Directory.Exists(Path.Combine(Data, "Pictures")));
            ShowBar();
            PhoneRuntime.Bar("export");
            Assert.Equal(new[] { "Export Image", "Export Image", "Export Image" }, Asked);
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Path.Combine(Data, "Pictures", "pic400x300.jpg")));
            Assert.DoesNotContain("popup:", Screen);
        }

        [Fact]
        public void ExportAlbumSavesEveryOriginalOnly()
        {
            Start();
            CreateAlbum("Trip", "right");
            string landscape = Jpeg(400, 300), portrait = Jpeg(300, 400);
            AddPicture(landscape);
            AddPicture(portrait);
            PhoneRuntime.Bar("export album...");
            Assert.Equal(new[] { "Export Album", "Export Album" }, Asked);
            // Exactly two files shows that only the originals are exported, with no thumbnails or
            // resized copies.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Data, "Pictures")).Length);
            Assert.Equal(File.ReadAllBytes(landscape), File.ReadAllBytes(Path.Combine(Data, "Pictures", "pic400x300.jpg")));
            Assert.Equal(File.ReadAllBytes(portrait), File.ReadAllBytes(Path.Combine(Data, "Pictures", "pic300x400.jpg")));
            Assert.Contains("appbar: add | camera | delete | lock", Screen);
        }

        [Fact]
        public void SharedPictureIsAddedToTheNextUnlockedAlbum()
        {
            Start();
            CreateAlbum("Trip", "right");
            PhoneRuntime.Bar("lock");

            // Starting with a shared picture asks once to import it before any album is open, and
            // the picture goes into the album that is unlocked next.
            Start(Jpeg(640, 480, "shared.jpg"));
            Assert.Equal(new[] { "Import Picture" }, Asked);
            Unlock("Trip", "right");
            Assert.Contains("image #1 133x100", Screen);

            PhoneRuntime.Bar("lock");
            // The flag stays set between Start calls in one process, so it is cleared to allow a
            // second import.
            AppSettings.PictureImportCompleted = false;
            // Cancelling the import prompt leaves the second shared picture out of the album.
            Answers.Enqueue(MessageBoxResult.Cancel);
            Start(Jpeg(480, 640, "shared2.jpg"));
            Unlock("Trip", "right");
            Assert.DoesNotContain("image #2", Screen);
            Assert.DoesNotContain("100x133", Screen);
        }

        [Fact]
        public void OldAlbumIsUpgradedOnUnlock()
        {
            Start();
            CreateAlbum("Trip", "right");
            AddPicture(Jpeg(400, 300));
            PhoneRuntime.Bar("lock");
            // Removing the thumbnails and resized folders makes the album look like one from
            // before those copies were kept.
            Directory.Delete(Path.Combine(AlbumFolder, "thumbnails"), true);
            Directory.Delete(Path.Combine(AlbumFolder, "resized"), true);

            Unlock("Trip", "right");
            // The upgrade prompt gets OK by default, the missing copies are rebuilt, and the temp
            // folder is removed afterwards.
            Assert.Equal(new[] { "Upgrade Album" }, Asked);
            Assert.Contains("image #1 133x100", Screen);
            Assert.Equal("1066x800", Size(Path.Combine(AlbumFolder, "resized", "pic400x300.jpg")));
            Assert.False(Directory.Exists(Store("temp")));
        }
    }
}
