/*
 * Holds nested model types for installations: a wrapper around a list, the Instalacion record that
 * UI bindings can observe, and a category/value pair. Instalacion stores each value in a
 * PascalCase auto-property and exposes a camelCase twin whose setter writes the same storage and
 * then raises PropertyChanged with the camelCase name. GetCategoricalData turns a sequence of
 * numbers into index-labelled pairs that can be assigned to the data property. The outer class
 * itself has no members beyond an empty constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable.Models.Instalaciones
{
    public class InstalacionesModel
    {
        public InstalacionesModel()
        {
        }

        /// <summary>
        /// Wrapper that keeps the installations under a single data property; the list is null
        /// until something assigns it.
        /// </summary>
        public class InstalacionesDataList
        {
            public List<Instalacion> data { get; set; }
        }

        /// <summary>
        /// Each pair of properties shares one backing value, so reading either name gives the same
        /// result, but only writes through the camelCase name notify listeners; writing the
        /// PascalCase name changes the value silently.
        /// </summary>
        public class Instalacion : INotifyPropertyChanged
        {
            /// <summary>
            /// Kept private, so outside code can only reach the identifier through id, whose setter
            /// always notifies.
            /// </summary>
            private int Id { get; set; }
            public int id
            {
                get { return Id; }
                set
                {
                    Id = value;
                    NotifyPropertyChanged("id");
                }
            }

            public bool TieneHistorico_Procesos { get; set; }
            public bool tieneHistorico_Procesos
            {
                get { return TieneHistorico_Procesos; }
                set
                {
                    TieneHistorico_Procesos = value;
                    NotifyPropertyChanged("tieneHistorico_Procesos");
                }
            }

            public int IdProcesos_Tipo { get; set; }
            public int idProcesos_Tipo
            {
                get { return IdProcesos_Tipo; }
                set
                {
                    IdProcesos_Tipo = value;
                    NotifyPropertyChanged("idProcesos_Tipo");
                }
            }

            public string Nombre { get; set; }
            public string nombre
            {
                get { return Nombre; }
                set
                {
                    Nombre = value;
                    NotifyPropertyChanged("nombre");
                }
            }

            public string Imagen { get; set; }
            public string imagen
            {
                get { return Imagen; }
                set
                {
                    Imagen = value;
                    NotifyPropertyChanged("imagen");
                }
            }

            public int IdReferencia { get; set; }
            public int idReferencia
            {
                get { return IdReferencia; }
                set
                {
                    IdReferencia = value;
                    NotifyPropertyChanged("idReferencia");
                }
            }

            public string NombreCampo { get; set; }
            public string nombreCampo
            {
                get { return NombreCampo; }
                set
                {
                    NombreCampo = value;
                    NotifyPropertyChanged("nombreCampo");
                }
            }

            public int Minimo { get; set; }
            public int minimo
            {
                get { return Minimo; }
                set
                {
                    Minimo = value;
                    NotifyPropertyChanged("minimo");
                }
            }

            public int Maximo { get; set; }
            public int maximo
            {
                get { return Maximo; }
                set
                {
                    Maximo = value;
                    NotifyPropertyChanged("maximo");
                }
            }

            public int Step { get; set; }
            public int step
            {
                get { return Step; }
                set
                {
                    Step = value;
                    NotifyPropertyChanged("step");
                }
            }

            public int Middle { get; set; }
            public int middle
            {
                get { return Middle; }
                set
                {
                    Middle = value;
                    NotifyPropertyChanged("middle");
                }
            }

            public string Unidad { get; set; }
            public string unidad
            {
                get { return Unidad; }
                set
                {
                    Unidad = value;
                    NotifyPropertyChanged("unidad");
                }
            }

            public double Valor { get; set; }
            public double valor
            {
                get { return Valor; }
                set
                {
                    Valor = value;
                    NotifyPropertyChanged("valor");
                }
            }

            /// <summary>
            /// Held independently of valor: assigning the number does not refresh this text, and
            /// the reverse holds too.
            /// </summary>
            public string ValorStr { get; set; }
            public string valorStr
            {
                get { return ValorStr; }
                set
                {
                    ValorStr = value;
                    NotifyPropertyChanged("valorStr");
                }
            }

            public string ValoresHistoricos { get; set; }
            public string valoresHistoricos
            {
                get { return ValoresHistoricos; }
                set
                {
                    ValoresHistoricos = value;
                    NotifyPropertyChanged("valoresHistoricos");
                }
            }

            public string Fechas { get; set; }
            public string fechas
            {
                get { return Fechas; }
                set
                {
                    Fechas = value;
                    NotifyPropertyChanged("fechas");
                }
            }

            /// <summary>
            /// The data setter replaces this collection reference as a whole; adding items to an
            /// existing collection raises that collection's own change events, not PropertyChanged
            /// here.
            /// </summary>
            public System.Collections.ObjectModel.ObservableCollection<CategoricalData> Data { get; set; }
            public System.Collections.ObjectModel.ObservableCollection<CategoricalData> data
            {
                get { return Data; }
                set
                {
                    Data = value;
                    NotifyPropertyChanged("data");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The null-conditional call makes this a no-op when nothing has subscribed; callers in
            /// this class pass their names explicitly, so the CallerMemberName default only applies
            /// when called with no argument.
            /// </summary>
            protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Builds a new collection without reading or changing this instance, so it does not
            /// set data itself; null input throws when the foreach starts and empty input returns
            /// an empty collection.
            /// </summary>
            public System.Collections.ObjectModel.ObservableCollection<CategoricalData> GetCategoricalData(System.Collections.ObjectModel.ObservableCollection<double> arrayValores)
            {
                System.Collections.ObjectModel.ObservableCollection<CategoricalData> arrayCategorias = new System.Collections.ObjectModel.ObservableCollection<CategoricalData>();
                // Position counter used as the label, starting at 0.
                int i = 0;
                foreach (Double valor in arrayValores)
                {
                    // Category is the position as a string, so values [3.5, 7.0] become ("0", 3.5)
                    // and ("1", 7.0), keeping input order.
                    arrayCategorias.Add(new CategoricalData() { Category = i.ToString(), Value = valor });
                    i++;
                }
                return arrayCategorias;
            }

        }

        /// <summary>
        /// Category is typed as object, so labels may be strings, as GetCategoricalData produces,
        /// or any other value.
        /// </summary>
        public class CategoricalData
        {
            public Object Category { get; set; }
            public double Value { get; set; }
            /// <summary>
            /// Copies both fields from another instance; Category is copied by reference, so a
            /// mutable label object ends up shared, and a null argument throws.
            /// </summary>
            public void copy(CategoricalData cat)
            {
                Category = cat.Category;
                Value = cat.Value;
            }
        }
    }
}
