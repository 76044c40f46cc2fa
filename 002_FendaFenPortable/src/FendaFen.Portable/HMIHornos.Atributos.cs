/*
 * Holds per-instance state for a Xamarin.Forms page: helper objects, a flag and a list of field
 * records, plus an appearance hook that only defers to the base page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;
using Telerik.XamarinForms;
using Telerik.XamarinForms.Input;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Plugin.Connectivity;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Chart;
using Plugin.LocalNotifications;
using Plugin.Connectivity.Abstractions;

namespace FendaFen.Portable
{
    public partial class HMIHornos : ContentPage
    {
        #region Atributos
        /// <summary>
        /// Each page instance builds its own helper objects when it is constructed.
        /// </summary>
        MetodosGlobales mg = new MetodosGlobales();
        MetodosCiclo mc = new MetodosCiclo();
        MetodosVista mv = new MetodosVista();
        MetodosStandard met = new MetodosStandard();
        /// <summary>
        /// Starts false on every new page instance.
        /// </summary>
        private bool finalizar = false;

    

        /// <summary>
        /// Starts as an empty list, not null, so callers can add to it at once.
        /// </summary>
        public List<InyectoraCampo> camposMantenimientoTemp = new List<InyectoraCampo>();

        #endregion Atributos


        #region Constructor

        /// <summary>
        /// Runs each time the page is shown and only calls the base behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion

    }
}
