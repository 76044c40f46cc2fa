/*
 * Builds the grid's collection from the offline machine's list of piece values by copying every
 * item in order at construction. It also supplies a load-on-demand callback that returns the list
 * items beyond the collection's current count. setSource replaces the collection outright.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Models;
using Telerik.XamarinForms.Common;
using System.Collections.ObjectModel;
using System.Threading;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    public class ViewModel_ValoresPieza
    {
        public ObservableCollection<ValoresPieza_SourceItem> data { get; set; }


        public ViewModel_ValoresPieza()
        {
            var listaValores = GlobalObject.MaquinaOffline.listaValoresPiezas;

            this.data = new LoadOnDemandCollection<ValoresPieza_SourceItem>((CancellationToken cancelationToken) =>
            {
                var lista = new List<ValoresPieza_SourceItem>();
                try
                {
                    // Starting at the current count returns only the items not yet added; after
                    // the constructor has copied all 10 of 10 items, the loop runs zero times and
                    // gives an empty list.
                    for (int i = this.data.Count; i < listaValores.Count; i++)
                    { lista.Add((listaValores)[i]); }

                    return lista;
                }
                catch
                {
                    // Any exception gives null instead of a partial list.
                    return null;
                }


            });

            foreach (var val in listaValores)
            {
                this.data.Add(val);
            }
            ;

            
        }

        public void setSource(ObservableCollection<ValoresPieza_SourceItem> a)
        {
            // This replaces the reference, so data no longer holds the load-on-demand collection
            // built in the constructor.
            this.data = a;
        }
    }
}
