/*
 * Checks the rules that the picture jobs rely on by calling Encryption and AppSettings directly,
 * with no screens involved: encryption round trips, password hashes, default settings, one-level
 * folder clearing, album add, unlock and delete, and picture sizing. Each test works in the fresh
 * store that PhoneTest sets up. AppSettings keeps the unlocked album in static state that the
 * constructor does not clear, so the tests lock it again when they finish.
 */
using System.IO;
using System.Text;
using PicLocker;
using Xunit;

namespace Tests
{
    // The rules that the jobs rest on, in the app's own code over the phone's store.
    public class RuleTests : PhoneTest
    {
        private AppSettings.Album NewAlbum(string id, string password)
        {
            // The name is taken from the id, and only the hash of the password is kept on the
            // album.
            var album = new AppSettings.Album { Id = id, Name = "Album " + id };
            Encryption.CreatePasswordHash(password, out album.PasswordHash);
            Assert.True(AppSettings.AddAlbum(album));
            return album;
        }

        private void Write(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Store(path)));
            File.WriteAllText(Store(path), "x");
        }

        [Fact]
        public void EncryptionRoundTripsAnySizeAndRefusesAWrongPassword()
        {
            byte[] clear = new byte[1000], encrypted, decrypted;
            // A fixed seed makes the 1000 bytes the same on every run.
            new System.Random(7).NextBytes(clear);
            Assert.True(Encryption.Encrypt(ref clear, out encrypted, "secret"));
            Assert.NotEqual(clear, encrypted);
            Assert.True(Encryption.Decrypt(out decrypted, ref encrypted, "secret"));
            Assert.Equal(clear, decrypted);
            // With the wrong password, decryption reports failure instead of returning other
            // bytes.
            Assert.False(Encryption.Decrypt(out decrypted, ref encrypted, "wrong"));
        }

        [Fact]
        public void PasswordHashIsRefusedForABlankPassword()
        {
            string hash, again;
            // A password made only of spaces counts as blank: it is refused and the hash comes
            // back as "".
            Assert.False(Encryption.CreatePasswordHash("  ", out hash));
            Assert.Equal("", hash);
            Assert.True(Encryption.CreatePasswordHash("secret", out hash));
            Encryption.CreatePasswordHash("secret", out again);
            // The same password gives the same hash each time, which allows an entered password to
            // be checked against the stored hash.
            Assert.Equal(hash, again);
        }

        [Fact]
        public void MissingSettingsGiveAnEmptyListAndDefaultOptions()
        {
            // The fresh folder has no settings, yet loading still succeeds, with no albums and all
            // three options switched on.
            Assert.True(AppSettings.LoadAppSettings());
            Assert.Empty(AppSettings.GetAlbumList());
            Assert.True(AppSettings.showDeleteConfirmation && AppSettings.showExportConfirmation && AppSettings.showExportStatus);
        }

        [Fact]
        public void FoldersAreClearedOneLevelDeep()
        {
            Write("a/file.jpg");
            Write("a/sub/file.jpg");
            // A leading backslash is accepted, and the files in one level of subfolder are removed
            // together with the folder.
            Assert.True(AppSettings.DeleteFolder("\\a"));
            Assert.False(Directory.Exists(Store("a")));

            Write("b/sub/deeper/file.jpg");
            // A folder with a subfolder two levels deep is not deleted, and the call returns
            // false.
            Assert.False(AppSettings.DeleteFolder("b"));

            Write("c/old.jpg");
            // Creating a folder that already exists empties it.
            Assert.True(AppSettings.CreateFolder("\\c"));
            Assert.Empty(Directory.GetFileSystemEntries(Store("c")));
        }

        [Fact]
        public void AlbumsRefuseADuplicateIdAndWrongOrBlankPasswords()
        {
            NewAlbum("a1", "right");
            // A second album with the same id is refused, even with a different name and hash.
            Assert.False(AppSettings.AddAlbum(new AppSettings.Album { Id = "a1", Name = "Other", PasswordHash = "h" }));
            Assert.False(AppSettings.UnlockAlbum("a1", "wrong"));
            Assert.False(AppSettings.UnlockAlbum("a1", " "));
            // Failed unlocks leave no album unlocked.
            Assert.Null(AppSettings.CurrentlyUnlockedAlbum);
            Assert.True(AppSettings.UnlockAlbum("a1", "right"));
            // Locking here keeps this test's unlocked album out of the static state the next test
            // starts with.
            AppSettings.LockAlbum();
        }

        [Fact]
        public void DeletingAnAlbumRemovesItsOwnFolderOnly()
        {
            NewAlbum("a1", "right");
            AppSettings.Album other = NewAlbum("a2", "other");
            Assert.True(AppSettings.UnlockAlbum("a1", "right"));
            // Another album can be deleted while a1 is unlocked. Only its own folder goes, and
            // a1's folder stays.
            Assert.True(AppSettings.DeleteAlbum(other));
            Assert.False(Directory.Exists(Store("a2")));
            Assert.True(Directory.Exists(Store("a1")));
        }

        [Fact]
        public void PicturesNeedAnUnlockedAlbumAndKeepTheirShape()
        {
            // Locking first makes sure no album from an earlier test is still open, so the add
            // must fail.
            AppSettings.LockAlbum();
            Assert.False(AppSettings.AddImageToCurrentlyUnlockedAlbum("p.jpg", File.OpenRead(Jpeg(400, 300))));

            NewAlbum("a1", "right");
            Assert.True(AppSettings.UnlockAlbum("a1", "right"));
            Assert.True(AppSettings.AddImageToCurrentlyUnlockedAlbum("tall.jpg", File.OpenRead(Jpeg(300, 400))));
            // The thumbnail in the unlocked folder can be decoded without decrypting it, and 300
            // by 400 gives 100 by 133.
            var thumbnail = Microsoft.Phone.PictureDecoder.DecodeJpeg(File.OpenRead(Store("unlocked/thumbnails/tall.jpg")));
            Assert.Equal(new[] { 100, 133 }, new[] { thumbnail.PixelWidth, thumbnail.PixelHeight });
            // The resized copy is read through DecryptAlbumImage using a path relative to the
            // album id, and its short side is 800.
            var resized = Microsoft.Phone.PictureDecoder.DecodeJpeg(new MemoryStream(AppSettings.DecryptAlbumImage("a1/resized/tall.jpg")));
            Assert.Equal(new[] { 800, 1066 }, new[] { resized.PixelWidth, resized.PixelHeight });
            AppSettings.LockAlbum();
        }
    }
}
