/*
 * Defines cell templates for a data grid: two show read-only text taken from a row property, and
 * three show editable quantity fields whose edits are written back to the row. The factories only
 * build views, and binding to row data is left to each cell's BindingContext. ViewModel_Operario
 * separately fills a bindable list of languages from Ajustes.
 */
using Telerik.XamarinForms.DataGrid;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications;
using Newtonsoft.Json;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.Auxiliares;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarHMICantidades : ContentPage
    {
        /// <summary>
        /// The factory lambda runs each time the template is instantiated, so every cell gets its
        /// own Grid and Label, and the string is the binding path on the row object.
        /// </summary>
        private static readonly DataTemplate plantillaNombreMaquina = new DataTemplate(() => CrearCeldaTexto("nombreMaquina"));

        private static readonly DataTemplate plantillaNombreOperario = new DataTemplate(() => CrearCeldaTexto("nombreOperario"));

        private static readonly DataTemplate plantillaCantidadTerminada = new DataTemplate(() => CrearCeldaCantidad("cantidadTerminada"));

        private static readonly DataTemplate plantillaCantidadAchatarrada = new DataTemplate(() => CrearCeldaCantidad("cantidadAchatarrada"));

        private static readonly DataTemplate plantillaCantidadApartada = new DataTemplate(() => CrearCeldaCantidad("cantidadApartada"));

        /// <summary>
        /// The label is the grid's only child, so Grid.SetRow only confirms the default row.
        /// </summary>
        private static View CrearCeldaTexto(string ruta)
        {
            Grid grid = new Grid();
            Label etiqueta = new Label
            {
                Margin = new Thickness(0, 15, 0, 0),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(etiqueta, 0);
            etiqueta.SetBinding(Label.TextProperty, ruta);
            grid.Children.Add(etiqueta);
            return grid;
        }

        private static View CrearCeldaCantidad(string ruta)
        {
            Grid grid = new Grid();
            Entry entrada = new Entry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Background = new SolidColorBrush(Color.FromHex("#90808d96"))
            };
            Grid.SetColumn(entrada, 0);
            // TwoWay means text typed into the Entry is pushed back to the named property on the
            // row item.
            entrada.SetBinding(Entry.TextProperty, ruta, BindingMode.TwoWay);
            grid.Children.Add(entrada);
            return grid;
        }
    }

    public class ViewModel_Operario
    {
        public ViewModel_Operario()
        {
            Dictionary<string, string> idiomas = Ajustes.getIdiomas();

            // The collection is filled once here, from the dictionary as converted by
            // Ajustes.ToList.
            Items = new ObservableCollection<Idioma>(Ajustes.ToList(idiomas));

        }
        public ObservableCollection<Idioma> Items { get; set; }

    }
}
