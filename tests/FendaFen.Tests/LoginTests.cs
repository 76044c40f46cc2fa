/*
 * Checks the login screen: valid credentials lead to the shift screen with its machines, and a
 * wrong password, an empty password or a non-numeric user id keep the user on Login with the
 * matching message.
 */
using FendaFen.Portable.Idiomas;

namespace FendaFen.Tests
{
    public class LoginTests
    {
        [Fact]
        public void A_user_of_the_plant_logs_in_and_sees_the_machines_of_the_shift_screen()
        {
            using var app = new AppSession();
            // Fields are set by their control names, and the sign-in button is tapped last.
            app.Do("set lbl_UserID 1", "set lbl_Username ana", "set lbl_Password ana123", "tap Btn_signin");

            string screen = app.ScreenWhen(s => s.Contains("Horno de induccion 03"));
            Assert.StartsWith("== Turnos", screen);
            Assert.Contains("1. Torno CNC 01", screen);
            // A machine whose shift another user holds shows that user's name.
            Assert.Contains("2. Inyectora 02 | Turno ocupado por Luis Martin", screen);
            // Nothing is left waiting for an answer.
            Assert.Null(app.Platform.Pending);
        }

        [Fact]
        public void A_wrong_password_leaves_the_user_on_the_login_with_its_message()
        {
            using var app = new AppSession();
            app.Do("set lbl_UserID 1", "set lbl_Username ana", "set lbl_Password luis123", "tap Btn_signin");

            Assert.Equal(LangFile.ErrorLoginUsuario, app.Alert?.Message);
            Assert.StartsWith("== Login", app.Platform.Screen());
        }

        [Theory]
        [InlineData("set lbl_Password")]
        [InlineData("set lbl_UserID uno")]
        public void A_missing_password_or_an_id_that_is_no_number_is_refused_before_asking_the_server(string field)
        {
            using var app = new AppSession();
            // The field under test is applied after the valid values, so it is the only wrong
            // input.
            app.Do("set lbl_UserID 1", "set lbl_Username ana", "set lbl_Password ana123", field, "tap Btn_signin");

            Assert.Equal(LangFile.ErrorDatos, app.Alert?.Message);
            Assert.StartsWith("== Login", app.Platform.Screen());
        }
    }
}
