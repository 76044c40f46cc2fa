/*
 * Builds the main page from its XAML, and can show a passed integer in a label.
 */
using Plugin.DeviceInfo;
using Plugin.LocalNotifications;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();
		}

        public MainPage(int idMaquina)
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates the label.
            LabelIdMaquina.Text = idMaquina.ToString();
        }
    }
}
