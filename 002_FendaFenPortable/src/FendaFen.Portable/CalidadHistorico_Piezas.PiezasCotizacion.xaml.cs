/*
 * Code-behind for a XAML page compiled at build time; constructing it builds the page's controls
 * from that markup and gives each instance its own LoginViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using FendaFen.Portable.Helpers;
using Plugin.Connectivity;

using FendaFen.Portable.Config;
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.Interface;
using FendaFen.Portable.Models.HistoricoCalidad;
using FendaFen.Portable.Services;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using DataGridColumn = Telerik.XamarinForms.DataGrid.DataGridColumn;
using FendaFen.Portable.Processes;
using FendaFen.Portable.Resources.Metro;
using FendaFen.Portable.Views.MenuPrincipal;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadHistorico_Piezas : ContentPage
    {
        #region Variables Globales

        /// <summary>
        /// Field initializers run before the constructor body, so this exists before
        /// InitializeComponent.
        /// </summary>
        LoginViewModel loginViewModel = new LoginViewModel();

        public CalidadHistorico_Piezas()
        {
            // Named XAML elements are null until this runs.
            InitializeComponent();
        }
        #endregion

    }
}
