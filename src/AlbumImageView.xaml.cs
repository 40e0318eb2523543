using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using Microsoft.Phone;
using System.IO;
using System.Windows.Media;

namespace PicLocker
{
    /// <summary>
    /// Responsible for showing decrypted images 'full-screen' side by side.
    /// All images of the album are loaded so user can swipe easily between images.
    /// </summary>
    public partial class AlbumImageView : PhoneApplicationPage
    {
        #region Attributes.

        /// <summary>
        /// The margin is applied on all sides of each image, so each image takes ImageWidth + 60
        /// pixels horizontally in the strip.
        /// </summary>
        private const int ImageMargin = 30;
        /// <summary>
        /// These hold the root visual's render size, captured on Loaded, and are used as each
        /// image's size.
        /// </summary>
        private double ImageWidth;
        private double ImageHeight;
        /// <summary>
        /// Set once the strip has been scrolled to the chosen image, so later layout passes do not
        /// scroll it back.
        /// </summary>
        private bool scrolledToImage;
        /// <summary>
        /// This tracks the application bar state, which starts hidden in XAML.
        /// </summary>
        private bool menuBarVisible;

        #endregion





        #region Page methods.



        /// <summary>
        /// Constructor version #1.
        /// </summary>
        public AlbumImageView()
        {
            // Attaches event-handling code to the
            // XAML-defined visual elements on this content page.
            InitializeComponent();


            // Set background color to white if the current theme background is white:
            Color phoneThemeBackgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            // The swipe view uses a plain white background instead of an image when the theme
            // background is white.
            if (phoneThemeBackgroundColor == Colors.White)
            {
                // Otherwise the layout root keeps its transparent XAML background.
                this.LayoutRoot.Background = new SolidColorBrush(Colors.White);
            }
        }




        /// <summary>
        /// Loads when the page loads.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure while loading resets the viewed index and leaves the page.
            try
            {
                // Get current screen resolution:-
                this.ImageWidth = App.Current.RootVisual.RenderSize.Width;
                // The screen size is read on Loaded, after the root visual has been measured; in
                // the constructor it may still be zero.
                this.ImageHeight = App.Current.RootVisual.RenderSize.Height;
                // Both flags are reset on every load, so a reload scrolls to the chosen image
                // again and starts with the bar hidden.
                scrolledToImage = false;
                this.menuBarVisible = false;


                // Load image:-
                LoadAlbumImages();
            }
            catch (Exception ex)
            {
                // Reset this image 'view':-
                AppSettings.CurrentViewedImageIndex = -1;


                // Cleanly return to the 'AlbumView.xaml' page:-
                if (NavigationService.CanGoBack)
                {
                    // Going back returns to the thumbnail page, which reloads its thumbnails when
                    // its Loaded event runs again.
                    NavigationService.GoBack();
                }
                else
                {
                    // Reached only when there is no page to go back to, for example when this page
                    // is the first in the journal.
                    NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
            }
        }



        #endregion





        #region Load album images.




