/*
 * Keeps a list of users, finds a user's index by Id, and renews the access token by re-sending
 * stored credentials to the authenticate endpoint. A successful response's JWT replaces the one in
 * GlobalObject.UserData and becomes the shared client's Bearer header. Any failure yields false.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.Http;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Nito.AsyncEx;

namespace FendaFen.Portable.Models
{
    class GestionUsuarios
    {
        public List<UserData> userList = new List<UserData>();
        public int usuarioActivo = -1;

        /// <summary>
        /// Linear search that compares Id only and returns the index of the first match, or -1.
        /// Example: Ids [5, 9] with user.Id 9 gives 1.
        /// </summary>
        public int posicion(UserData user)
        {
            int pos = -1;
            bool found = false;
            int i = 0;
            while (i < this.userList.Count && !found)
            {
                if (this.userList[i].Id == user.Id)
                {
                    found = true;
                }
                else
                {
                    i++;
                }
            }
            if (found)
            {
                pos = i;
            }
            return pos;
        }

        /// <summary>
        /// Synchronous wrapper that returns false at once when no "email" is stored. Otherwise it
        /// blocks on RefreshAccessTask through AsyncContext.Run and returns its result.
        /// </summary>
        public bool RefreshAccess()
        {
            LogModel log = new LogModel();
            log.pantalla = "GestionUsuarios";
            log.mensaje = "Refrescando token";
            log.token = GlobalObject.UserData.RefreshToken;

            if (!Application.Current.Properties.ContainsKey("email"))
                return false;

            log.userid = Application.Current.Properties["email"].ToString() + " - " + Application.Current.Properties["idDb"].ToString();

            return AsyncContext.Run(() => RefreshAccessTask());
        }

        public async Task<bool> RefreshAccessTask()
        {
            try
            {
                var uri = GlobalObject.UserData.mainPath + "usuarios/authenticate";
                var email = Application.Current.Properties["email"].ToString();
                // The password comes from SecureStorage, while the email and database id come from
                // the application properties.
                var password = await Xamarin.Essentials.SecureStorage.GetAsync("password");
                int dbId = Convert.ToInt32(Application.Current.Properties["idDb"]);

                var authenticateUser = new AuthenticateUser(email, password, dbId);
                String json = JsonConvert.SerializeObject(authenticateUser);
                StringContent content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    UserData usu = JsonConvert.DeserializeObject<UserData>(await response.Content.ReadAsStringAsync());
                    GlobalObject.UserData.JwtToken = usu.JwtToken;
                    // Setting the header on the shared client makes later requests through
                    // GlobalObject.client carry the new token.
                    GlobalObject.client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", usu.JwtToken);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a non-numeric "idDb" in Convert.ToInt32, is printed and
                // reported as false.
                System.Console.WriteLine(e.Message);

                return false;
            }
        }
    }
}
