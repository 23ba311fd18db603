using FenleZa.Utility.BeSharp;

using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;

using Newtonsoft.Json.Linq;

using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;

using Windows.UI.ViewManagement;

namespace FenleZa.Widgets
{
    /// <summary>
    /// Interaction logic for WeatherWidget.xaml
    /// </summary>
    public partial class WeatherWidget : Window, INotifyPropertyChanged
    {
        private void UpdateWeather_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateWeatherData();
        }

        /// <summary>
        /// Reports offline when the ping throws or gets no success reply, so a network that blocks
        /// ping counts as offline too.
        /// </summary>
        private static bool CheckForInternetConnection()
        {
            try
            {
                Ping myPing = new Ping();
                String host = "8.8.8.8";
                PingReply reply = myPing.Send(IPAddress.Parse(host));
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The interval is set before any request, so a failed request still waits the full fifteen
        /// minutes.
        /// </summary>
        private async void UpdateWeatherData()
        {
            if (CheckForInternetConnection())
            {
                // do actual call
                UpdateWeather.Interval = TimeSpan.FromMinutes(15).TotalMilliseconds;
                // The request runs through the Dispatcher because its results are written straight
                // into window controls.
                await Dispatcher.BeginInvoke(new Action(async () =>
                {
                    // Any failure in the request or parsing leaves the previously shown values in
                    // place.
                    try
                    {
                        HttpClient client = new HttpClient();
                        switch (CurrentWeatherType)
                        {
                            case WeatherType.Current:
                            {
                                // With units=metric the temperatures in the response are in
                                // Celsius.
                                var response = await client.GetStringAsync(new Uri("https://api.openweathermap.org/data/2.5/weather?q=" + City + "&units=metric&appid=" + APIKey));
                                data = JObject.Parse(response);
                                RefreshTempUnits();

                                string Description = Convert.ToString(data["weather"][0]["description"]);
                                CurrentWeatherDescriptionTextBlock.Text = Description.FirstCharToUpper();
                                CurrentWeatherLocationTextBlock.Text = Convert.ToString(data["name"]);
                                // Only the first entry of the weather array sets the description
                                // and image.
                                SetWeatherID(Convert.ToInt32(data["weather"][0]["id"]), CurrentWeatherImage);
                                break;
                            }
                            case WeatherType.Hours24:
                            {
                                var response = await client.GetStringAsync(new Uri("https://api.openweathermap.org/data/2.5/forecast?q=" + City + "&units=metric&appid=" + APIKey));
                                data = JObject.Parse(response);
                                RefreshTempUnits();

                                // The forecast response keeps the city name under "city", not at
                                // the top level.
                                Hours24WeatherLocationTextBlock.Text = Convert.ToString(data["city"]["name"]);
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }));
            } else {
                // there is no internet connection available wait for a minute and then check again
                UpdateWeather.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            }
        }
    }
}
