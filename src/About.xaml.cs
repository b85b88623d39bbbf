/*
 * Code-behind for an information page whose two buttons hand off to phone launchers: one opens a
 * fixed web profile in the browser, and the other opens a prefilled email draft.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace LoveWallpapers
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri("https://twitter.com/sample_dev", UriKind.Absolute);

            webBrowserTask.Show();
        }

        /// <summary>
        /// The draft only opens in the mail app, where the user can edit it; nothing is sent until
        /// they confirm it there.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "developer@mail.example";
            emailComposeTask.Subject = "FlowerWallpapers";
            emailComposeTask.Body = "text";
            emailComposeTask.Show();
        }
    }
}
