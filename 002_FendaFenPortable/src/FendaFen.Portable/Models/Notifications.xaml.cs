/*
 * A page whose send button builds a Firebase Cloud Messaging push payload for a device token
 * stored in the application properties. It posts that payload to the FCM legacy HTTP endpoint and
 * reports the result with an alert. When no token is stored, or the send fails, it shows a local
 * notification three seconds later instead. SendNotification reports failure as false rather than
 * throwing, so BtnSend_Clicked only has to branch on the returned bool.
 */
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications;
using Xamarin;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifications : ContentPage
    {
        public Notifications()
        {
            InitializeComponent();
        }

        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Application.Current.Properties is a persisted key-value dictionary, so the key
                // spelling "Fcmtocken" must match wherever the token is written.
                if (Application.Current.Properties.Keys.Contains("Fcmtocken"))
                {
                    var port = Application.Current.Properties["Fcmtocken"].ToString();
                    FCMBody fcm = new FCMBody();
                    FCMNotification obj = new FCMNotification();
                    obj.title = "Xamarin Forms FCM Notifications";
                    obj.body = "Sample For FCM Push Notifications in Xamairn Forms";
                    FCMData data = new FCMData();
                    data.key1 = "";
                    data.key2 = "";
                    data.key3 = "";
                    data.key4 = "";
                    // registration_ids is an array holding only the one stored token, so this
                    // message targets a single device.
                    fcm.registration_ids = new string[] { port };
                    fcm.notification = obj;
                    fcm.data = data;

                    if (await SendNotification(fcm))
                    {
                        DisplayAlert("Alart", "Notifications Send Successfully", "Ok");
                    }
                    else
                    {
                        DisplayAlert("Alart", "Notifications Send Failed", "Ok");
                        // The local notification uses id 0 and is scheduled for three seconds
                        // after the failure.
                        CrossLocalNotifications.Current.Show("Error", "Error al mandar notificacion remota. Esto es una notificacion local", 0, DateTime.Now.AddSeconds(3));
                    }

                }
                else
                {
                    // Because a value is stored under the key here, the next click takes the send
                    // branch above.
                    Application.Current.Properties["Fcmtocken"] = "YOUR_FCM_DEVICE_TOKEN";
                    CrossLocalNotifications.Current.Show("Error", "Error al mandar notificacion remota. Esto es una notificacion local", 0, DateTime.Now.AddSeconds(3));
                }
               
            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console, so the user gets no alert in that
                // case.
                Console.WriteLine(ex.Message);
            }
        }
        public async Task<bool> SendNotification(FCMBody fcmBody)
        {
            try
            {
                // The body is serialized once so the same JSON can be posted again on the retry
                // path.
                string jsonBody = JsonConvert.SerializeObject(fcmBody);

                HttpClient httpClient = new HttpClient();

                // The legacy FCM API expects the Authorization header in the form "key=<server
                // key>".
                string accesss_key =
                 $"key={"YOUR_FCM_SERVER_KEY"}";

                // TryAddWithoutValidation skips header parsing, so the "key=..." value is added
                // exactly as written.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", accesss_key);

                var httpContent = new StringContent(jsonBody);

                // StringContent defaults to text/plain, so the content type is replaced with
                // application/json for the JSON body.
                httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                string uri = "https://fcm.googleapis.com/fcm/send";

                // ConfigureAwait(false) lets the rest of this method resume on a thread-pool
                // thread rather than the UI thread.
                var response = await httpClient.PostAsync(uri, httpContent).ConfigureAwait(false);

                var responseResult = response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    // One retry happens only when the reason phrase is exactly "Unauthorized" and
                    // RefreshAccess returns true; the retry reuses the same client and
                    // Authorization header.
                    if (response.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
                    {
                        // A new content object is built for the retry instead of posting the one
                        // already sent.
                        var retryContent = new StringContent(jsonBody);
                        retryContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        var retryResponse = await httpClient.PostAsync(uri, retryContent).ConfigureAwait(false);
                        return retryResponse.IsSuccessStatusCode;
                    }
                }
                return false;
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient timeouts surface as TaskCanceledException, and both catches log the
                // message and return false.
                Console.WriteLine(ex.Message);
                return false;
            }
            catch (Exception ex1)
            {
                Console.WriteLine(ex1.Message);
                return false;
            }
        }

}
}
