using Erp.BLL.Clases.Mantenimiento;
using FendaFen.Portable.Interfaces;
using MES.BLL.Clases;
using MES.BLL.Clases.Actividades;
using MES.BLL.Clases.Actividades.Old_Intervenciones;
using MES.BLL.Clases.Actividades.Order;
using MES.BLL.Clases.Autorizaciones;
using MES.BLL.Clases.Mantenimiento;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class Roturadeherramienta : ContentPage
    {
        private DataTemplate CreateSeleccionadoTemplate()
        {
            return new DataTemplate(() =>
            {
                CheckBox checkBox = new CheckBox();
                checkBox.CheckedChanged += CheckBox_CheckedChangedModal;
                checkBox.HorizontalOptions = LayoutOptions.Center;
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("seleccionado", BindingMode.TwoWay));
                checkBox.Color = Color.White;
                return checkBox;
            });
        }
    }
    
}
