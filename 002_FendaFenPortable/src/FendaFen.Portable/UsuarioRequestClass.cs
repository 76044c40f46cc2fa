/*
 * Serializable request holding the numoperario and idHistoricoProcesos strings, both given through
 * its only constructor.
 */
using System;

	namespace FendaFen.Portable
	{
		[Serializable]
		public class UsuarioRequestClass
		{
			public String numoperario { get; set; }
			public String idHistoricoProcesos { get; set; }

			public UsuarioRequestClass(String numoperario, String idHistoricoProcesos)
			{
				this.numoperario = numoperario;
				this.idHistoricoProcesos = idHistoricoProcesos;
			}

		}
}
