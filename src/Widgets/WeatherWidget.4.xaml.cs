using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Net.Http;

namespace FenleZa.Widgets
{
    /// <summary>
    /// Lógica de interacción para WeatherWidget.xaml
    /// </summary>
    public partial class WeatherWidget : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Redraws the stored readings in the newly chosen unit, using the already-loaded data
        /// without fetching it again. Any CurrentWeatherType other than these two cases changes
        /// nothing.
        /// </summary>
        void RefreshTempUnits()
        {
            switch (CurrentWeatherType)
            {
                case WeatherType.Current:
                    // The current reading goes through the TemperatureNow property, while the
                    // forecast slots write their TextBlocks directly.
                    TemperatureNow = ConvertTemperature((int)data["main"]["temp"]);
                    break;
                // Indexes 0 to 7 require data["list"] to hold at least eight entries. With fewer,
                // the lookup throws partway through, so the earlier slots show the new unit and
                // the later ones keep their old text.
                case WeatherType.Hours24:
                    // DateTime.Parse reads dt_txt with the current culture. Separator is placed
                    // into the format string between the hour and the minutes.
                    Hours24Hour1TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][0]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour1TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][0]["main"]["temp"]);
                    SetWeatherID((int)data["list"][0]["weather"][0]["id"], Hours24Hour1WeatherImage);

                    Hours24Hour2TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][1]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour2TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][1]["main"]["temp"]);
                    SetWeatherID((int)data["list"][1]["weather"][0]["id"], Hours24Hour2WeatherImage);

                    Hours24Hour3TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][2]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour3TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][2]["main"]["temp"]);
                    SetWeatherID((int)data["list"][2]["weather"][0]["id"], Hours24Hour3WeatherImage);

                    Hours24Hour4TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][3]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour4TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][3]["main"]["temp"]);
                    SetWeatherID((int)data["list"][3]["weather"][0]["id"], Hours24Hour4WeatherImage);

                    Hours24Hour5TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][4]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour5TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][4]["main"]["temp"]);
                    SetWeatherID((int)data["list"][4]["weather"][0]["id"], Hours24Hour5WeatherImage);

                    Hours24Hour6TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][5]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour6TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][5]["main"]["temp"]);
                    SetWeatherID((int)data["list"][5]["weather"][0]["id"], Hours24Hour6WeatherImage);

                    Hours24Hour7TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][6]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour7TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][6]["main"]["temp"]);
                    SetWeatherID((int)data["list"][6]["weather"][0]["id"], Hours24Hour7WeatherImage);

                    Hours24Hour8TextBlock.Text = DateTime.Parse(Convert.ToString(data["list"][7]["dt_txt"])).ToString("HH" + Separator + "mm");
                    Hours24Hour8TemperatureTextBlock.Text = ConvertTemperature((int)data["list"][7]["main"]["temp"]);
                    SetWeatherID((int)data["list"][7]["weather"][0]["id"], Hours24Hour8WeatherImage);
                    break;
            }
        }
    }
}
