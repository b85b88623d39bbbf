/*
 * Shows one full-size image whose address arrives in the "url" query value, and lets the user save
 * a copy to the phone's picture library. Loaded turns on a loading indicator, OnNavigatedTo starts
 * the bitmap fetch, and the opened or failed handler turns the indicator off. The failed handler
 * also shows the error. Saving downloads the same address again through WebClient and stores the
 * stream under a time-based name.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;

namespace LoveWallpapers
{
    public partial class ImagePrev : PhoneApplicationPage
    {
        public ImagePrev()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Image address taken from the navigation query, shared by the preview load and the save
        /// download.
        /// </summary>
        private string MyUrl = "";

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var query = NavigationContext.QueryString;
            if (query.ContainsKey("url"))
            {
                MyUrl = query["url"];
            }

            // If the query has no url key, MyUrl keeps its empty value and this constructor
            // throws, because an empty string is not an absolute URI.
            Uri uri = new Uri(MyUrl, UriKind.Absolute);

            // Both handlers are attached before Source is set, so the result of this load is
            // caught.
            MyImage.ImageOpened += MyImage_ImageOpened;
            MyImage.ImageFailed += MyImage_ImageFailed;
            MyImage.Source = new BitmapImage(uri);

            base.OnNavigatedTo(e);
        }

        private void MyImage_ImageOpened(object sender, RoutedEventArgs e)
        {
            txtProgbarPlaylists.Visibility = Visibility.Collapsed;
            ProgBarPlaylists.IsIndeterminate = false;
            ProgBarPlaylists.Visibility = Visibility.Collapsed;
        }

        private void MyImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            txtProgbarPlaylists.Visibility = Visibility.Collapsed;
            ProgBarPlaylists.IsIndeterminate = false;
            ProgBarPlaylists.Visibility = Visibility.Collapsed;

            MessageBox.Show(e.ErrorException.Message, "Ошибка загрузки!", MessageBoxButton.OK);
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            try{
                
                    txtProgbarPlaylistsSave.Visibility = Visibility.Visible;
                    ProgBarPlaylistsSave.IsIndeterminate = true;
                    ProgBarPlaylistsSave.Visibility = Visibility.Visible;
                
                    WebClient wb = new WebClient();
                    // Runs when the download finishes. On success, args.Result is the response
                    // stream that SavePicture writes into the media library.
                    wb.OpenReadCompleted += delegate(object s, OpenReadCompletedEventArgs args)
                    {
                        if (args.Error == null)
                        {
                            MediaLibrary ml = new MediaLibrary();
                            DateTime dt = DateTime.Now;
                            // The name joins year, month and day with underscores, then runs hour,
                            // minute and second together with no padding or separator.
                            ml.SavePicture("wallpapers" + dt.Year.ToString() + "_" + dt.Month.ToString() + "_" + dt.Day.ToString() + "_" + dt.Hour.ToString() + dt.Minute.ToString() + dt.Second.ToString(), args.Result);

                            // The saved notice stays visible after this point; Loaded is what
                            // collapses it.
                            txtSave.Visibility = Visibility.Visible;

                            txtProgbarPlaylistsSave.Visibility = Visibility.Collapsed;
                            ProgBarPlaylistsSave.IsIndeterminate = false;
                            ProgBarPlaylistsSave.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            txtProgbarPlaylistsSave.Visibility = Visibility.Collapsed;
                            ProgBarPlaylistsSave.IsIndeterminate = false;
                            ProgBarPlaylistsSave.Visibility = Visibility.Collapsed;

                            MessageBox.Show(args.Error.Message, "Ошибка загрузки!", MessageBoxButton.OK);
                        }
                    };
                    // Only starting the request is inside the try. Errors during the download
                    // arrive through args.Error instead of the catch.
                    wb.OpenReadAsync(new Uri(MyUrl, UriKind.Absolute));
            }
            catch (Exception ex)
            {
                txtProgbarPlaylistsSave.Visibility = Visibility.Collapsed;
                ProgBarPlaylistsSave.IsIndeterminate = false;
                ProgBarPlaylistsSave.Visibility = Visibility.Collapsed;

                MessageBox.Show(ex.Message, "Ошибка!", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Shows the preview spinner until ImageOpened or ImageFailed hides it, and clears any
        /// earlier saved notice.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            txtProgbarPlaylists.Visibility = Visibility.Visible;
            ProgBarPlaylists.IsIndeterminate = true;
            ProgBarPlaylists.Visibility = Visibility.Visible;

            txtSave.Visibility = Visibility.Collapsed;
        }
    }
}
