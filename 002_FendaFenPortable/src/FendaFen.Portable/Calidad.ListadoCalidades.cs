/*
 * Builds the quality listing page. It sets label texts from resource strings, creates a
 * CalidadViewModel as the binding context and shows its Calidades collection in lvCalidad.
 * Choosing a row opens a CalidadDetalle page for that item and then clears the selection. The
 * constructor also sets grid column headers and shows or hides the client column of the second
 * grid from a permission flag. Helper methods build serial-number cell templates with a plain or
 * highlighted background, taking the label style from page resources first and application
 * resources second.
 */
using FendaFen.Portable.Animaciones;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Dtos.Guardar;
using FendaFen.Portable.Dtos.Mostrar;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Calidad;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calidad : ContentPage
    {
        public Calidad()
        {
            InitializeComponent();

            //Idiomas
            //Dibujo
            LabelGridTitle.Text = Recursos.Dibujo;
            LabelGridTitle2.Text = Recursos.Dibujo;
            LabelInforme.Text = Recursos.Dibujo;
            LabelInforme2.Text = Recursos.Dibujo;
            //Cliente
            LabelGridTitle.Text = Recursos.Cliente;
            LabelGridTitle2.Text = Recursos.Cliente;
            LabelInforme.Text = Recursos.Cliente;
            LabelInforme2.Text = Recursos.Cliente;
            //Calidad
            LabelGridTitle.Text = Recursos.Calidad;
            LabelGridTitle2.Text = Recursos.Calidad;
            LabelInforme.Text = Recursos.Calidad;
            LabelInforme2.Text = Recursos.Calidad;



            BindingContext = new CalidadViewModel();

            // This must run after BindingContext is assigned, because it casts the context to
            // CalidadViewModel to reach its collection.
            lvCalidad.ItemsSource = ((CalidadViewModel)BindingContext).Calidades;

            lvCalidad.ItemSelected += (sender, args) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with a null item, and this
                // return stops that second call from navigating.
                if (args.SelectedItem == null)
                {
                    return;
                }

                var item = (CalidadListadoDto)args.SelectedItem;
                Navigation.PushAsync(new CalidadDetalle(item));
                // With the selection cleared, the same row can be tapped again after coming back
                // from the detail page.
                lvCalidad.SelectedItem = null;
            };

            //Buscador
            lvCalidad.IsFilteringEnabled = true;


            // Columns are picked by position, so indexes 0 and 3 must exist in both grids.
            DataGridColumn nSerieColumn = dataGrid.Columns[0];
            nSerieColumn.Header = "Nserie";

            DataGridColumn clienteColumn = dataGrid.Columns[3];
            clienteColumn.Header = "Cliente";
            DataGridColumn clienteColumn2 = dataGrid2.Columns[3];

            // The column is hidden only when permNoCliente is exactly the string "1"; any other
            // value, null included, shows it.
            if (SingletonDatosPermisos.Instance.permNoCliente == "1")
            {
                clienteColumn2.IsVisible = false;
            }
            else
            {
                clienteColumn2.IsVisible = true;
            }
        }

        //Plantilla de celda del numero de serie
        private DataTemplate PlantillaNSerie()
        {
            return new DataTemplate(() => CrearCeldaNSerie(Color.Transparent));
        }

        //Plantilla de celda del numero de serie resaltada
        private DataTemplate PlantillaNSerieResaltada()
        {
            return new DataTemplate(() => CrearCeldaNSerie(Color.FromHex("#36A884")));
        }

        private View CrearCeldaNSerie(Color fondo)
        {
            var etiqueta = new Label
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.Start,
                Style = ObtenerEstilo("valores-listado_key"),
                TextColor = Color.White
            };
            // The text binds by name to an nSerie property on each row's binding context.
            etiqueta.SetBinding(Label.TextProperty, "nSerie");

            var contenedor = new StackLayout
            {
                BackgroundColor = fondo,
                HorizontalOptions = LayoutOptions.Start
            };
            contenedor.Children.Add(etiqueta);

            return contenedor;
        }

        /// <summary>
        /// If neither dictionary has the key, the application indexer throws, and a resource that
        /// is not a Style makes the cast throw.
        /// </summary>
        private Style ObtenerEstilo(string clave)
        {
            if (Resources != null && Resources.TryGetValue(clave, out var estilo))
            {
                return (Style)estilo;
            }

            return (Style)Application.Current.Resources[clave];
        }
    }
}
