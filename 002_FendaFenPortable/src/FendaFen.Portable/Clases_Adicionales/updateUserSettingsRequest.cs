/*
 * Carries one user settings update: user and database ids, a language string, a theme number and a
 * menu-expanded flag.
 */
namespace FendaFen.Portable
{
    public class updateUserSettingsRequest
    {
        public int IdUsuario { get; set; }

        public int IdDb { get; set; }

        public string Idioma { get; set; }

        public int Tema { get; set; }

        public bool MenuExpandido { get; set; }

        /// <summary>
        /// Parameter names match the property names, so `this.` is needed to assign each property.
        /// </summary>
        public updateUserSettingsRequest(int IdUsuario, int IdDb, string Idioma, int Tema, bool MenuExpandido)
        {
            this.IdUsuario = IdUsuario;
            this.IdDb = IdDb;
            this.Idioma = Idioma;
            this.Tema = Tema;
            this.MenuExpandido = MenuExpandido;
        }
    }
}
