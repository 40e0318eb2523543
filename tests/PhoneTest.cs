/*
 * Runs the app through PhoneRuntime inside a folder that belongs to one test, and records every
 * prompt and line of output. The constructor swaps PhoneRuntime's message box, photo and output
 * hooks for the queues and lists below, then points the runtime at the test folder and reloads the
 * settings. Tests queue answers before an action and assert afterwards on Screen or on the stored
 * files. Dispose removes the whole folder. The hooks and AppSettings are static, so the assembly
 * attribute runs the tests one at a time to keep them from overwriting each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using PhoneStandIn;
using PicLocker;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Drives the app on the phone stand-in as the console phone does, with the test's own answers.
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Each test instance gets a fresh folder, so it never sees another test's store or
        /// settings.
        /// </summary>
        protected readonly string Data = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Answers are used in order. Once the queue is empty every prompt gets OK, so a test only
        /// queues the answers that differ from OK.
        /// </summary>
        protected readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();
        /// <summary>
        /// Holds only the captions of the prompts, which tests compare in order.
        /// </summary>
        protected readonly List<string> Asked = new List<string>();
        protected readonly Queue<string> Photos = new Queue<string>();
        protected readonly List<string> Said = new List<string>();

        protected PhoneTest()
        {
            PhoneRuntime.MessageBoxAnswer = (caption, text, button) =>
            {
                Asked.Add(caption);
                return Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
            };
            // An empty photo queue gives an empty path, which the picture tests treat as a
            // cancelled pick.
            PhoneRuntime.PhotoAnswer = prompt => Photos.Count > 0 ? Photos.Dequeue() : "";
            PhoneRuntime.Output = Said.Add;
            PhoneRuntime.UseData(Data);
            // A new process would start with the app's static state cleared.
            AppSettings.ReturnToMyAlbumsPage = AppSettings.PictureImportCompleted = false;
            // These statics survive between Start calls and between tests, so they are cleared
            // here and the settings are loaded after UseData has switched to this test's folder.
            AppSettings.PictureLibrarySharedImage = null;
            AppSettings.LoadAppSettings();
        }

        protected static string Screen { get { return PhoneRuntime.Screen(); } }

        protected void Start(string share = null)
        {
            PhoneRuntime.Start(typeof(App).Assembly, Data, share);
        }

        protected string Store(string path)
        {
            return Path.Combine(Data, "IsolatedStore", path);
        }

        protected string Jpeg(int width, int height, string name = null)
        {
            // The default name holds the size, for example 400 by 300 gives "pic400x300.jpg", and
            // tests later look the picture up in the album under that name.
            string path = Path.Combine(Data, name ?? "pic" + width + "x" + height + ".jpg");
            Directory.CreateDirectory(Data);
            using (var bitmap = new SKBitmap(width, height))
            {
                using (var canvas = new SKCanvas(bitmap))
                    canvas.Clear(SKColors.Orange);
                File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            return path;
        }

        protected void CreateAlbum(string name, string password)
        {
            PhoneRuntime.Bar("add");
            PhoneRuntime.Type("AlbumNameTextBox", name);
            PhoneRuntime.Type("AlbumPasswordTextBox", password);
            PhoneRuntime.Tap("Create");
        }

        protected void Unlock(string name, string password)
        {
            PhoneRuntime.Tap(name);
            PhoneRuntime.Type("AlbumPasswordTextBox", password);
            PhoneRuntime.Tap("Unlock");
        }

        protected void AddPicture(string path)
        {
            Photos.Enqueue(path);
            PhoneRuntime.Bar("add");
        }

        protected static void ShowBar()
        {
            // A double tap toggles the app bar, so it is sent only while no "appbar:" line is on
            // screen.
            if (!Screen.Contains("appbar:"))
                PhoneRuntime.DoubleTap();
        }

        protected string AlbumFolder
        {
            // Takes the first album in the list, which works because each test creates a single
            // album.
            get { return Store(AppSettings.GetAlbumList()[0].Id); }
        }

        public void Dispose()
        {
            if (Directory.Exists(Data))
                Directory.Delete(Data, true);
        }
    }
}
