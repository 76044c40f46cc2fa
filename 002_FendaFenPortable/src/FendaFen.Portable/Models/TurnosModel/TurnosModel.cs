/*
 * Pairs a machine id with a tiempo value, and TurnosModelLista holds those pairs in a bindable
 * data collection.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaFen.Portable.Models.TurnosModel
{
    [Serializable]
    public class TurnosModel
    {
        public int idMaquina { get; set; }
        public int tiempo { get; set; }
    }

    public class TurnosModelLista
    {
        public ObservableCollection<TurnosModel> data { get; set; }
    }
}
