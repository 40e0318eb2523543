/*
 * Shows the About page, swapping in a background image under the phone's light theme, and opens a
 * prefilled feedback email from its button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace PicLocker
{
	public partial class About : PhoneApplicationPage
	{
		public About()
		{
			InitializeComponent();
				var background = (System.Windows.Media.Color)Application.Current.Resources["PhoneBackgroundColor"];
				// White PhoneBackgroundColor means the light theme is active; otherwise LayoutRoot
				// keeps its existing background.
				if (background == System.Windows.Media.Colors.White)
				{
					ImageSourceConverter isc = new ImageSourceConverter();
					ImageBrush imgBrush = new ImageBrush();
					imgBrush.ImageSource = (ImageSource)isc.ConvertFromString("Images\\Background2.png");
					LayoutRoot.Background = imgBrush;
				}
		}

		private void EmailFeedbackButton_Click(object sender, RoutedEventArgs e)
		{
			EmailComposeTask emailComposeTask = new EmailComposeTask();
			emailComposeTask.To = "feedback@mail.example";
			emailComposeTask.Subject = "PicLocker Feedback";
			// Show opens the phone's mail composer, where the user can still edit or discard the
			// message.
			emailComposeTask.Show();
		}
	}
}
