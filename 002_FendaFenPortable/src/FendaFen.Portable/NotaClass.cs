namespace FendaFen.Portable
{
    public class NotaClass
    {
        public string idMaquina { get; set; }
        public string texto { get; set; }
        /// <summary>
        /// Kept as text; this class never parses or checks it.
        /// </summary>
        public string permanente { get; set; }

        /// <summary>
        /// Clase para las notas de las máquinas.
        /// </summary>
        /// <param name="idMaquina">Matrícula de la máquina.</param>
        /// <param name="texto">Texto de la nota</param>
        /// <param name="permanente">Es permanente la nota?.</param>

        public NotaClass(string idMaquina, string texto, string permanente)
        {
            // Arguments are stored exactly as given, null included, with no validation.
            this.idMaquina = idMaquina;
            this.texto = texto;
            this.permanente = permanente;
        }
    }
}
