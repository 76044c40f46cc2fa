/*
 * Opens a FueraTaller page built from maquinaActual as a modal screen without a navigation bar,
 * after closing this page's drawer.
 */
using FendaFen.Portable.Models.MaquinaModel;
using System;
using System.CodeDom.Compiler;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.DataGrid;
using Newtonsoft.Json;

namespace FendaFen.Portable
{
    public partial class HMI : ContentPage
    {
        private void FueraTaller_clicked(object sender, EventArgs e)
        {
            // The drawer is closed first so it is not left open when the modal page is dismissed.
            Drawer.IsOpen = false;
            FueraTaller page = new FueraTaller(maquinaActual);
            NavigationPage.SetHasNavigationBar(page, false);
            Navigation.PushModalAsync(page);
        }
    }
}
