using System;
using Xamarin.Forms;
using FendaFen.Portable.Models;
using MaquinaModel = FendaFen.Portable.Models.MaquinaModel;

namespace FendaFen.Portable
{
    /// <summary>
    /// Detalle de un registro del histórico de producción abierto desde CotasCalidad
    /// </summary>
    public partial class CotasCalidad2 : ContentPage
    {
        public CotasCalidad2(MaquinaModel.MaquinaModel.MaquinaData maquina, historicoProduccion seleccionado)
        {
            InitializeComponent();
            // Published through GlobalObject.Cotas2 so other code can reach this page while it is
            // open.
            GlobalObject.Cotas2 = this;
            // The page binds directly to the selected history record.
            BindingContext = seleccionado;
        }

        public void Back(object sender, EventArgs args)
        {
            // Closes the page on the assumption that it was pushed modally.
            Navigation.PopModalAsync();
        }
    }
}
