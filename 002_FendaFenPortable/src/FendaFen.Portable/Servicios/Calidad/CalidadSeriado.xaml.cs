/*
 * Code-behind for a quality-check page tied to one machine's data. It builds a
 * CalidadSeriadoViewModel as the binding context, sizes a popup grid from the main page, and turns
 * per-row UI events (combo selections, yes/no buttons, value entry and focus loss) into
 * MessagingCenter messages for subscribers to handle. Each row handler walks up to the row's Grid
 * and reads the operation id from its fifth child; if that label has no text, nothing is sent.
 * Choosing a row in the last-validated popup rewrites the held machine data and pushes a new
 * instance of this page modally, and Back pops it.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Switch = Xamarin.Forms.Switch;
namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadSeriado : ContentPage
    {
        /// <summary>
        /// Kept so UltimasValidadas_Aceptar can overwrite its operation fields and hand the same
        /// object to the next page.
        /// </summary>
        readonly DatosMaquina maquinaActual;
        CalidadSeriadoViewModel vm;

        public CalidadSeriado(DatosMaquina maquinaDat)
        {
            InitializeComponent();
            // Reads Application.Current.MainPage size, so the main page must already be set and
            // measured when this page is constructed.
            setSize();
            vm = new CalidadSeriadoViewModel(maquinaDat);
            BindingContext = vm;
            maquinaActual = maquinaDat;
            // Shows the logged-in user's first name and first surname, joined by a single space.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " "  + GlobalObject.UserData.Apellido1;

        }

        /// <summary>
        /// Sizes the popup grid to 90% of the main page height and 85% of its width, truncated to
        /// whole units by cutting the formatted number at its decimal separator. Example: height
        /// 731 gives 657.9, which may format as "657,9" in a comma culture; after normalising and
        /// splitting, 657 is used. A whole result such as 720 has no separator and is parsed as is.
        /// </summary>
        private void setSize()
        {
            // Turns a culture's decimal comma into a dot so the Split below finds the separator
            // either way.
            String a = ((Application.Current.MainPage.Height) * 0.90).ToString().Replace(',', '.');
            int heigthResult = (int.Parse(a.Split('.')[0], CultureInfo.InvariantCulture));

            String b = ((Application.Current.MainPage.Width) * 0.85).ToString().Replace(',', '.');
            int widthResult = (int.Parse(b.Split('.')[0], CultureInfo.InvariantCulture));

            PopUpGrid_Grid.HeightRequest = heigthResult;
            PopUpGrid_Grid.WidthRequest = widthResult;

        }
        #region metodos estaticos
        /// <summary>
        /// Sends "actualizarCombo" carrying the row's operation id, the combo's SelectedIndex and
        /// the combo number. The four combobox_Change handlers differ only in that number (1 to 4),
        /// which tells the subscriber which combo of the row changed.
        /// </summary>
        public void combobox_Change1(object sender, ComboBoxSelectionChangedEventArgs e)
        {

            if(sender == null)
            {
                return;
            }


            RadComboBox combobox = sender as RadComboBox;
            // Assumes the combo sits directly in the row Grid and that child index 4 is the label
            // holding the operation id; reordering the row's children in XAML breaks this lookup.
            Label labelIdOperacion = (((combobox.Parent as Grid).Children as IList<View>))[4] as Label;
            if(labelIdOperacion.Text == null)
            {
                return;
            }
            modeloEnvioDatosCombosUtillaje datosCombo = new modeloEnvioDatosCombosUtillaje(labelIdOperacion.Text, combobox.SelectedIndex, 1);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", datosCombo);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }


        }
        /// <summary>
        /// Same as combobox_Change1, tagging the message as combo 2.
        /// </summary>
        public void combobox_Change2(object sender, ComboBoxSelectionChangedEventArgs e)
        {

            if (sender == null)
            {
                return;
            }


            RadComboBox combobox = sender as RadComboBox;
            Label labelIdOperacion = (((combobox.Parent as Grid).Children as IList<View>))[4] as Label;
            if (labelIdOperacion.Text == null)
            {
                return;
            }
            modeloEnvioDatosCombosUtillaje datosCombo = new modeloEnvioDatosCombosUtillaje(labelIdOperacion.Text, combobox.SelectedIndex, 2);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", datosCombo);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }


        }
        /// <summary>
        /// Same as combobox_Change1, tagging the message as combo 3.
        /// </summary>
        public void combobox_Change3(object sender, ComboBoxSelectionChangedEventArgs e)
        {

            if (sender == null)
            {
                return;
            }


            RadComboBox combobox = sender as RadComboBox;
            Label labelIdOperacion = (((combobox.Parent as Grid).Children as IList<View>))[4] as Label;
            if (labelIdOperacion.Text == null)
            {
                return;
            }
            modeloEnvioDatosCombosUtillaje datosCombo = new modeloEnvioDatosCombosUtillaje(labelIdOperacion.Text, combobox.SelectedIndex, 3);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", datosCombo);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }


        }
        /// <summary>
        /// Same as combobox_Change1, tagging the message as combo 4.
        /// </summary>
        public void combobox_Change4(object sender, ComboBoxSelectionChangedEventArgs e)
        {

            if (sender == null)
            {
                return;
            }


            RadComboBox combobox = sender as RadComboBox;
            Label labelIdOperacion = (((combobox.Parent as Grid).Children as IList<View>))[4] as Label;
            if (labelIdOperacion.Text == null)
            {
                return;
            }
            modeloEnvioDatosCombosUtillaje datosCombo = new modeloEnvioDatosCombosUtillaje(labelIdOperacion.Text, combobox.SelectedIndex, 4);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", datosCombo);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }


        }

        /// <summary>
        /// Sends "actualizarSiNo" with answer code 0 for yes; Btn_No_Clicked sends the same message
        /// with code 1.
        /// </summary>
        private void Btn_Si_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }


            RadButton button = sender as RadButton;
            // The button is nested one level deeper than the combos, so the row Grid is its
            // grandparent.
            Label labelIdOperacion = (((button.Parent.Parent as Grid).Children as IList<View>))[4] as Label;

            if (labelIdOperacion.Text == null)
            {
                return;
            }

            // CommandParameter must be a numeric string set in XAML; int.Parse throws otherwise,
            // and that throw is outside the try below.
            int num = int.Parse(button.CommandParameter as string);
            modeloEnvioDatosBotonesSiNo datosBoton = new modeloEnvioDatosBotonesSiNo(labelIdOperacion.Text, 0, num);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", datosBoton);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        private void Btn_No_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }


            RadButton button = sender as RadButton;
            Label labelIdOperacion = (((button.Parent.Parent as Grid).Children as IList<View>))[4] as Label;

            if (labelIdOperacion.Text == null)
            {
                return;
            }

            int num = int.Parse(button.CommandParameter as string);
            modeloEnvioDatosBotonesSiNo datosBoton = new modeloEnvioDatosBotonesSiNo(labelIdOperacion.Text, 1, num);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", datosBoton);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Replaces commas with dots as the user types so values reach subscribers with a dot
        /// decimal separator. Assigning Text raises TextChanged again, but that pass finds no comma
        /// and leaves the text unchanged.
        /// </summary>
        public void ValueChangeCheck(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }


            RadEntry entry = sender as RadEntry;
            try
            {
                entry.Text = entry.Text.Replace(',','.');
            }
            catch (Exception)
            { 
                entry.Text = "";
            }
        }

        /// <summary>
        /// On completion, sends "checkValueComplete" with the operation id, the entry text and the
        /// integer read from the row's label at child index 2.
        /// </summary>
        public void ValueCompleteCheck(object sender, EventArgs e)
        {

            if (sender == null)
            {
                return;
            }


            RadEntry entry = sender as RadEntry;
            Grid lastGrid = entry.Parent as Grid;
            Label labelIdOperacion = (((lastGrid.Children as IList<View>))[4]) as Label;
            Label medida = ((lastGrid.Children as IList<View>))[2] as Label;




            if (labelIdOperacion.Text == null)
            {
                return;
            }
            modeloEnvioDatosValores datosValor = new modeloEnvioDatosValores();
            // Convert.ToInt32 returns 0 for a null label text and throws FormatException for
            // non-numeric text, outside the try below.
            datosValor = new modeloEnvioDatosValores(labelIdOperacion.Text, 1, entry.Text, Convert.ToInt32(medida.Text));


            try
            {
                MessagingCenter.Send(this, "checkValueComplete", datosValor);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Builds the same payload as ValueCompleteCheck but sends "checkFocusOut", so subscribers
        /// can tell leaving the field apart from completing it.
        /// </summary>
        public void FocusOutCheck(object sender, FocusEventArgs e)
        {

            if (sender == null)
            {
                return;
            }


            RadEntry entry = sender as RadEntry;
            Grid lastGrid = entry.Parent as Grid;
            Label labelIdOperacion = (((lastGrid.Children as IList<View>))[4]) as Label;

            if (labelIdOperacion.Text == null)
            {
                return;
            }
            Label medida = ((lastGrid.Children as IList<View>))[2] as Label;


            modeloEnvioDatosValores datosValor = new modeloEnvioDatosValores(labelIdOperacion.Text, 1, entry.Text, Convert.ToInt32(medida.Text));


            try
            {
                MessagingCenter.Send(this, "checkFocusOut", datosValor);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Needs a selected row in gridUltimasValidadas; without one it shows an alert and leaves
        /// the popup open.
        /// </summary>
        private void UltimasValidadas_Aceptar(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (gridUltimasValidadas.SelectedItem == null)
            {
                DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                return;
            }
            PopUpUltimasValidadas.IsOpen = false;
            ultimasValidadasInfoGrid seleccionado = (ultimasValidadasInfoGrid)gridUltimasValidadas.SelectedItem;

            // Points the shared machine data at the chosen operation, history record and serial
            // number before the new page is built from it.
            maquinaActual.idOperacion = seleccionado.idOperacion;
            maquinaActual.idHistoricoOperaciones = seleccionado.idHistorico_Operaciones;
            maquinaActual.numeroSerieHP = seleccionado.nSerie;

            // A fresh page is pushed modally over this one, which stays on the modal stack beneath
            // it.
            CalidadSeriado operacion = new CalidadSeriado(maquinaActual);
            NavigationPage.SetHasNavigationBar(operacion, false);
            Application.Current.MainPage.Navigation.PushModalAsync(operacion, false);

        }

        #endregion
        /// <summary>
        /// On iOS, sends "volviendoAtras" before popping the modal page; on other platforms it only
        /// pops.
        /// </summary>
        public void Back(System.Object sender, System.EventArgs args)
        {
            if (Device.RuntimePlatform=="iOS") {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Recarga todas las cotas de calidad de la máquina.
        /// </summary>
        public void OnClickMostrarTodasCotasCalidad(Object sender, EventArgs e)
        {
       
            // The sender is cast to Switch only as a type check; the result is discarded, so the
            // reload runs regardless of the switch's state.
            _ = (Switch)sender;
            vm.CargarTodasCotasCalidad();
        }


    }

}
