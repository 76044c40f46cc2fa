/*
 * Shows a warehouse item's consumables in a list and hands each row's button actions to a shared
 * handler. The constructor binds the list to the item's consumable collection. Each click handler
 * takes the row's consumable from the button's CommandParameter and passes it, with the stored
 * warehouse item, to the matching method on GlobalObject.Roturadeherramienta.
 */
using System;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    public partial class Roturadeherramienta_ListView : ContentPage
    {
        /// <summary>
        /// Kept from the constructor so that every click handler sends the same warehouse item.
        /// </summary>
        private AlmacenItem almacen;

        public Roturadeherramienta_ListView(AlmacenItem alm)
        {
            // Has to run before listView is used, because it creates the controls declared in
            // XAML.
            InitializeComponent();
            almacen = alm;
            listView.ItemsSource = almacen.listaConsumibles;
        }



        void Click_Añadir_Consumible(object sender, EventArgs e)
        {

            // The as-cast yields null when the CommandParameter is not a ConsumiblesActivoItem.
            var objectToSerialize = (sender as Button).CommandParameter as ConsumiblesActivoItem;
            GlobalObject.Roturadeherramienta.Añadir_Consumible(almacen, objectToSerialize);
        }
        void Click_Dar_De_Baja_Consumible(object sender, EventArgs e)
        {

            var objectToSerialize = (sender as Button).CommandParameter as ConsumiblesActivoItem;
            GlobalObject.Roturadeherramienta.Dar_De_Baja_Consumible(almacen, objectToSerialize);
        }
        void Click_Cambiar_Consumible(object sender, EventArgs e)
        {
            var objectToSerialize = (sender as Button).CommandParameter as ConsumiblesActivoItem;
            GlobalObject.Roturadeherramienta.Cambiar_Consumible(almacen, objectToSerialize);

        }
        void Click_Gestionar_Consumible(object sender, EventArgs e)
        {
            var objectToSerialize = (sender as Button).CommandParameter as ConsumiblesActivoItem;
            GlobalObject.Roturadeherramienta.Gestionar_Consumible(almacen, objectToSerialize);
        }





    }
}
