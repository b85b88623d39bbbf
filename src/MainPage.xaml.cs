/*
 * Fetches a blog's posts as JSON, turns each photo that has a 480-pixel-wide variant into a Photos
 * entry, and shows the list in mlstb. Loaded and the refresh button both call GetPostsData. It
 * reuses one WebClient whose completion handler parses the reply, hides the loading indicator and
 * binds the list. Picking an item opens ImagePrev with the 480-pixel address in the url query, and
 * the menu item opens About.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Newtonsoft.Json.Linq;

namespace LoveWallpapers
{
    /// <summary>
    /// One list entry holding the addresses of the 480- and 100-pixel-wide variants of a photo;
    /// Url480Img is non-empty for every entry added to PhotoList.
    /// </summary>
    public class Photos
    {
        public string Url480Img { get; set; }
        public string Url100Img { get; set; }
    }

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Created on first use and then reused, so the completed handler is attached only once.
        /// </summary>
        WebClient m_wcGetPosts = null;
        private List<Photos> PhotoList;

        public MainPage()
        {
            InitializeComponent();
        }

        private void GetPostsData()
        {
            if (m_wcGetPosts == null)
            {
                m_wcGetPosts = new WebClient();
                m_wcGetPosts.DownloadStringCompleted += new DownloadStringCompletedEventHandler(m_wcGetPosts_DownloadStringCompleted);
            }
            // DownloadStringAsync returns at once, so this try only catches errors raised while
            // starting the request.
            try
            {
                m_wcGetPosts.DownloadStringAsync(new Uri(@"http://api.tumblr.com/v2/blog/wallpaperblog.example/posts?api_key=YOUR_API_KEY"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ошибка!", MessageBoxButton.OK);
            }
        }

        private void m_wcGetPosts_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // On a download error, the indicator is hidden and the message shown before
                // returning.
                if (e.Error != null)
                {
                    txtProgbarPlaylists.Visibility = Visibility.Collapsed;
                    ProgBarPlaylists.IsIndeterminate = false;
                    ProgBarPlaylists.Visibility = Visibility.Collapsed;

                    MessageBox.Show(e.Error.Message, "Ошибка загрузки!", MessageBoxButton.OK);
                    return;
                }

                if (e.Result != null)
                {
                    JObject jsonPosts = JObject.Parse(e.Result);
                    if (jsonPosts["response"].HasValues)
                    {
                        // Each successful parse builds a new list that replaces the previous one
                        // rather than adding to it.
                        PhotoList = new List<Photos>();

                        // Walks response.posts[i].photos[j].alt_sizes[d]; each photo yields at
                        // most one entry.
                        for (int i = 0; i < jsonPosts["response"]["posts"].Count(); i++)
                        {
                            for (int j = 0; j < jsonPosts["response"]["posts"][i]["photos"].Count(); j++)
                            {
                                string sizeMin = "";
                                string sizeMax = "";

                                // Widths are compared as text. For alt_sizes widths 500, 480, 250
                                // and 100, Url480Img takes the url of the 480 entry and Url100Img
                                // the url of the 100 entry; if two entries share a width, the
                                // later one wins.
                                for (int d = 0; d < jsonPosts["response"]["posts"][i]["photos"][j]["alt_sizes"].Count(); d++)
                                {
                                    if (jsonPosts["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["width"].ToString() == "480")
                                    {
                                        sizeMax = jsonPosts["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["url"].ToString();
                                    }
                                    if (jsonPosts["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["width"].ToString() == "100")
                                    {
                                        sizeMin = jsonPosts["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["url"].ToString();
                                    }
                                }
                                Photos photo = new Photos()
                                {
                                    Url480Img = sizeMax,
                                    Url100Img = sizeMin,
                                };
                                // A photo without a 480-pixel variant is dropped even when it has
                                // a 100-pixel one, because the preview page is given the larger
                                // address.
                                if (sizeMax != "")
                                    PhotoList.Add(photo);
                            }
                        }
                        txtProgbarPlaylists.Visibility = Visibility.Collapsed;
                        ProgBarPlaylists.IsIndeterminate = false;
                        ProgBarPlaylists.Visibility = Visibility.Collapsed;
                        // The list is bound once, after all posts have been read.
                        mlstb.ItemsSource = PhotoList;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while parsing lands here, and no list is bound for that reply.
                MessageBox.Show(ex.Message, "Ошибка!", MessageBoxButton.OK);
            }
        }

        private void mlstb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The loading indicator is hidden on every selection change, including a cleared
            // selection.
            txtProgbarPlaylists.Visibility = Visibility.Collapsed;
            ProgBarPlaylists.IsIndeterminate = false;
            ProgBarPlaylists.Visibility = Visibility.Collapsed;

            // Если вдруг выбрали пустоту, то выходим из метода
            if (mlstb.SelectedIndex == -1)
                return;

            // Здесь получаем выбранные данные
            var item = mlstb.SelectedItem as Photos;

            // ImagePrev reads this value back from its url query key.
            NavigationService.Navigate(new Uri("/ImagePrev.xaml?url=" + item.Url480Img, UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Clearing the source empties the view while the new download runs.
            mlstb.ItemsSource = null;
            GetPostsData();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            txtProgbarPlaylists.Visibility = Visibility.Visible;
            ProgBarPlaylists.IsIndeterminate = true;
            ProgBarPlaylists.Visibility = Visibility.Visible;

            // Starts the first fetch with the indicator spinning; the completion handler hides it
            // after binding or on error.
            GetPostsData();
        }
    }
}
