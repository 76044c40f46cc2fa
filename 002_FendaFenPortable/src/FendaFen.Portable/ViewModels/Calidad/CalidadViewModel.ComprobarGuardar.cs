/*
 * Handles entry, photos and saving of quality measurements in CalidadViewModel. valueFocusOutCheck
 * runs when a measurement loses focus: it parses the typed text, recomputes formula values that
 * depend on it through dictValoresFuncion, and sets the orange and red flags from tolerance and
 * criticality. The photo handlers share valorCalidadSeleccionadoModal: handle_image_click fills it
 * when it shows the popup, the replace and delete buttons act on it, and FotoCamara fills
 * myMediaFile and foto64. guardarValores gathers the current values of each visible tab and stamps
 * them as unvalidated, except on the fourth tab. It then uploads pending photos and saves the
 * values through SetValoresCalidad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using FendaFen.Portable.Services;
using FendaFen.Portable.Models.Calidad;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.ObjectModel;
using FendaFen.Portable.Models;
using Plugin.Connectivity;
using FendaFen.Portable.Idiomas;


using Newtonsoft.Json;
using Telerik.XamarinForms.Primitives;
using System.Globalization;
using Plugin.LocalNotifications;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /*
        * metodos backend
        */
        void valueFocusOutCheck(modeloEnvioDatosValores modelo, ObservableCollection<ValorCalidad> listaAEditar)
        {
            // modelo.value is the raw typed text, and modelo.idValor picks the edited value from
            // listaAEditar. IsBusy stays true until the finally block, which also covers the early
            // return for text values.
            IsBusy = true;
            try
            {
            // Find returns the first value with that id, or null when none matches.
            ValorCalidad calidad = listaAEditar.ToList().Find(x => x.idOFs_Operaciones_Valor == modelo.idValor);

            // Text values are not parsed: they only turn orange while empty, and no formula or
            // tolerance is evaluated for them.
            if (calidad.tipoValorTexto)
            {
                calidad.pintarNaranja = string.IsNullOrEmpty(calidad.Medicion);
                IsBusy = false;
                return;
            }


            if (calidad != null)
            {
                // The operator recorded here is numOperario, while the photo handlers store
                // UserData.Id.
                calidad.idOperario = GlobalObject.UserData.numOperario;
            }


            try
            {
                double? valorUsuarioNumero = 0;

                // With inputarSoloDecimales set, the typed digits become decimals after the
                // integer part of toleranciaMin. With toleranciaMin 12.3 and "45" typed the value
                // is 12.45; with toleranciaMin 0.05 and "0,15" typed, the separators are removed
                // and the value is 0.015. The flag is then cleared, so the next focus-out parses
                // the text normally.
                if (calidad.inputarSoloDecimales)
                {
                    // caso de valores con decimales donde el decimal es parte entera 1 --> 0,1
                    var parteEntera = Convert.ToInt32(Math.Floor(calidad.toleranciaMin)); // Este esta asi porque hay que quitar los decimales que quedan fuera de min y tolerancia. P.ej si deberia ser 0,1 no puede ser 0,015 puesto que entraria dentro del rango por error
                    var parteDecimalString = modelo.value.Replace(',', '.').Replace(".", "");

                    // The integer part and the digits are joined with a dot and parsed
                    // invariantly, so the result does not depend on the current culture.
                    valorUsuarioNumero = double.Parse(parteEntera + "." + parteDecimalString, CultureInfo.InvariantCulture);
                    calidad.inputarSoloDecimales = false;
                }
                else
                {
                    // A comma decimal is accepted and parsed invariantly. Text that is not a
                    // number throws and lands in the catch block, which clears the measurement.
                    valorUsuarioNumero = double.Parse(modelo.value.Replace(',', '.'), CultureInfo.InvariantCulture);
                }

                // dictValoresFuncion maps an orden to the formula values that use it. Only the
                // leading entries with the same frecuencia as the edited value are recomputed,
                // because the loop stops at the first one with a different frecuencia.
                if (dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    foreach (ValorCalidad valor in dictValoresFuncion[calidad.orden])
                    {
                        //en cuanto encontramos una funcion con frecuencia diferente, salimos
                        if (valor.frecuencia != calidad.frecuencia)
                            break;

                        double medicionFuncion = 0;
                        List<string> numeros = new List<string>();

                        // explico expresions regulares https://regex101.com/r/9SJyzG/1
                        string pattern = @"([+#-\/\*]*)(\d*)";
                        // The first character of the formula is skipped. Each match is a run of
                        // operator or # characters followed by digits, and the empty matches the
                        // pattern also yields are dropped below. With "#1-#2" after that first
                        // character, the tokens are "#1" and "-#2".
                        MatchCollection matches = Regex.Matches(valor.funcion.Substring(1), pattern);
                        var primerosDatos = new string[matches.Count];


                        int umbral = 0;
                        foreach (Match match in matches)
                        {
                            if (!string.IsNullOrEmpty(match.Value))
                            {
                                numeros.Add(match.Value);
                                umbral++;
                            }
                        }


                        // Tokens are applied strictly left to right, with no precedence. With
                        // orden 1 at 2 and orden 2 at 3, the tokens "#1", "+#2", "*2" give (2+3)*2
                        // = 10.
                        for (int i = 0; i < numeros.Count; i++)
                        {
                            //1-valoSolicitado
                            if (i == 0)
                            {
                                var numero1 = numeros[i];

                                // A first token starting with # names a value by its orden. The
                                // active value uses the number just typed rather than its stored
                                // Medicion; any other value is looked up in listaAEditar, and an
                                // empty measurement counts as 0.
                                if (numero1[0] == '#')
                                {
                                    var cota = numero1.ToString().Substring(1);
                                    // The digits after # are the orden of the referenced value.
                                    var cota1ABuscar = int.Parse(cota.ToString());

                                    if (cota1ABuscar == calidad.orden) //es el valor activo
                                    {
                                        if (!string.IsNullOrEmpty(valorUsuarioNumero.ToString()))
                                        {
                                            // The nullable number goes through its string form,
                                            // with commas turned to dots, before being parsed
                                            // invariantly.
                                            medicionFuncion = double.Parse(valorUsuarioNumero.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion = 0;
                                        }
                                    }
                                    else //hemos de buscar el valor medicion
                                    {
                                        // The lookup returns the first value in the edited list
                                        // with that orden.
                                        var calidadAuxiliar = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion = double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // A constant first token is parsed with the current culture.
                                    // When it starts with a non-digit such as a sign, that
                                    // character is dropped, so "-5" gives 5.
                                    medicionFuncion = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                            }
                            else
                            {
                                // Every later token is one operator character followed by either
                                // #orden or a constant, and cota1ABuscar is -1 for constants.
                                var cotaString = numeros[i];
                                var signo = cotaString[0];
                                // cota is the token without its operator, for example "#2" for
                                // "+#2" or "2" for "+2".
                                var cota = cotaString.ToString().Substring(1);

                                int cota1ABuscar = 0;
                                if (cota[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota.ToString().Substring(1));
                                }
                                else
                                {
                                    cota1ABuscar = -1;
                                }

                                //buscamos el valor 
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden) //es el valor activo
                                {
                                    // A reference to the active value applies the typed number
                                    // with the operator. An operator character other than -, + , *
                                    // or / leaves the running result unchanged.
                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty(valorUsuarioNumero.ToString()))
                                        {
                                            medicionFuncion -= double.Parse(valorUsuarioNumero.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion -= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty(valorUsuarioNumero.ToString()))
                                        {
                                            medicionFuncion += double.Parse(valorUsuarioNumero.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion += double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty(valorUsuarioNumero.ToString()))
                                        {
                                            medicionFuncion *= double.Parse(valorUsuarioNumero.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion *= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty(valorUsuarioNumero.ToString()))
                                        {
                                            medicionFuncion /= double.Parse(valorUsuarioNumero.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion /= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }

                                    Console.WriteLine("[valueFocusOutCheck]: " + i.ToString() + " MEDICION => " + medicionFuncion.ToString());
                                }
                                else if (cota1ABuscar != -1)  //hemos de buscar el valor medicion
                                {
                                    // Other values are read from their current Medicion in
                                    // listaAEditar, and an empty measurement counts as 0.
                                    var calidadAuxiliar = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion -= double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion -= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion += double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion += double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion *= double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion *= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion /= double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion /= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                }
                                else //no hay que buscar valores
                                {
                                    // Constants are parsed with the current culture and applied
                                    // with the same four operators, so "*2" doubles the running
                                    // result.
                                    if (signo == '-')
                                    {
                                        medicionFuncion -= double.Parse(cota);
                                    }
                                    else if (signo == '+')
                                    {
                                        medicionFuncion += double.Parse(cota);
                                    }
                                    else if (signo == '*')
                                    {
                                        medicionFuncion *= double.Parse(cota);
                                    }
                                    else if (signo == '/')
                                    {
                                        medicionFuncion /= double.Parse(cota);
                                    }
                                }
                            }
                        }

                        // The result is stored as text with any comma turned into a dot, so a
                        // comma-decimal culture still yields "5.5" rather than "5,5".
                        valor.Medicion = medicionFuncion.ToString().Replace(',', '.');
                    }
                }

                // Tolerances go through their string form, with commas turned to dots, and are
                // parsed invariantly, giving the limits as doubles whatever the current culture.
                double toleraciaMinDouble = double.Parse(calidad.toleranciaMin.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                double toleraciaMaxDouble = double.Parse(calidad.toleranciaMax.ToString().Replace(',', '.'), NumberFormatInfo.InvariantInfo);

                // si no hay valor o si el valor es fuera no haremos caso a la medición
                if (!valorUsuarioNumero.HasValue || calidad.tipoValorBooleano || calidad.tipoValorTexto)
                {
                    // Boolean and text values, or a missing number, get no colour. Otherwise an
                    // in-range number, with inclusive limits, clears both colours. An out-of-range
                    // number turns orange, or red instead when the value is critical: with limits
                    // 2 to 3, 3.5 is orange on a normal value and red on a critical one.
                    calidad.pintarRojo = false;
                    calidad.pintarNaranja = false;
                    calidad.Medicion = valorUsuarioNumero.ToString();
                }
                else if (valorUsuarioNumero >= toleraciaMinDouble && valorUsuarioNumero <= toleraciaMaxDouble)
                {
                    calidad.pintarRojo = false;
                    calidad.pintarNaranja = false;
                    calidad.Medicion = valorUsuarioNumero.ToString();
                }

                else if (!calidad.critico)
                {
                    // Out of range on a non-critical value: orange only.
                    calidad.pintarRojo = false;
                    calidad.pintarNaranja = true;
                    calidad.Medicion = valorUsuarioNumero.ToString();
                }
                else
                {
                    // Out of range on a critical value: red only, never both colours.
                    calidad.pintarRojo = true;
                    calidad.pintarNaranja = false;
                    calidad.Medicion = valorUsuarioNumero.ToString();
                }

                // Medicion ends as the typed number in the current culture's format, for example
                // "0,1" under a comma-decimal culture.
                calidad.Medicion = valorUsuarioNumero.ToString();

                IsBusy = false;

                Console.WriteLine("END FUNCION valueFocusOutCheck __________________________________");
            }
            catch (Exception e1)
            {
                // Any exception above, such as unparsable input, clears the measurement and
                // recomputes the dependent formulas with the active value taken as 0. For "#1+#2"
                // with orden 1 active and orden 2 measured as 3, the result is 3.
                calidad.Medicion = "";
                if (dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    // Same frequency cut-off as in the main path.
                    foreach (ValorCalidad valor in dictValoresFuncion[calidad.orden])
                    {
                        //en cuanto encontramos una funcion con frecuencia diferente, salimos
                        if (valor.frecuencia != calidad.frecuencia)
                            break;

                        double medicionFuncion = 0;
                        List<string> numeros = new List<string>();

                        // explico expresions regulares https://regex101.com/r/9SJyzG/1
                        string pattern = @"([+#-\/\*]*)(\d*)";
                        // The formula is tokenised exactly as above; only the source of the active
                        // value differs.
                        MatchCollection matches = Regex.Matches(valor.funcion.Substring(1), pattern);
                        var primerosDatos = new string[matches.Count];


                        int umbral = 0;
                        foreach (Match match in matches)
                        {
                            if (!string.IsNullOrEmpty(match.Value))
                            {
                                numeros.Add(match.Value);
                                umbral++;
                            }
                        }

                        for (int i = 0; i < numeros.Count; i++)
                        {
                            //1-valoSolicitado
                            if (i == 0)
                            {
                                var numero1 = numeros[i];
                                Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                Console.WriteLine("[valueFocusOutCheck]: numero1 => " + numero1);

                                if (numero1[0] == '#')
                                {
                                    var cota = numero1.ToString().Substring(1);
                                    var cota1ABuscar = int.Parse(cota.ToString());
                                    Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar.ToString());

                                    // The active value contributes 0 here, because its text could
                                    // not be read.
                                    if (cota1ABuscar == calidad.orden) //es el valor activo
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionFuncion = double.Parse("0.0".Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion = 0;
                                        }
                                    }
                                    else //hemos de buscar el valor medicion
                                    {
                                        // Other values still come from their stored Medicion, with
                                        // empty counting as 0.
                                        var calidadAuxiliar = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion = double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // Constant first tokens are handled as in the main path.
                                    medicionFuncion = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }

                                Console.WriteLine("[valueFocusOutCheck]: Primer valor => " + medicionFuncion.ToString());
                            }
                            else
                            {
                                var cotaString = numeros[i];
                                var signo = cotaString[0];
                                var cota = cotaString.ToString().Substring(1);
                                Console.WriteLine("[valueFocusOutCheck]: " + i.ToString() + " cota => " + cota);

                                int cota1ABuscar = 0;
                                if (cota[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota.ToString().Substring(1));
                                }
                                else
                                {
                                    cota1ABuscar = -1;
                                }

                                Console.WriteLine("[valueFocusOutCheck]: " + i.ToString() + " cota1ABuscar => " + cota1ABuscar.ToString());
                                Console.WriteLine("[valueFocusOutCheck]: " + i.ToString() + " calidad.orden => " + calidad.orden.ToString());


                                //buscamos el valor 
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden) //es el valor activo
                                {
                                    // With the active value at 0, + and - leave the result
                                    // unchanged and * turns it to 0.
                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionFuncion -= double.Parse("0.0".Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion -= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionFuncion += double.Parse("0.0".Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion += double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionFuncion *= double.Parse("0.0".Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion *= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionFuncion /= double.Parse("0.0".Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion /= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }

                                    Console.WriteLine("[valueFocusOutCheck]: " + i.ToString() + " MEDICION => " + medicionFuncion.ToString());
                                }
                                else if (cota1ABuscar != -1)  //hemos de buscar el valor medicion
                                {
                                    // Referenced values that are not the active one are applied
                                    // exactly as in the main path.
                                    var calidadAuxiliar = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion -= double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion -= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion += double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion += double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion *= double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion *= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                    else if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAuxiliar.Medicion))
                                        {
                                            medicionFuncion /= double.Parse(calidadAuxiliar.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
                                        }
                                        else
                                        {
                                            medicionFuncion /= double.Parse("0.0", NumberFormatInfo.InvariantInfo);
                                        }
                                    }
                                }
                                else //no hay que buscar valores
                                {
                                    // Constant operands are applied as in the main path, parsed
                                    // with the current culture.
                                    if (signo == '-')
                                    {
                                        medicionFuncion -= double.Parse(cota);
                                    }
                                    else if (signo == '+')
                                    {
                                        medicionFuncion += double.Parse(cota);
                                    }
                                    else if (signo == '*')
                                    {
                                        medicionFuncion *= double.Parse(cota);
                                    }
                                    else if (signo == '/')
                                    {
                                        medicionFuncion /= double.Parse(cota);
                                    }
                                }
                            }
                        }

                        // Stored with a dot decimal, as in the main path.
                        valor.Medicion = medicionFuncion.ToString().Replace(',', '.');
                    }
                }
            }
            }
            finally
            {
                // IsBusy is released on every way out, including the early return for text values
                // and the catch path.
                IsBusy = false;
            }
        }

        /// <summary>
        /// A stored photo reference without a local capture is first downloaded as base64. Any
        /// image then opens the popup and remembers the element for the replace and delete buttons;
        /// with no image at all, the camera opens directly.
        /// </summary>
        async void handle_image_click(ValorCalidad elemento)
        {
            //si tenemos la foto en la base de datos y no tenemos ni fotocat ni foto de galeria
            if (!string.IsNullOrEmpty(elemento.foto) && elemento.myMediaFile == null)
            {
                // The download runs again on every click while the value has a stored reference
                // and no local capture.
                string foto64 = await _calidadService.solicitarImagenHistoricoCalidad(elemento.foto);
                elemento.foto64 = foto64;
            }

            if (!string.IsNullOrEmpty(elemento.foto64) || elemento.myMediaFile != null)
            {
                byte[] data = Convert.FromBase64String(elemento.foto64);
                // The factory returns a new MemoryStream over the same bytes on each call, so the
                // image source can be read more than once.
                ImagenPopUp = ImageSource.FromStream(
                                  () => { return new MemoryStream(data); });

                AbrirPopUpFoto = true;

                // Remembered so Btn_Reemplazar_Foto and Btn_Eliminar_Foto act on the value being
                // shown.
                valorCalidadSeleccionadoModal = elemento;
            }
            else
            {
                // With no image on the value, a click starts a capture instead.
                FotoCamara(elemento);
            }
        }


        void cerrarFotoOperacion()
        {
            AbrirPopUpFoto = false;
        }

        void Btn_Reemplazar_Foto()
        {
            // Closes the popup and retakes the photo for the value it showed.
            AbrirPopUpFoto = false;
            FotoCamara(valorCalidadSeleccionadoModal);
        }

        void Btn_Eliminar_Foto()
        {
            // Deleting only clears the image fields locally; nothing is sent until the values are
            // saved.
            valorCalidadSeleccionadoModal.myMediaFile = null;
            valorCalidadSeleccionadoModal.foto = "";
            valorCalidadSeleccionadoModal.foto64 = "";
            // The current user's Id is stamped as the one who changed the photo, and tieneFoto
            // drops to false.
            valorCalidadSeleccionadoModal.idOperario = GlobalObject.UserData.Id;
            valorCalidadSeleccionadoModal.tieneFoto = false;
            AbrirPopUpFoto = false;
        }

        async void FotoCamara(ValorCalidad elemento)
        {
            try
            {
                // The media plugin is initialised before its camera properties are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    // Without a camera or photo support, the user is told and nothing on the value
                    // changes.
                    await Application.Current.MainPage.DisplayAlert(LangFile.mensaje,
                "El dispositivo no soporta esta función ", "Ok");
                    return;
                }

                var calidad = elemento;
                // The photo is stored under a fixed directory and file name passed to the plugin.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "myImage.jpg"
                });
                // myMediaFile is set even when no photo is taken, so a cancelled capture also
                // clears any earlier media file before the early return.
                calidad.myMediaFile = file;

                if (elemento.myMediaFile == null)
                    return;

                // The whole photo is read into memory and kept as base64 in foto64, so the popup
                // can show it without a download; tieneFoto marks the value as having a photo.
                Stream st = elemento.myMediaFile.GetStream();
                byte[] imageByte = new byte[st.Length];

                try
                {
                    await st.ReadAsync(imageByte, 0, (int)st.Length);
                    elemento.foto64 = Convert.ToBase64String(imageByte);
                    elemento.idOperario = GlobalObject.UserData.Id;
                    elemento.tieneFoto = true;
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the value keeps whatever was set before the failure.
                Console.WriteLine("ERROR [FotoCamara]: " + ex.Message);
            }

        }


        /// <summary>
        /// The four tab blocks below apply the same classification to each visible tab's list. They
        /// differ in how the frequency is read from the tab title and in whether validation is
        /// reset.
        /// </summary>
        async void guardarValores()
        {
            // Busy state and disabled buttons last for the whole save and are released only on the
            // paths that end it.
            IsBusy = true;
            BotonesEnable = false;
            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();

            // Tabs are processed only when visible, so values on hidden tabs are neither stamped
            // nor sent.
            if (PrimerTabVisible)
            {
                foreach (ValorCalidad calidad in ListaTab1)
                {
                    // Boolean values: a true check saves "1" in range, false saves "0" out of
                    // range, and no answer saves a null measurement in range.
                    if (calidad.tipoValorBooleano)
                    {
                        if (calidad.checkeado == true)
                        {
                            calidad.Medicion = "1";
                            calidad.valorFueraLimites = false;
                        }
                        else if (calidad.checkeado == false)
                        {
                            calidad.Medicion = "0";
                            calidad.valorFueraLimites = true;
                        }
                        else
                        {
                            calidad.Medicion = null;
                            calidad.valorFueraLimites = false;
                        }
                    }
                    else
                    {
                        // Numeric values are classified only when a measurement was entered, with
                        // inclusive limits and commas read as dots. An empty one keeps its
                        // previous valorFueraLimites.
                        if (calidad.tipoValorNumerico && !string.IsNullOrEmpty(calidad.Medicion))
                        {
                            if (double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) >= calidad.toleranciaMin && double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) <= calidad.toleranciaMax)
                            {
                                calidad.valorFueraLimites = false;
                            }
                            else
                            {
                                calidad.valorFueraLimites = true;
                            }
                        }
                    }

                    calidad.fecha = DateTime.Now;
                    // The frequency is the second space-separated word before the first '/' of the
                    // tab title, so a title "A 10/B" gives "10". A title with no space before the
                    // '/' throws IndexOutOfRangeException.
                    calidad.frecuencia = PrimerTabTitulo.Split('/')[0].Split(' ')[1];

                    //gestion de utillaje
                    if (calidad.serieUtillaje != null && calidad.serieUtillaje.Count > 0 && calidad.selectedIndex != -1)
                    {
                        // Tooling works as in validation: the selected serial's id, or -1 with no
                        // list or no selection.
                        calidad.idUtillajeNSerie = calidad.serieUtillaje[calidad.selectedIndex].id;
                    }
                    else
                    {
                        calidad.idUtillajeNSerie = -1;
                    }

                    // Values from the first three tabs are saved as not validated, which clears
                    // any earlier validation date and operator.
                    calidad.validada = false;
                    calidad.fechaValidada = null;
                    calidad.idOperarioValidacion = -1;
                    calidad.imagenIcono64 = null;

                    // Every value in a visible tab is stamped, but only those with EsCotaActual
                    // are sent.
                    if (calidad.EsCotaActual)
                    {
                        listaValoresAEnviar.Add(calidad);
                    }
                }
            }

            // Second tab: same steps, with the frequency read from SegundoTabTitulo.
            if (SegundoTabVisible)
            {
                foreach (ValorCalidad calidad in ListaTab2)
                {
                    if (calidad.tipoValorBooleano)
                    {
                        if (calidad.checkeado == true)
                        {
                            calidad.Medicion = "1";
                            calidad.valorFueraLimites = false;
                        }
                        else if (calidad.checkeado == false)
                        {
                            calidad.Medicion = "0";
                            calidad.valorFueraLimites = true;
                        }
                        else
                        {
                            calidad.Medicion = null;
                            calidad.valorFueraLimites = false;
                        }
                    }
                    else
                    {
                        if (calidad.tipoValorNumerico && !string.IsNullOrEmpty(calidad.Medicion))
                        {
                            if (double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) >= calidad.toleranciaMin && double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) <= calidad.toleranciaMax)
                            {
                                calidad.valorFueraLimites = false;
                            }
                            else
                            {
                                calidad.valorFueraLimites = true;
                            }
                        }
                    }

                    calidad.fecha = DateTime.Now;
                    calidad.frecuencia = SegundoTabTitulo.Split('/')[0].Split(' ')[1];

                    //gestion de utillaje
                    if (calidad.serieUtillaje != null && calidad.serieUtillaje.Count > 0 && calidad.selectedIndex != -1)
                    {
                        calidad.idUtillajeNSerie = calidad.serieUtillaje[calidad.selectedIndex].id;
                    }
                    else
                    {
                        calidad.idUtillajeNSerie = -1;
                    }

                    calidad.validada = false;
                    calidad.fechaValidada = null;
                    calidad.idOperarioValidacion = -1;
                    calidad.imagenIcono64 = null;

                    if (calidad.EsCotaActual)
                    {
                        listaValoresAEnviar.Add(calidad);
                    }
                }
            }

            // Third tab: same steps, with the frequency read from TercerTabTitulo.
            if (TercerTabVisible)
            {
                foreach (ValorCalidad calidad in ListaTab3)
                {
                    if (calidad.tipoValorBooleano)
                    {
                        if (calidad.checkeado == true)
                        {
                            calidad.Medicion = "1";
                            calidad.valorFueraLimites = false;
                        }
                        else if (calidad.checkeado == false)
                        {
                            calidad.Medicion = "0";
                            calidad.valorFueraLimites = true;
                        }
                        else
                        {
                            calidad.Medicion = null;
                            calidad.valorFueraLimites = false;
                        }
                    }
                    else
                    {
                        if (calidad.tipoValorNumerico && !string.IsNullOrEmpty(calidad.Medicion))
                        {
                            if (double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) >= calidad.toleranciaMin && double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) <= calidad.toleranciaMax)
                            {
                                calidad.valorFueraLimites = false;
                            }
                            else
                            {
                                calidad.valorFueraLimites = true;
                            }
                        }
                    }

                    calidad.fecha = DateTime.Now;
                    calidad.frecuencia = TercerTabTitulo.Split('/')[0].Split(' ')[1];

                    //gestion de utillaje
                    if (calidad.serieUtillaje != null && calidad.serieUtillaje.Count > 0 && calidad.selectedIndex != -1)
                    {
                        calidad.idUtillajeNSerie = calidad.serieUtillaje[calidad.selectedIndex].id;
                    }
                    else
                    {
                        calidad.idUtillajeNSerie = -1;
                    }

                    calidad.validada = false;
                    calidad.fechaValidada = null;
                    calidad.idOperarioValidacion = -1;
                    calidad.imagenIcono64 = null;

                    if (calidad.EsCotaActual)
                    {
                        listaValoresAEnviar.Add(calidad);
                    }
                }
            }

            // Fourth tab: same classification and tooling, but its frequency comes from a
            // different title format and its validation state is kept.
            if (CuartoTabVisible)
            {
                foreach (ValorCalidad calidad in ListaTab4)
                {
                    if (calidad.tipoValorBooleano)
                    {
                        if (calidad.checkeado == true)
                        {
                            calidad.Medicion = "1";
                            calidad.valorFueraLimites = false;
                        }
                        else if (calidad.checkeado == false)
                        {
                            calidad.Medicion = "0";
                            calidad.valorFueraLimites = true;
                        }
                        else
                        {
                            calidad.Medicion = null;
                            calidad.valorFueraLimites = false;
                        }
                    }
                    else
                    {
                        if (calidad.tipoValorNumerico && !string.IsNullOrEmpty(calidad.Medicion))
                        {
                            if (double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) >= calidad.toleranciaMin && double.Parse(calidad.Medicion.Replace(',', '.'), NumberFormatInfo.InvariantInfo) <= calidad.toleranciaMax)
                            {
                                calidad.valorFueraLimites = false;
                            }
                            else
                            {
                                calidad.valorFueraLimites = true;
                            }
                        }
                    }

                    calidad.fecha = DateTime.Now;
                    // Here the frequency is the text after the first '(' up to the first '/', so
                    // "A (5/B" gives "5". A title with no '(' before the '/' throws.
                    calidad.frecuencia = CuartoTabTitulo.Split('/')[0].Split('(')[1];

                    //gestion de utillaje
                    if (calidad.serieUtillaje != null && calidad.serieUtillaje.Count > 0 && calidad.selectedIndex != -1)
                    {
                        calidad.idUtillajeNSerie = calidad.serieUtillaje[calidad.selectedIndex].id;
                    }
                    else
                    {
                        calidad.idUtillajeNSerie = -1;
                    }

                    // Validation fields are left as they were, so values already validated stay
                    // validated when saved from this tab.
                    calidad.validada = calidad.validada;
                    calidad.fechaValidada = calidad.fechaValidada;
                    calidad.idOperarioValidacion = calidad.idOperarioValidacion;
                    calidad.imagenIcono64 = null;

                    if (calidad.EsCotaActual)
                    {
                        listaValoresAEnviar.Add(calidad);
                    }
                }
            }

            // Photos are uploaded one by one. The first failed upload shows the error and stops
            // before anything is saved, though earlier values already hold their new foto.
            foreach (ValorCalidad valor in listaValoresAEnviar)
            {
                if (valor.myMediaFile != null)
                {
                    string foto = await _calidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(foto))
                    {
                        valor.foto = foto;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error,
                        LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        BotonesEnable = true;
                        return;
                    }
                }

                // The media file is cleared from every value sent, with or without a photo.
                valor.myMediaFile = null;


            }
            // A positive result counts as saved. The confirmation's only button is the cancel
            // button Aceptar, so closing it returns false, re-enables the buttons and reloads the
            // initial data.
            if (await _calidadService.SetValoresCalidad(listaValoresAEnviar, false) > 0)
            {
                if (!await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar))
                {
                    IsBusy = false;
                    BotonesEnable = true;
                    await cargarDatosIniciales();
                }
            }
            else
            {
                // On failure the buttons are re-enabled before the error is shown, and nothing is
                // reloaded.
                IsBusy = false;
                BotonesEnable = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error,
                LangFile.ErrorValoresCalidad, LangFile.Aceptar);
            }




        }

    }
}
