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
    public class Photos
    {
        public string Url480Img { get; set; }
        public string Url100Img { get; set; }
    }

    public partial class MainPage : PhoneApplicationPage
    {
        WebClient m_wcGetAudio = null;
        private List<Photos> AudioList;

        public MainPage()
        {
            InitializeComponent();
        }

        private void GetPlaylistData()
        {
            if (m_wcGetAudio == null)
            {
                m_wcGetAudio = new WebClient();
                m_wcGetAudio.DownloadStringCompleted += new DownloadStringCompletedEventHandler(m_wcGetAudio_DownloadStringCompleted);
            }
            try
            {
                m_wcGetAudio.DownloadStringAsync(new Uri(@"http://api.tumblr.com/v2/blog/wallpaperblog.example/posts?api_key=YOUR_API_KEY"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Ошибка!", MessageBoxButton.OK);
            }
        }

        private void m_wcGetAudio_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    txtProgbarPlaylists.Visibility = Visibility.Collapsed;
                    ProgBarPlaylists.IsIndeterminate = false;
                    ProgBarPlaylists.Visibility = Visibility.Collapsed;

                    MessageBox.Show(e.Error.Message.ToString(), "Ошибка загрузки!", MessageBoxButton.OK);
                    return;
                }

                if (e.Result != null)
                {
                    JObject jsonChart = JObject.Parse(e.Result);
                    if (jsonChart["response"].HasValues == true)
                    {
                        AudioList = new List<Photos>();
                        Photos chart = null;

                        for (int i = 0; i < jsonChart["response"]["posts"].Count(); i++)
                        {
                            for (int j = 0; j < jsonChart["response"]["posts"][i]["photos"].Count(); j++)
                            {
                                string sizeMin = "";
                                string sizeMax = "";

                                for (int d = 0; d < jsonChart["response"]["posts"][i]["photos"][j]["alt_sizes"].Count(); d++)
                                {
                                    if (jsonChart["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["width"].ToString().ToString() == "480")
                                    {
                                        sizeMax = jsonChart["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["url"].ToString();
                                    }
                                    if (jsonChart["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["width"].ToString().ToString() == "100")
                                    {
                                        sizeMin = jsonChart["response"]["posts"][i]["photos"][j]["alt_sizes"][d]["url"].ToString();
                                    }
                                }
                                chart = new Photos()
                                {
                                    Url480Img = sizeMax.ToString(),
                                    Url100Img = sizeMin.ToString(),
                                };
                                if (sizeMax != "")
                                    AudioList.Add(chart);
                            }
                        }
                        txtProgbarPlaylists.Visibility = Visibility.Collapsed;
                        ProgBarPlaylists.IsIndeterminate = false;
                        ProgBarPlaylists.Visibility = Visibility.Collapsed;
                        mlstb.ItemsSource = AudioList;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Ошибка!", MessageBoxButton.OK);
            }
        }

        private void mlstb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtProgbarPlaylists.Visibility = Visibility.Collapsed;
            ProgBarPlaylists.IsIndeterminate = false;
            ProgBarPlaylists.Visibility = Visibility.Collapsed;

            // Если вдруг выбрали пустоту, то выходим из метода
            if (mlstb.SelectedIndex == -1)
                return;

            // Здесь получаем выбранные данные
            var item = mlstb.SelectedItem as Photos;

            NavigationService.Navigate(new Uri("/ImagePrev.xaml?url=" + item.Url480Img.ToString(), UriKind.Relative));
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            mlstb.ItemsSource = null;
            GetPlaylistData();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            txtProgbarPlaylists.Visibility = Visibility.Visible;
            ProgBarPlaylists.IsIndeterminate = true;
            ProgBarPlaylists.Visibility = Visibility.Visible;

            GetPlaylistData();
        }
    }
}
