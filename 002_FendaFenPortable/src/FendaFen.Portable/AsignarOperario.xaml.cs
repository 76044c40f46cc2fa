/*
 * Lets the user choose an operator and assign them to the operations marked as selected for one
 * machine. The list constructor copies the selected items into Seleccionados, stores the machine
 * id, and starts getOperarios in the background. getOperarios fetches all users, keeps those with
 * permission "2" on this machine, and binds them to the grid. Picking a user calls
 * seleccionarUsuario, then MarcarOperario, which posts the operator number and the joined
 * operation ids; on success it clears the selection on the Perdidas page and closes this modal.
 * Both requests call themselves again when a 401 is followed by a successful RefreshAccess.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.PerdidasModel;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class AsignarOperario : ContentPage
    {
        public listadUsuarios usuarios;
        public List<ItemAsignOperacionesNew> Seleccionados = new List<ItemAsignOperacionesNew>();
        public int idMaquina;

        #region costructores
        public AsignarOperario()
        {
            InitializeComponent();

            // Publishes this instance through GlobalObject so other code can reach the open page.
            Models.GlobalObject.AsignarOperario = this;
            
        }

        public AsignarOperario(ObservableCollection<ItemAsignOperacionesNew> listado,int idMaquina)
        {
            InitializeComponent();
            try
            {
                Models.GlobalObject.AsignarOperario = this;
                Seleccionados.RemoveRange(0, Seleccionados.Count);

                // Only items whose seleccionado flag is true are kept, so the assignment later
                // applies just to those operations.
                for (int i = 0; i < listado.Count; i++) 
                { 
                    if (listado[i].seleccionado) 
                    { 
                        Seleccionados.Add(listado[i]); 
                    } 
                }

                this.idMaquina = idMaquina;

                // idMaquina must be set before this call, because the user filter in getOperarios
                // compares against it.
                GetOperariosData();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        #endregion

        #region back button
        public void Back(object sender, EventArgs args)
        {
            // On iOS a "volviendoAtras" message goes out before the modal is popped.
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<AsignarOperario>(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        #endregion


        #region procedimientos API para datos
        public void GetOperariosData()
        {

            // Runs the fetch off the calling thread; the async void method handles its own
            // exceptions and reaches the UI only through BeginInvokeOnMainThread.
            Task.Run(() => {
                getOperarios();
            });

        }

        public async void getOperarios()
        {
            try
            {
                listadUsuarios usuariosAux = new listadUsuarios();

                string uriString = Models.GlobalObject.UserData.mainPath + "Usuarios/getAllUsers";

                // The body carries the user type "2"; the same value is later required as the
                // per-machine permission.
                var conTipo = new usuarioTypeClass("2");
                var content = new StringContent(JsonConvert.SerializeObject(conTipo));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var result = await Models.GlobalObject.BypassPostAsync(uriString, content);

                if (result.IsSuccessStatusCode)
                {
                    string respuesta = await result.Content.ReadAsStringAsync();

                    // string.Replace turns every occurrence of the text null into -1, including
                    // inside string values, before deserializing.
                    usuariosAux = JsonConvert.DeserializeObject<listadUsuarios>(Webservices.getTempJson(respuesta).Replace("null", "-1"));
                }
                else
                {
                    if (result.ReasonPhrase.Equals("Unauthorized"))
                    {
                        // After a successful token refresh the method starts again and returns, so
                        // this call never binds a list; a failed refresh falls through with an
                        // empty list.
                        if (Models.GlobalObject.GestionUsuarios.RefreshAccess())
                        {
                            getOperarios();
                            return;
                        }
                        usuariosAux = new listadUsuarios();
                    }
                    else
                    {
                        usuariosAux = new listadUsuarios();
                    }
                }

                // Rebuilt on every call, so the grid never shows users from an earlier load.
                usuarios = new listadUsuarios();

                for (int i = 0; i < usuariosAux.data.Count; i++)
                {
                    var listUsr = usuariosAux.data[i].IdMaquinas.Split(',').ToList();

                    // IdMaquinas and PermisoMaquinas are parallel comma lists, so the position
                    // found here picks the matching permission. For example, with IdMaquinas
                    // "3,7,12", PermisoMaquinas "1,2,2" and idMaquina 7, index is 1 and
                    // permisos[1] is "2", so the user is kept.
                    int index = Array.IndexOf(usuariosAux.data[i].IdMaquinas.Split(','), idMaquina.ToString());

                    string[] permisos = usuariosAux.data[i].PermisoMaquinas.Split(',');

                    if (index != -1 && permisos[index].Equals("2"))
                    {
                        usuarios.data.Add(usuariosAux.data[i]);
                    }
                }

                usuarios.data.OrderByDescending(x => x.Nombre);

                // The grid and popup are touched on the main thread, because this code runs from
                // Task.Run.
                Device.BeginInvokeOnMainThread(() =>
                {
                    gridUsuarios.Commands.Add(new UsuarioDataGrid());

                    gridUsuarios.ItemsSource = usuarios.data;

                    PopUpCarga.IsOpen = false;
                });
            }
            catch (HttpRequestException er)
            {
                // Each failure closes the loading popup and shows a message chosen by exception
                // type: no connection, timeout, or a generic error.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PopUpCarga.IsOpen = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                });
            }
            catch (TaskCanceledException e)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PopUpCarga.IsOpen = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                });
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    PopUpCarga.IsOpen = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                });
            }
        }
        #endregion

        #region funciones
        /// <summary>
        /// The loading popup is opened first, and the awaited 300 ms delay lets the UI loop run
        /// before the request starts.
        /// </summary>
        public async void seleccionarUsuario(UsuariosResponse item)
        {
            PopUpCarga.IsOpen = true;
            await Task.Delay(300);
            MarcarOperario(Seleccionados, item);
        }

        public async void MarcarOperario(List<ItemAsignOperacionesNew> items,UsuariosResponse selectedUser)
        {
            // Operation ids are joined with a trailing semicolon, so ids 4 and 9 become "4;9;".
            string idsSelected = "";

            for (int i = 0; i < items.Count; i++)
            {
                idsSelected += items[i].id + ";";
            }           
            

            string uriString = Models.GlobalObject.UserData.mainPath + "Perdidas/AsignarOperarioOperacion";

            // The request pairs the chosen user's NumOperario, as a string, with the joined
            // operation ids.
            var InfoPeticion = new UsuarioRequestClass(selectedUser.NumOperario.ToString(), idsSelected);

            var content = new StringContent(JsonConvert.SerializeObject(InfoPeticion));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            try
            {
                var result = await Models.GlobalObject.BypassPostAsync(uriString, content);

                if (result.IsSuccessStatusCode)
                {
                    // The selection on the Perdidas page is cleared before this page closes, so
                    // the assigned rows are no longer marked.
                    Models.GlobalObject.Perdidas.Deseleccionar_Grid_Todos();

                    Application.Current.MainPage.Navigation.PopModalAsync();
                    PopUpCarga.IsOpen = false;
                }
                else if(result.ReasonPhrase.Equals("Unauthorized"))
                {
                    if(Models.GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // Retries with the same items and user after a successful refresh; the
                        // recursive call handles the popup and alerts itself.
                        MarcarOperario(items, selectedUser);
                        return;
                    }
                    PopUpCarga.IsOpen = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }
                else
                {
                    PopUpCarga.IsOpen = false;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                }
            }
            catch (HttpRequestException e)
            {
                // These handlers only show the alert and leave PopUpCarga as it was.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException e)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }            
        }

        #endregion

    }
}