        /// <summary>
        /// Loads all images in this album so the user
        /// can swipe between them.
        /// </summary>
        private void LoadAlbumImages()
        {
            // Errors outside the per-image catch send the user back to the album page.
            try
            {
                //-------------------------------------------------------------------
                // Loop through all image-files stored in album folder.
                // Decrypt and display them.
                //-------------------------------------------------------------------
                if ((AppSettings.PiclockerIsolatedStorageFile.DirectoryExists(AppSettings.CurrentlyUnlockedAlbumFolder)) &&
                    (AppSettings.CurrentlyUnlockedAlbumImageFileList != null))
                {
                    // A negative index or an empty list means there is nothing to show.
                    if ((AppSettings.CurrentViewedImageIndex >= 0) &&
                        (AppSettings.CurrentlyUnlockedAlbumImageFileList.Count > 0))
                    {
                        this.LayoutRoot.Visibility = Visibility.Visible;
                        // Clearing the strip first keeps a reload from appending duplicate images.
                        this.AlbumImagesStackPanel.Children.Clear();
                        // A file that fails keeps an empty slot of the same width, so strip
                        // positions and Tags stay the same as the file list indices.
                        int counter = 0;
                        // Each list entry is opened exactly as stored, as a path relative to the
                        // store root.
                        foreach (string imageFile in AppSettings.CurrentlyUnlockedAlbumImageFileList)
                        {
                            IsolatedStorageFileStream fs = null;
                            try
                            {
                                //-----------------------------------------------------------
                                // Decrypt the image from its file:-
                                // (Done within a 'try ... catch' to handle
                                // possible corruption in encrypted file)
                                //-----------------------------------------------------------
                                Image albumImage = new Image();
                                // The stream is closed on success, and by the catch if decoding
                                // throws.
                                fs = AppSettings.PiclockerIsolatedStorageFile.OpenFile(
                                                imageFile, FileMode.Open, FileAccess.Read);
                                // Every entry is decoded as JPEG, whatever its extension.
                                WriteableBitmap bmp = PictureDecoder.DecodeJpeg(fs);


                                // Prepare new image-item:-
                                albumImage.Source = bmp;
                                // Equal minimum and maximum widths fix each image at screen width,
                                // which is what the scroll-offset arithmetic relies on.
                                albumImage.MaxWidth = this.ImageWidth;
                                albumImage.MinWidth = this.ImageWidth;
                                // The height is only capped at screen height, so the aspect ratio
                                // is kept.
                                albumImage.MaxHeight = this.ImageHeight;
                                // With a 30-pixel margin, each slot is ImageWidth + 60 pixels
                                // wide. For example, a 480-pixel screen gives 540-pixel slots.
                                albumImage.Margin = new Thickness(ImageMargin);
                                albumImage.Tag = counter;
                                albumImage.MouseLeftButtonUp += new MouseButtonEventHandler(albumImage_MouseLeftButtonUp);


                                // Add the new album image-item to already-existing StackPanel:-
                                this.AlbumImagesStackPanel.Children.Add(albumImage);


                                // Close the opened 'IsolatedStorageFileStream' because it is no
                                // longer needed.
                                fs.Close();
                                // The counter is advanced after the Add, so the next image gets
                                // the next index.
                                counter = counter + 1;
                            }
                            catch (Exception ex)
                            {
                                if (fs != null) fs.Close();
                                this.AlbumImagesStackPanel.Children.Add(new Image() { MaxWidth = this.ImageWidth,
                                                MinWidth = this.ImageWidth, Margin = new Thickness(ImageMargin) });
                                counter = counter + 1;
                            }
                        }
                    }


                    // If there are no more images then return to the 'AlbumView.xaml' page:-
                    else
                    {
                        // Reset this image 'view':-
                        AppSettings.CurrentViewedImageIndex = -1;
                        
                        // Cleanly return to the 'AlbumView.xaml' page:-
                        if (NavigationService.CanGoBack)
                        {
                            // Reached when the viewed index is negative or the list is empty.
                            NavigationService.GoBack();
                        }
                        else
                        {
                            // Reached only when there is no page to go back to, for example when
                            // this page is the first in the journal.
                            NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                        }
                    }
                }


                // If there are no more images then return to the 'MyAlbums.xaml' page:-
                else
                {
                    // Reset this image 'view':-
                    AppSettings.CurrentViewedImageIndex = -1;


                    // Ensure that we will return to albums page
                    // if settings to return to Albums page fail and this view
                    // directly occurs:-
                    this.AlbumImagesStackPanel.Children.Clear();
                    // Without the unlocked folder or a file list, the album is locked and the user
                    // is sent to the albums page instead of the thumbnail page.
                    AppSettings.LockAlbum();


                    // Cleanly return to the 'MyAlbums.xaml' page:-
                    if (NavigationService.CanGoBack)
                    {
                        // Reached when the unlocked folder is missing or the file list is null.
                        NavigationService.GoBack();
                    }
                    else
                    {
                        // Reached only when there is no page to go back to, for example when this
                        // page is the first in the journal.
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                    }
                }
            }
            catch (Exception ex)
            {
                // Reset this image 'view':-
                AppSettings.CurrentViewedImageIndex = -1;


                // Cleanly return to the 'AlbumView.xaml' page:-
                if (NavigationService.CanGoBack)
                {
                    // Reached when an error escapes the per-image catch.
                    NavigationService.GoBack();
                }
                else
                {
                    // Reached only when there is no page to go back to, for example when this page
                    // is the first in the journal.
                    NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
            }
        }




        /// <summary>
        /// Toggles the menu bar when an image is tapped.
        /// </summary>
        private void albumImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // menuBarVisible mirrors ApplicationBar.IsVisible, so the two must always be changed
            // together.
            try
            {
                // Hide menu bar if visible:-
                if (menuBarVisible)
                {
                    // Hide the menu bar:-
                    this.ApplicationBar.IsVisible = false;


                    // Set to not visible:-
                    menuBarVisible = false;
                }


                // Otherwise, show it:-
                else
                {
                    // Show the menu bar:-
                    this.ApplicationBar.IsVisible = true;


                    // Set to visible:-
                    menuBarVisible = true;
                }
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Gets called when the device's BACK button is pressed.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The back press is cancelled, so only the navigation below takes place.
            try
            {
                // Clean up the album current contents array:-
                this.AlbumImagesStackPanel.Children.Clear();


                // Reset image index:-
                AppSettings.CurrentViewedImageIndex = -1;


                // Cleanly return to the 'AlbumView.xaml' page:-
                if (NavigationService.CanGoBack)
                {
                    // The viewed index is reset before leaving so the thumbnail page starts with
                    // no image selected.
                    NavigationService.GoBack();
                }
                else
                {
                    // Reached only when there is no page to go back to, for example when this page
                    // is the first in the journal.
                    NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                }
                e.Cancel = true;
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Deals with what the page wants to do when its internal layout changes.
        /// </summary>
        private void AlbumImagesStackPanel_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass, so this handler must be cheap and
            // idempotent.
            try
            {
                // A non-negative index means the strip should open on that image.
                if (AppSettings.CurrentViewedImageIndex >= 0)
                {
                    // ExtentWidth exceeding one screen width shows that more than one image has
                    // been measured, so scrolling before that would be clamped. The flag limits
                    // this to a single scroll.
                    if (!scrolledToImage && AlbumImagesScrollViewer.ExtentWidth > this.ImageWidth)
                    {
                        // The offset is (ImageWidth + 60) × index + 30. For example, with a
                        // 480-pixel screen, index 2 gives 540 × 2 + 30 = 1110.
                        AlbumImagesScrollViewer.ScrollToHorizontalOffset(((this.ImageWidth + (ImageMargin * 2)) *
                                        AppSettings.CurrentViewedImageIndex) + ImageMargin);
                        // After the first successful scroll, the user's own swipes are no longer
                        // overridden.
                        scrolledToImage = true;
                    }
                }
                else
                {
                    // With no chosen image, the strip is held at the start.
                    AlbumImagesScrollViewer.ScrollToHorizontalOffset(0);
                    // Setting the flag here does not stop this branch from running again, because
                    // it is not checked on this branch.
                    scrolledToImage = true;
                }
            }
            catch (Exception ex)
            {
            }
        }



        #endregion





        #region The 'ApplicationBarIconButton's.






        #region Export image from album from here.

        // -----------------------------------------------------------------------------
        //
        // Deals with:-
        //
        // 1) Exporting the currently viewed image to the Phone's Picture Library.
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Deals with what happens when the 'exportImage' button is clicked.
        /// </summary>
        private void exportImageAppBarButton_Click(object sender, EventArgs e)
        {
            // All failures in export are swallowed, so the user sees no status message when one
            // occurs.
            try
            {
                try
                {
                    // Ask for confirmation if set:-
                    MessageBoxResult confirmDialog = MessageBoxResult.No;
                    // The result defaults to No, so when confirmation is on, only an explicit OK
                    // proceeds.
                    if (AppSettings.showExportConfirmation)
                    {
                        confirmDialog = MessageBox.Show("Are you sure you want to export this Image to the Phone's Picture Library?",
                                                                            "Export Image", MessageBoxButton.OKCancel);
                    }
                    // When confirmation is off, the image is exported without asking.
                    if (confirmDialog == MessageBoxResult.OK || !AppSettings.showExportConfirmation)
                    {
                        // Get the currently viewed image:-
                        int currentlyViewedImageIndex = this.GetCurrentlyViewedImageIndex();
                        // -1 means the scroll position matched no image, so nothing is exported.
                        if (currentlyViewedImageIndex > -1)
                        {
                            try
                            {

                                // Export the image from the album:-
                                string exportFile = AppSettings.CurrentlyUnlockedAlbumImageFileList[
                                            currentlyViewedImageIndex].Replace(@"unlocked\", "").Trim();
                                // The "unlocked\" prefix, if present, is removed before the name
                                // is passed on.
                                Boolean exportSuccessful = AppSettings.ExportImageToPicutresLibrary(exportFile);
                                

                                // Report status:-
                                if (AppSettings.showExportStatus)
                                {
                                    // The result is reported only when export status messages are
                                    // turned on.
                                    if (exportSuccessful)
                                    {
                                        // This message appears only when the export call reports
                                        // success.
                                        MessageBox.Show("Image was exported to the Pictures Library", "Export Image", MessageBoxButton.OK);
                                    }
                                    else
                                    {
                                        // This message appears only when the export call reports
                                        // failure.
                                        MessageBox.Show("Image could not be exported to the Pictures Library", "Export Image", MessageBoxButton.OK);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }



        #endregion










        #region Delete image within album from here.

        // -----------------------------------------------------------------------------
        //
        // Deals with:-
        //
        // 1) Deleting the currently viewed image from the album.
        // -----------------------------------------------------------------------------

        /// <summary>
        /// Deals with what happens when the 'deleteImage' button is clicked.
        /// </summary>
        private void deleteImageAppBarButton_Click(object sender, EventArgs e)
        {
            // Any failure during deletion is swallowed, and the strip stays as it was.
            try
            {
                // Ask for confirmation if set:-
                MessageBoxResult confirmDialog = MessageBoxResult.No;
                // The result defaults to No, so when confirmation is on, only an explicit OK
                // proceeds.
                if (AppSettings.showDeleteConfirmation)
                {
                    confirmDialog = MessageBox.Show("Are you sure you want to delete this Image?",
                                                                        "Delete Image", MessageBoxButton.OKCancel);
                }
                // When confirmation is off, the image is deleted without asking.
                if (confirmDialog == MessageBoxResult.OK || !AppSettings.showDeleteConfirmation)
                {
                    // Get the currently viewed image:-
                    int currentlyViewedImageIndex = this.GetCurrentlyViewedImageIndex();
                    // -1 means no image lines up with the scroll position.
                    if (currentlyViewedImageIndex > -1)
                    {
                        // Delete the image from the album:-
                        string deleteFile = AppSettings.CurrentlyUnlockedAlbumImageFileList[
                                                                currentlyViewedImageIndex].Replace(@"unlocked\", "").Trim();
                        // The "unlocked\" prefix, if present, is removed before the name is passed
                        // on.
                        AppSettings.DeleteImageFromCurrentlyUnlockedAlbum(deleteFile);


                        // Remove the delete image from the image list:-
                        this.AlbumImagesStackPanel.Children.RemoveAt(currentlyViewedImageIndex);
                        AppSettings.CurrentlyUnlockedAlbumImageFileList.RemoveAt(currentlyViewedImageIndex);


                        // If there are no more images then return to the 'AlbumView.xaml' page:-
                        if (this.AlbumImagesStackPanel.Children.Count == 0)
                        {
                            // Clean up the album current contents array:-
                            this.ContentGrid.Children.Clear();


                            // Reset image index:-
                            AppSettings.CurrentViewedImageIndex = -1;


                            // Cleanly return to the 'AlbumView.xaml' page:-
                            if (NavigationService.CanGoBack)
                            {
                                // Reached when the last image has been deleted.
                                NavigationService.GoBack();
                            }
                            else
                            {
                                // Reached only when there is no page to go back to, for example
                                // when this page is the first in the journal.
                                NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }




        /// <summary>
        /// Calculate currently viewed image index based on 'HorizontalOffset'.
        /// </summary>
        private int GetCurrentlyViewedImageIndex()
        {
            // The method returns -1 for no valid image.
            int currentlyViewedImageIndex = -1;
            try
            {
                // This inverts the scroll formula and rounds to the nearest slot. For example, an
                // offset of 1110 on a 480-pixel screen gives (1110 − 30) / 540 = 2.
                currentlyViewedImageIndex = (int)Math.Round(
                                (AlbumImagesScrollViewer.HorizontalOffset - ImageMargin) / (this.ImageWidth + (ImageMargin * 2)));
                // Positions before the first image or past the last list entry are rejected.
                if (currentlyViewedImageIndex < 0 || currentlyViewedImageIndex >=
                                    AppSettings.CurrentlyUnlockedAlbumImageFileList.Count)
                {
                    currentlyViewedImageIndex = -1;
                }
            }
            catch (Exception ex)
            {
                // A null file list or any other error also yields -1.
                currentlyViewedImageIndex = -1;
            }
            return currentlyViewedImageIndex;
        }



        #endregion










        /// <summary>
        /// Deals with what happens when the lock album button is clicked.
        /// </summary>
        private void lockAlbumAppBarButton_Click(object sender, EventArgs e)
        {
            // The flag makes the thumbnail page go straight on to the albums page when it is shown
            // again.
            try
            {
                // Ensures that the 'MyAlbums.xaml' page knows that it is returning:-
                AppSettings.ReturnToMyAlbumsPage = true;


                // Clean up the album current contents array:-
                this.AlbumImagesStackPanel.Children.Clear();


                // Reset image index:-
                AppSettings.CurrentViewedImageIndex = -1;


                // Ensure password is relocked and settings are cleaned:-
                AppSettings.LockAlbum();


                // We cannot go back as album is no longer unlocked.
                // Cleanly return to the 'MyAlbums.xaml' page:-
                if (NavigationService.CanGoBack)
                {
                    // The album is locked first, so the thumbnail page, if reached through the
                    // back stack, finds no unlocked album.
                    NavigationService.GoBack();
                }
                else
                {
                    // Reached only when there is no page to go back to, for example when this page
                    // is the first in the journal.
                    NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
            }
        }



        #endregion
    }
}
