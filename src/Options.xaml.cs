/*
 * Settings page that mirrors three AppSettings flags in checkboxes and saves each change at once.
 * The constructor swaps in a background image when the theme background is white, Loaded copies
 * the stored flags into the boxes, and each Checked or Unchecked handler sets its flag and then
 * calls SaveAppSettings. Errors are swallowed, so a save that throws leaves the flag changed in
 * memory only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PicLocker
{
    public partial class Options : PhoneApplicationPage
    {
        public Options()
        {
            InitializeComponent();

            Color phoneBackgroundColor = (Color)Application.Current.Resources["PhoneBackgroundColor"];

            // A white PhoneBackgroundColor means the light theme; other themes keep the background
            // set in XAML.
            if (phoneBackgroundColor == Colors.White)
            {
                ImageSourceConverter c = new ImageSourceConverter();

                ImageBrush imageBrush = new ImageBrush();
                imageBrush.ImageSource = (ImageSource)c.ConvertFromString("Images\\Background2.png");

                LayoutRoot.Background = imageBrush;
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting IsChecked raises Checked or Unchecked when it changes the box's state,
                // so loading can rerun a handler that writes the same value back and saves again.
                ShowDeleteConfirmationCheckBox.IsChecked = AppSettings.showDeleteConfirmation;
                ShowExportConfirmationCheckBox.IsChecked = AppSettings.showExportConfirmation;
                ShowExportStatusCheckBox.IsChecked = AppSettings.showExportStatus;
            }
            catch (Exception ex)
            {
            }
        }

        private void ShowDeleteConfirmationCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set before saving so SaveAppSettings sees the new value; the other
                // five handlers keep the same order.
                AppSettings.showDeleteConfirmation = true;

                AppSettings.SaveAppSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void ShowDeleteConfirmationCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecked is the only path that turns this flag off; Loaded never writes
                // settings itself.
                AppSettings.showDeleteConfirmation = false;

                AppSettings.SaveAppSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void ShowExportConfirmationCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                AppSettings.showExportConfirmation = true;

                AppSettings.SaveAppSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void ShowExportConfirmationCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                AppSettings.showExportConfirmation = false;

                AppSettings.SaveAppSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void ShowExportStatusCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                AppSettings.showExportStatus = true;

                AppSettings.SaveAppSettings();
            }
            catch (Exception ex)
            {
            }
        }

        private void ShowExportStatusCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                AppSettings.showExportStatus = false;

                AppSettings.SaveAppSettings();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
