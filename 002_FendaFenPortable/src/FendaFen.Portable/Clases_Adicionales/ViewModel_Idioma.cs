/*
 * Builds a bindable list of languages: the view model takes the string dictionary from
 * Ajustes.getIdiomas, turns it into Idioma entries through Ajustes.ToList, and holds them in
 * Items.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace FendaFen.Portable
{
    public class ViewModel_Idioma
    {
        public ViewModel_Idioma()
        {
            Dictionary<string, string> idiomas = Ajustes.getIdiomas();

            // The collection copies the list once, so later changes to the dictionary do not reach
            // Items.
            this.Items = new ObservableCollection<Idioma>(Ajustes.ToList(idiomas));
        }

        public ObservableCollection<Idioma> Items { get; set; }
    }

    public class Idioma
    {
        public Idioma(string name, string cultura)
        {
            this.idioma = name;
            this.cultura = cultura;
        }

        public string idioma { get; set; }
        public string cultura { get; set; }
    }
}
