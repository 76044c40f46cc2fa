/*
 * A Xamarin.Forms page that sizes its popup grid from the main page's size, binds to a
 * CalidadSeriadoViewModel built from the given DatosMaquina, and turns user input into
 * MessagingCenter messages instead of handling it here. Combo box, yes/no button and numeric entry
 * handlers each find their row's identifier in the Label at index 3 of the enclosing Grid. They
 * send it with the chosen value under "actualizarCombo", "actualizarSiNo", "checkValueComplete" or
 * "checkFocusOut". Accepting a row in the last-validated grid rewrites the shared DatosMaquina and
 * opens a fresh copy of this page modally, while Back closes the modal page.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using System.Globalization;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class pruebaTimer : ContentPage
    {
        /// <summary>
        /// Machine data given to the constructor; UltimasValidadas_Aceptar changes this same object
        /// and hands it to the next page.
        /// </summary>
        readonly DatosMaquina maquinaActual;

        public pruebaTimer(DatosMaquina maquinaDat)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because PopUpGrid_Grid only exists once the XAML
            // has loaded.
            this.setSize();
            this.BindingContext = new CalidadSeriadoViewModel(maquinaDat);
            this.maquinaActual = maquinaDat;
        }

        private void setSize()
        {
            // The size is truncated, not rounded: a height of 733 gives 659.7, which may print as
            // "659,7" under a comma-decimal culture; the comma becomes a dot, the split keeps
            // "659", and 659 is parsed invariantly.
            int hp = int.Parse((Application.Current.MainPage.Height * 0.90).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            int wp = int.Parse((Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);

            this.PopUpGrid_Grid.HeightRequest = hp;
            this.PopUpGrid_Grid.WidthRequest = wp;

        }

        /// <summary>
        /// The four combo box handlers are identical except for the last constructor argument (1 to
        /// 4), which tells receivers which combo column changed.
        /// </summary>
        public void combobox_Change1(Object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadComboBox combobox = sender as RadComboBox;

            // The combo box must sit directly in the row Grid, whose child at index 3 is the Label
            // holding the row identifier.
            Grid padre = combobox.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            // Rows without an identifier send nothing.
            if (labelId.Text == null)
            {
                return;
            }

            // Carries the row identifier, the combo box's SelectedIndex and the column number.
            modeloEnvioDatosCombosUtillaje comboSeleccionado = new modeloEnvioDatosCombosUtillaje(labelId.Text, combobox.SelectedIndex, 1);
            try
            {
                // Any exception raised while sending is only written to the console, so a failing
                // receiver does not break the page.
                MessagingCenter.Send(this, "actualizarCombo", comboSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public void combobox_Change2(Object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadComboBox combobox = sender as RadComboBox;

            Grid padre = combobox.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }

            modeloEnvioDatosCombosUtillaje comboSeleccionado = new modeloEnvioDatosCombosUtillaje(labelId.Text, combobox.SelectedIndex, 2);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", comboSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public void combobox_Change3(Object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadComboBox combobox = sender as RadComboBox;

            Grid padre = combobox.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }

            modeloEnvioDatosCombosUtillaje comboSeleccionado = new modeloEnvioDatosCombosUtillaje(labelId.Text, combobox.SelectedIndex, 3);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", comboSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public void combobox_Change4(Object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadComboBox combobox = sender as RadComboBox;

            Grid padre = combobox.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }

            modeloEnvioDatosCombosUtillaje comboSeleccionado = new modeloEnvioDatosCombosUtillaje(labelId.Text, combobox.SelectedIndex, 4);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", comboSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        private void Btn_Si_Clicked(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadButton b = sender as RadButton;

            // Each yes/no button sits inside a container within the row Grid, so it climbs two
            // parents to reach the Label at index 3.
            Grid padre = b.Parent.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }
            // The button's CommandParameter holds an integer as a string, used as the order value
            // in the message.
            int order = int.Parse(b.CommandParameter as string);
            // The second argument is 0 for the yes button; Btn_No_Clicked sends 1 with the same
            // identifier and order.
            modeloEnvioDatosBotonesSiNo botonSeleccionado = new modeloEnvioDatosBotonesSiNo(labelId.Text, 0, order);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", botonSeleccionado);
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

            RadButton b = sender as RadButton;

            Grid padre = b.Parent.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }
            int order = int.Parse(b.CommandParameter as string);
            modeloEnvioDatosBotonesSiNo botonSeleccionado = new modeloEnvioDatosBotonesSiNo(labelId.Text, 1, order);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", botonSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void ValueChangeCheck(Object sender, TextChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadEntry entry = sender as RadEntry;
            try
            {
                // Turns every comma into a dot as the user types, so "3,5" becomes "3.5"; setting
                // Text again finds no comma on the next pass, so the text settles.
                entry.Text = entry.Text.Replace(',', '.');
            }
            catch (Exception)
            {
                // When Text is null, Replace throws and the entry is reset to an empty string.
                entry.Text = "";
            }


        }
        public void ValueCompleteCheck(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadEntry entry = sender as RadEntry;

            Grid padre = entry.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }

            modeloEnvioDatosValores valoresMedicionSeleccionado = new modeloEnvioDatosValores();
            // Carries the row identifier, the constant 1, the raw entry text and -1.
            valoresMedicionSeleccionado = new modeloEnvioDatosValores(labelId.Text, 1, entry.Text, -1);

            try
            {
                // FocusOutCheck sends the same payload under "checkFocusOut", so receivers can
                // tell pressing Completed from leaving the field.
                MessagingCenter.Send(this, "checkValueComplete", valoresMedicionSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void FocusOutCheck(Object sender, FocusEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            RadEntry entry = sender as RadEntry;

            Grid padre = entry.Parent as Grid;

            Label labelId = padre.Children[3] as Label;

            if (labelId.Text == null)
            {
                return;
            }

            modeloEnvioDatosValores valoresMedicionSeleccionado = new modeloEnvioDatosValores();
            valoresMedicionSeleccionado = new modeloEnvioDatosValores(labelId.Text, 1, entry.Text, -1);

            try
            {
                MessagingCenter.Send(this, "checkFocusOut", valoresMedicionSeleccionado);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void UltimasValidadas_Aceptar(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // Without a selected row the user is alerted and the popup stays open.
            if (gridUltimasValidadas.SelectedItem == null)
            {
                DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
                return;
            }
            // The popup is closed before the selection is read and the next page is opened.
            PopUpUltimasValidadas.IsOpen = false;


            ultimasValidadasInfoGrid seleccionado = (ultimasValidadasInfoGrid)gridUltimasValidadas.SelectedItem;

            // Writing into the shared object means the new page's view model is built from the
            // selected operation, history record and serial number; this page's copy changes too.
            maquinaActual.idOperacion = seleccionado.idOperacion;
            maquinaActual.idHistoricoOperaciones = seleccionado.idHistorico_Operaciones;
            maquinaActual.numeroSerieHP = seleccionado.nSerie;

            // A new instance of this same page is pushed modally, without a navigation bar or
            // animation.
            pruebaTimer page = new pruebaTimer(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Application.Current.MainPage.Navigation.PushModalAsync(page, false);

        }

        public void Back(object sender, EventArgs args)
        {
            // On iOS, "volviendoAtras" is sent before the page is popped so that subscribers hear
            // of it first.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            // Pops the top modal page without animation.
            Application.Current.MainPage.Navigation.PopModalAsync(false);

        }
    }
}
