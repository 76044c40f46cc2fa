/*
 * Holds the data array of users from the user-list reply, and starts out empty.
 */
using FendaFen.Portable;
using System.Collections.Generic;

namespace FendaFen.Portable
{
   public class listadUsuarios
    {

        public List<UsuariosResponse> data;

        public listadUsuarios()
        {

            data = new List<UsuariosResponse>();
        }
    }
}
