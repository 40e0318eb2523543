/*
 * Asks for the password of the album held in AppSettings.CurrentlySelectedAlbum and opens
 * AlbumView once AppSettings.UnlockAlbum accepts it. The page shares state through static
 * AppSettings fields: it reads ReturnToMyAlbumsPage and CurrentlySelectedAlbum on load, and it
 * clears the unlocked-album fields before each attempt and whenever it leaves by the back key or
 * after an error. Every exit other than a successful unlock goes back when the journal allows it
 * and otherwise navigates to MyAlbums. Three wrong passwords disable further input.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace PicLocker
{
    public partial class UnlockAlbum : PhoneApplicationPage
    {
        /// <summary>
        /// Failed attempts since the last Loaded; the third one disables the password box and the
        /// button.
        /// </summary>
        private int InvalidPasswordCount = 0;

        // Constructor
        public UnlockAlbum()
        {
            InitializeComponent();

            Color phoneBackgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];

            // Same light-theme background swap as the options page.
            if (phoneBackgroundColor == Colors.White)
            {
                ImageSourceConverter c = new ImageSourceConverter();

                ImageBrush imageBrush = new ImageBrush();
                imageBrush.ImageSource = (ImageSource)c.ConvertFromString("Images\\Background2.png");

                LayoutRoot.Background = imageBrush;

                // On the light-theme background image the error text is drawn in white.
                AlbumPasswordErrorMessage.Foreground = new SolidColorBrush(Colors.White);
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When this shared flag is set, the page leaves at once without showing the prompt
                // and without changing the flag.
                if (AppSettings.ReturnToMyAlbumsPage == true)
                {
                    if (NavigationService.CanGoBack == true)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        NavigationService.Navigate(new System.Uri("/MyAlbums.xaml", UriKind.Relative));
                    }
                }
                else
                {
                    if (AppSettings.CurrentlySelectedAlbum != null)
                    {
                        // Only this path makes the content visible again after Unloaded collapsed
                        // it.
                        LayoutRoot.Visibility = System.Windows.Visibility.Visible;

                        AlbumPasswordTextBox.Password = "";
                        AlbumPasswordErrorMessage.Text = "";

                        // Each arrival restarts the failure count.
                        InvalidPasswordCount = 0;

                        AlbumPasswordTextBox.Focus();
                    }
                    else
                    {
                        // No album is selected, so there is nothing to unlock and the page leaves.
                        if (NavigationService.CanGoBack == true)
                        {
                            NavigationService.GoBack();
                        }
                        else
                        {
                            NavigationService.Navigate(new System.Uri("/MyAlbums.xaml", UriKind.Relative));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading resets all five shared unlock fields before leaving;
                // the back key and both click failures use the same reset.
                AppSettings.CurrentlySelectedAlbum = null;
                AppSettings.CurrentlyUnlockedAlbum = null;
                AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                AppSettings.CurrentViewedImageIndex = -1;
                AppSettings.CurrentlyUnlockedAlbumPassword = "";

                if (NavigationService.CanGoBack == true)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(new System.Uri("/MyAlbums.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Clears the selected and unlocked album state so nothing stays recorded as unlocked after
        /// leaving.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            try
            {
                AppSettings.CurrentlySelectedAlbum = null;
                AppSettings.CurrentlyUnlockedAlbum = null;
                AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                AppSettings.CurrentViewedImageIndex = -1;
                AppSettings.CurrentlyUnlockedAlbumPassword = "";

                if (NavigationService.CanGoBack == true)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(new System.Uri("/MyAlbums.xaml", UriKind.Relative));
                }

                // This page navigates itself, so the phone's own back is cancelled.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
            }
        }

        private void UnlockAlbumButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selected album the click does nothing.
                if (AppSettings.CurrentlySelectedAlbum != null)
                {
                    // Earlier unlock state is cleared first, so a failed attempt leaves no album
                    // recorded as unlocked.
                    AppSettings.CurrentlyUnlockedAlbum = null;
                    AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                    AppSettings.CurrentViewedImageIndex = -1;
                    AppSettings.CurrentlyUnlockedAlbumPassword = "";

                    bool valid = true;

                    try
                    {
                        // Only an empty or whitespace-only entry is rejected before UnlockAlbum is
                        // called.
                        if (AlbumPasswordTextBox.Password.Trim().Length <= 0)
                        {
                            AlbumPasswordErrorMessage.Text = "Minimum length is 4 characters!";

                            if (valid == true)
                            {
                                AlbumPasswordTextBox.Focus();
                            }

                            valid = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading the password box throws, validation counts as failed and the
                        // page resets and leaves, as after an unlock error.
                        valid = false;

                        AppSettings.CurrentlySelectedAlbum = null;
                        AppSettings.CurrentlyUnlockedAlbum = null;
                        AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                        AppSettings.CurrentViewedImageIndex = -1;
                        AppSettings.CurrentlyUnlockedAlbumPassword = "";

                        if (NavigationService.CanGoBack == true)
                        {
                            NavigationService.GoBack();
                        }
                        else
                        {
                            NavigationService.Navigate(new System.Uri("/MyAlbums.xaml", UriKind.Relative));
                        }
                    }

                    if (valid == true)
                    {
                        try
                        {
                            // The untrimmed password is passed, so leading or trailing spaces are
                            // part of what is checked.
                            bool unlocked = AppSettings.UnlockAlbum(AppSettings.CurrentlySelectedAlbum.Id, AlbumPasswordTextBox.Password);

                            if (unlocked == true)
                            {
                                NavigationService.Navigate(new System.Uri("/AlbumView.xaml", UriKind.Relative));
                            }
                            else
                            {
                                InvalidPasswordCount++;

                                // Failures one and two clear the box for another try; on the
                                // third, the box and button are disabled and the entry is left as
                                // typed.
                                if (InvalidPasswordCount >= 3)
                                {
                                    AlbumPasswordTextBox.IsEnabled = false;
                                    UnlockAlbumButton.IsEnabled = false;

                                    AlbumPasswordErrorMessage.Text = "Incorrect Password!";
                                }
                                else
                                {
                                    AlbumPasswordErrorMessage.Text = "Incorrect Password!";

                                    AlbumPasswordTextBox.Password = "";
                                    AlbumPasswordTextBox.Focus();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception from UnlockAlbum or from navigation gets the same full
                            // reset and exit as a load failure.
                            AppSettings.CurrentlySelectedAlbum = null;
                            AppSettings.CurrentlyUnlockedAlbum = null;
                            AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                            AppSettings.CurrentViewedImageIndex = -1;
                            AppSettings.CurrentlyUnlockedAlbumPassword = "";

                            if (NavigationService.CanGoBack == true)
                            {
                                NavigationService.GoBack();
                            }
                            else
                            {
                                NavigationService.Navigate(new System.Uri("/MyAlbums.xaml", UriKind.Relative));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Keeps the old content hidden when the page is shown again, until Loaded decides
            // whether to show the prompt.
            LayoutRoot.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
