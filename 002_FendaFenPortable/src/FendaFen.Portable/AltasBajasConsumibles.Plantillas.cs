/*
 * Builds the checkbox cell content for three selection columns of this page's grids. Each nested
 * template class holds the owning page in root and produces the same checkbox: white, centered,
 * and two-way bound to the item's seleccionado property. The three differ only in which page
 * handler receives CheckedChanged. root must be assigned before LoadDataTemplate runs, since the
 * handler is read from it.
 */
using System;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AltasBajasConsumibles : ContentPage
    {
        private sealed class SeleccionConsumibleTemplate
        {
            /// <summary>
            /// Owning page, read on every LoadDataTemplate call; if root is still null, subscribing
            /// to CheckedChanged throws.
            /// </summary>
            internal AltasBajasConsumibles root;
            internal object LoadDataTemplate()
            {
                var checkSeleccion = new global::Xamarin.Forms.CheckBox();
                // The handler is attached before the binding, so it can also fire when the binding
                // sets IsChecked from an item whose seleccionado is true, not only when the user
                // taps.
                checkSeleccion.CheckedChanged += new global::System.EventHandler<global::Xamarin.Forms.CheckedChangedEventArgs>(this.root.CheckBox_CheckedChanged);
                checkSeleccion.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                // TwoWay writes each tap back to the bound item's seleccionado, so the page can
                // read the selection from the items themselves.
                checkSeleccion.SetBinding(global::Xamarin.Forms.CheckBox.IsCheckedProperty, new global::Xamarin.Forms.Binding("seleccionado", global::Xamarin.Forms.BindingMode.TwoWay));
                checkSeleccion.SetValue(global::Xamarin.Forms.CheckBox.ColorProperty, Color.White);
                return (checkSeleccion);
            }
        }
        private sealed class SeleccionAlmacenTemplate
        {
            internal AltasBajasConsumibles root;
            internal object LoadDataTemplate()
            {
                var checkSeleccion = new global::Xamarin.Forms.CheckBox();
                // Same cell as the first template, but wired to
                // CheckBox_CheckedChangedModalAlmacen.
                checkSeleccion.CheckedChanged += new global::System.EventHandler<global::Xamarin.Forms.CheckedChangedEventArgs>(this.root.CheckBox_CheckedChangedModalAlmacen);
                checkSeleccion.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                checkSeleccion.SetBinding(global::Xamarin.Forms.CheckBox.IsCheckedProperty, new global::Xamarin.Forms.Binding("seleccionado", global::Xamarin.Forms.BindingMode.TwoWay));
                checkSeleccion.SetValue(global::Xamarin.Forms.CheckBox.ColorProperty, Color.White);
                return (checkSeleccion);
            }
        }
        private sealed class SeleccionPosicionTemplate
        {
            internal AltasBajasConsumibles root;
            internal object LoadDataTemplate()
            {
                var checkSeleccion = new global::Xamarin.Forms.CheckBox();
                // Wired to CheckBox_CheckedChangedModal; otherwise identical to the other two.
                checkSeleccion.CheckedChanged += new global::System.EventHandler<global::Xamarin.Forms.CheckedChangedEventArgs>(this.root.CheckBox_CheckedChangedModal);
                checkSeleccion.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                checkSeleccion.SetBinding(global::Xamarin.Forms.CheckBox.IsCheckedProperty, new global::Xamarin.Forms.Binding("seleccionado", global::Xamarin.Forms.BindingMode.TwoWay));
                checkSeleccion.SetValue(global::Xamarin.Forms.CheckBox.ColorProperty, Color.White);
                return (checkSeleccion);
            }
        }
    }
}
