/*
 * Sets up a machine page: the constructor fills in the parameter list template, the operator's
 * name and the pie chart sizing, then builds a view model from the machine id and makes it the
 * binding context. On appearing the page calls the view model; on disappearing it broadcasts
 * "dispose". Entry edits check the parameter's value as a decimal, set its validity flag and send
 * it to the view model.
 */
using System;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.ViewModels.Maquinas;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HornosInduccion : ContentPage
    {
        private HornosInduccionViewModel vm;

        public HornosInduccion(MaquinaModel.MaquinaData datosMaquina)
        {
            // Only NotImplementedException is caught here; any other exception during setup leaves
            // the constructor.
            try
            {
                //Inicializa los componentes.

                InitializeComponent();
                // Each template instance gets this page through root.
                listaParametros.ItemTemplate = new DataTemplate(new PlantillaParametro { root = this }.LoadDataTemplate);
                NombreOperario.Text = Models.GlobalObject.UserData.Nombre + " " + Models.GlobalObject.UserData.Apellido1;

                pieChart_hornosInduccion.InnerRadiusFactor = 0.96;
                pieChart_hornosInduccion.RadiusFactor = 1;
                // On UWP the radius factor drops from 1 to 0.6, shrinking the chart, while the
                // inner factor stays 0.96.
                if("UWP".Equals(Device.RuntimePlatform))
                {
                    pieChart_hornosInduccion.InnerRadiusFactor = 0.96;
                    pieChart_hornosInduccion.RadiusFactor = 0.6;
                }
            }
            catch (NotImplementedException e)
            {
                Console.WriteLine(e.Message);
            }
            // This runs after the try block, so the view model and binding context are still set
            // when setup hits a caught exception.
            vm = new HornosInduccionViewModel(datosMaquina.id);
            BindingContext = vm;
        }

        private void HamburgetBtnPressed(object sender, EventArgs e)
        {
            Drawer.IsOpen = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.onAppearing();
        }

        private void CerrarSesion_Clicked(object sender, EventArgs e)
        {
            Models.GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "dispose");
        }

        private void activarGuardar(object sender, EventArgs e)
        {
            MaquinaModel.HMIParametrosClass parm = new MaquinaModel.HMIParametrosClass();

            // An exact type match, so controls derived from Entry are ignored.
            if (sender.GetType() == typeof(Entry))
            {
                // The parameter comes from the Entry's ReturnCommandParameter, and the cast throws
                // if it holds another type.
                parm = (MaquinaModel.HMIParametrosClass)((Entry)sender).ReturnCommandParameter;
                decimal number;

                if (parm != null)
                {
                    // With the current culture's rules, "12.5" marks the field valid, while "abc"
                    // or an empty value marks it invalid.
                    if (decimal.TryParse(parm.valor, out number)) //Si el campo es válido
                    {
                        parm.isValido = true;
                        MessagingCenter.Send(this, "activarGuardar", parm ?? new MaquinaModel.HMIParametrosClass()); //Avisa a la VM que está activo el botón de guardar
                    }
                    else //Si el campo no es válido
                    {
                        parm.isValido = false;
                        MessagingCenter.Send(this, "activarGuardar", parm ?? new MaquinaModel.HMIParametrosClass()); //Avisa a la VM que el campo no es válido.
                    }
                }
            }
        }
    }
}
