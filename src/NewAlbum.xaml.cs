/*
 * Collects a name and password for a new album, stores it and opens it straight away. Loaded
 * either goes back toward the album list when AppSettings.ReturnToMyAlbumsPage is set, or clears
 * all shared album state and the form. The create button validates both fields, builds an Album
 * with a hash from Encryption.CreatePasswordHash and a new GUID id, adds and saves it, then
 * unlocks it with the same trimmed password before opening AlbumView.xaml. The back key and
 * Unloaded reset the form and hide the layout, so the page shows nothing stale when it is reached
 * again.
 */
#region Using Directives

using System;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json; 
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;

#endregion 

namespace PicLocker
{
    public partial class NewAlbum : PhoneApplicationPage
    {
        #region Constructors
        /// <summary>  
        /// Constructor  
        /// </summary>  
        public NewAlbum()
        {
            InitializeComponent();
            
            // Same light-theme check as the album list; only the background image changes here.
            Color backgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            if (backgroundColor == Colors.White)
            {
                var imgSourceConverter = new ImageSourceConverter();
                var imageBrush = new ImageBrush();
                imageBrush.ImageSource = imgSourceConverter.ConvertFromString("Images\\Background2.png") as ImageSource;
                LayoutRoot.Background = imageBrush;
            }
        }
        #endregion 
    
        #region Event Handlers
        /// <summary>  
        /// PhoneApplicationPage.Loaded event handler
        /// </summary>  
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            #region Try Block
            try
            {
                // When the flag is set this page only passes through: it goes back without showing
                // the form, and MyAlbums clears the flag on arrival.
                if (AppSettings.ReturnToMyAlbumsPage == true)
                {
                    if (NavigationService.CanGoBack)
                        NavigationService.GoBack();
                    else
                        NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                }
                else
                {
                    #region Load Album Setup Page
                    // Made visible here because Unloaded collapses it; the passing-through branch
                    // above never reaches this line.
                    LayoutRoot.Visibility = Visibility.Visible;

                    // A new album starts from a clean slate: no selected or unlocked album, no
                    // image list, index -1 and an empty password.
                    AppSettings.CurrentlySelectedAlbum = null;
                    AppSettings.CurrentlyUnlockedAlbum = null;
                    AppSettings.CurrentlyUnlockedAlbumImageFileList = null;
                    AppSettings.CurrentViewedImageIndex = -1;
                    AppSettings.CurrentlyUnlockedAlbumPassword = "";

                    AlbumNameTextBox.Text = "";
    			    AlbumNameErrorMessage.Text = "";
                    AlbumPasswordTextBox.Password = "";
                    AlbumPasswordErrorMessage.Text = "";

                    AlbumNameTextBox.Focus();
    			    #endregion
                }
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>  
        /// CreateAlbumButton.Click event handler
        /// </summary>  
        private void CreateAlbumButton_Click(object sender, RoutedEventArgs e)
        {
            #region Try Block

            try
            {
                // Both checks always run, so both error messages can show at once; proceed only
                // records whether either failed.
                bool proceed = true;
                AlbumNameErrorMessage.Text = "";
                AlbumPasswordErrorMessage.Text = "";

                #region Validate Album Name
                // A name of spaces only is treated as empty.
                if (AlbumNameTextBox.Text.Trim().Length <= 0)
                {
                    AlbumNameErrorMessage.Text = "Album needs a name!";
                    proceed = false;
                    AlbumNameTextBox.Focus();
                }
                #endregion

                #region Validate Album Password
                // Length is counted after trimming, so "  ab  " counts as 2 and fails; the trimmed
                // password is also what gets hashed and later unlocked.
                if (AlbumPasswordTextBox.Password.Trim().Length < 4)
                {
                    AlbumPasswordErrorMessage.Text = "Minimum length is 4 characters!";
                    // Takes focus only when the name was valid, so an empty name keeps the focus
                    // given above.
                    if(proceed == true)
                        AlbumPasswordTextBox.Focus();
                    proceed = false;
                }
                #endregion

                #region Create Album
                if (proceed == true)
                {
                    #region Try Block
                    try
                    {
                        AppSettings.Album album = new AppSettings.Album();

                        album.Name = AlbumNameTextBox.Text.Trim();

                        // The hash is written straight into album.PasswordHash through out, which
                        // the language allows only because it is a field rather than a property.
                        Encryption.CreatePasswordHash(AlbumPasswordTextBox.Password.Trim(), out album.PasswordHash);
                        album.Id = Guid.NewGuid().ToString();

                        // A false result is reported against the password field further down.
                        proceed = AppSettings.AddAlbum(album);
                        
                        if (proceed == true)
                        {
                            // Saved before unlocking, so the new album is stored even if the
                            // unlock that follows fails.
                            AppSettings.SaveAppSettings();
                            
                            // Unlocks with the same trimmed password that was hashed, so a typed "
                            // abcd " hashes and unlocks as "abcd".
                            bool unlockResult = AppSettings.UnlockAlbum(album.Id, AlbumPasswordTextBox.Password.Trim());
                            
                            // If the new album can't be unlocked, the user is sent back toward the
                            // list instead of into the album.
                            if (unlockResult == false)
                            {
                                proceed = false;
                                if (NavigationService.CanGoBack)
                                    NavigationService.GoBack();
                                else
                                    NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                            }
                        }
                        else
                        {
                            AlbumPasswordErrorMessage.Text = "Please pick another password!";
                            AlbumPasswordTextBox.Focus();
                        }
                    }
                    catch (Exception) { proceed = false; }
                    #endregion

                    // Opens the album only when it was added and unlocked.
                    if (proceed == true)
                        NavigationService.Navigate(new Uri("/AlbumView.xaml", UriKind.Relative));
                    
                }
                #endregion
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>
        /// Clears the form, then navigates itself: back when there is history, otherwise to the
        /// album list.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            #region Try Block

            try
            {
    			AlbumNameTextBox.Text = "";
    			AlbumNameErrorMessage.Text = "";
                AlbumPasswordTextBox.Password = "";
    			AlbumPasswordErrorMessage.Text = "";

                if (NavigationService.CanGoBack)
                    NavigationService.GoBack();
                else
                    NavigationService.Navigate(new Uri("/MyAlbums.xaml", UriKind.Relative));
                // This page navigates itself, so the phone's own back is cancelled.
                e.Cancel = true;
            }
            catch (Exception) { }
            #endregion
        }

        /// <summary>
        /// Collapsing on unload keeps the layout hidden until Loaded decides whether the form
        /// should appear, so a pass-through with ReturnToMyAlbumsPage set never shows the old form.
        /// </summary>
        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            LayoutRoot.Visibility = Visibility.Collapsed;
        }
      #endregion
    }
}
