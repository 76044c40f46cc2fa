/*
 * Checks and stores the quality readings for a timed inspection screen. When a value field loses
 * focus, the typed value is parsed, the formula rows tied to that row are recomputed, and the row
 * is coloured against its tolerances. Photo handlers fetch, show, replace or remove an image per
 * reading, using the media plugin's camera and the quality service. Two save routines prepare each
 * row, upload any pending photos first, and then send the list through SetValoresCalidad. The
 * validation entry points ask for confirmation and then pass a list to validarValores with
 * different flags, while IsBusy and BotonesEnable are shared by all these handlers to lock the UI
 * while work runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
        /// <summary>
        /// Runs when a measurement field loses focus. It finds the edited row in listaAEditar by
        /// idValor, parses the typed text, recomputes the formula rows stored under the row's
        /// orden, and then sets the red/orange flags from the tolerance range. The finally block
        /// resets IsBusy on every exit, including the early return for text rows.
        /// </summary>
        void valueFocusOutCheck(modeloEnvioDatosValores modelo, ObservableCollection<ValorCalidad> listaAEditar)
        {
            IsBusy = true;
            try
            {
            // Matches on idOFs_Operaciones_Valor; List.Find returns null when no row has that id.
            ValorCalidad calidad = listaAEditar.ToList().Find(x => x.idOFs_Operaciones_Valor == modelo.idValor);
            // Text rows skip numeric parsing and formulas entirely: they are only flagged orange
            // while their Medicion is empty, and the method returns here.
            if (calidad.tipoValorTexto)
            {
                calidad.pintarNaranja = string.IsNullOrEmpty(calidad.Medicion);
                IsBusy = false;
                return;
            }
            if (calidad != null)
            {
                // Stamps the row with the current operator's numOperario each time a value is
                // checked.
                calidad.idOperario = GlobalObject.UserData.numOperario;
            }

            try
            {
                // Holds the parsed reading. It is used for the tolerance check and wherever a
                // formula refers to this row's own orden, instead of reading calidad.Medicion.
                double? medicion = 0;
                // Decimals-only mode takes the integer part from toleranciaMin and turns the typed
                // digits into the fraction. Example: toleranciaMin 12.3 with input "45" gives
                // primera 12 and segunda "45", so medicion is 12.45; input "0,45" becomes "0.45",
                // loses its point to "045", and gives 12.045.
                if (calidad.inputarSoloDecimales)
                {
                    var primera = Convert.ToInt32(Math.Floor(calidad.toleranciaMin));
                    var segunda = modelo.value.Replace(',', '.').Replace(".", "");
                    medicion = double.Parse(primera.ToString() + "." + segunda, CultureInfo.InvariantCulture);
                    // The flag is cleared after one use, so the next focus-out parses the full
                    // value as typed; the rebuilt number is written back into Medicion so the
                    // field shows it.
                    calidad.inputarSoloDecimales = false;
                    calidad.Medicion = medicion.ToString();
                }
                else
                {
                    // Normal mode accepts a comma or a point as the decimal separator by turning
                    // commas into points and parsing with the invariant culture; empty or
                    // non-numeric text throws and is handled by the catch below.
                    medicion = double.Parse(modelo.value.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
                
                // dictValoresFuncion keeps, under an orden, the rows whose value comes from a
                // formula (funcion). Only the entries stored under the edited row's orden are
                // recomputed here.
                if (dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    foreach (var c in dictValoresFuncion[calidad.orden])
                    {
                        // Processing stops at the first entry whose frecuencia differs from the
                        // edited row's, so later entries in the same list are not recomputed even
                        // when their frecuencia matches.
                        if (c.frecuencia != calidad.frecuencia)
                        {
                            break;
                        }
                        double total = 0;
                        var cotas = new List<string>();
                        // The formula's first character is dropped and the rest is split into
                        // tokens of operator/# characters followed by digits. In the character
                        // class, #-\/ is a range from '#' to '/', which covers +, -, * and / as
                        // well as #. The empty matches the pattern also produces are discarded
                        // below.
                        string pattern = "([+#-\\/\\*]*)(\\d*)";
                        MatchCollection matches = Regex.Matches(c.funcion.Substring(1), pattern);
                        var operation = new string[matches.Count];
                        int count = 0;
                        foreach (Match match in matches)
                        {
                            if (!string.IsNullOrEmpty(match.Value))
                            {
                                cotas.Add(match.Value);
                                count++;
                            }
                        }
                        // Tokens are applied strictly left to right with no precedence. Example:
                        // funcion "=#1+#2*2" leaves "#1+#2*2", which gives the tokens "#1", "+#2"
                        // and "*2", so total = (value of row 1 + value of row 2) * 2.
                        for (int i = 0; i < cotas.Count; i++)
                        {
                            // The first token seeds total. "#n" refers to the row with orden n:
                            // this row's own orden uses the fresh medicion, any other orden uses
                            // that row's current Medicion, and an empty Medicion counts as 0.
                            if (i == 0)
                            {
                                var numero1 = cotas[i];
                                if (numero1[0] == '#')
                                {
                                    var cota = numero1.ToString().Substring(1);
                                    int cota1ABuscar = int.Parse(cota.ToString());
                                    if (cota1ABuscar == calidad.orden)
                                    {
                                        if (!string.IsNullOrEmpty(medicion.ToString()))
                                        {
                                            total = double.Parse(medicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total = 0;
                                        }
                                    }
                                    else
                                    {
                                        // The referenced row is looked up by orden in the same
                                        // list being edited.
                                        var val = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total = double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // A literal first term is parsed with the current culture. If
                                    // it starts with a non-digit, that character is dropped, so
                                    // "-5" seeds total with 5.
                                    total = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                            }
                            else
                            {
                                // Every later token is one operator character followed by either
                                // "#n", a row reference, or a plain number; cota1ABuscar is -1 for
                                // a plain number.
                                var numero = cotas[i];
                                char operador = numero[0];
                                var cota = numero.ToString().Substring(1);
                                int cota1ABuscar = 0;
                                if (cota[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota.ToString().Substring(1));
                                }
                                else
                                {
                                    cota1ABuscar = -1;
                                }

                                // A reference to the row being edited combines total with the new
                                // medicion using the token's operator. An operator other than + -
                                // * / leaves total unchanged.
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden)
                                {
                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(medicion.ToString()))
                                        {
                                            total -= double.Parse(medicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(medicion.ToString()))
                                        {
                                            total += double.Parse(medicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(medicion.ToString()))
                                        {
                                            total *= double.Parse(medicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        if (!string.IsNullOrEmpty(medicion.ToString()))
                                        {
                                            total /= double.Parse(medicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: "+i.ToString() + " MEDICION => " + total.ToString());
                                }
                                else if (cota1ABuscar != -1)
                                {
                                    // A reference to another row reads its current Medicion, with
                                    // an empty value taken as 0.
                                    var val = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total -= double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total += double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total *= double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total /= double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else
                                {
                                    // A plain numeric operand is parsed with the current culture,
                                    // not the invariant one.
                                    if (operador == '-')
                                    {
                                        total -= double.Parse(cota);
                                    }
                                    else if (operador == '+')
                                    {
                                        total += double.Parse(cota);
                                    }
                                    else if (operador == '*')
                                    {
                                        total *= double.Parse(cota);
                                    }
                                    else if (operador == '/')
                                    {
                                        total /= double.Parse(cota);
                                    }
                                }
                            }
                        }
                        // The result is stored with any decimal comma replaced by a point, which
                        // matches the comma-to-point parsing used when this row is later read as a
                        // reference.
                        c.Medicion = total.ToString().Replace(',', '.');
                    }
                }

                // Tolerances are turned into text, commas are replaced by points, and the result
                // is parsed in the invariant culture.
                var resultadoTolerancia1 = double.Parse(calidad.toleranciaMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                var resultadoTolerancia2 = double.Parse(calidad.toleranciaMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                // Boolean and text rows are never coloured by this check.
                if (medicion == null || calidad.tipoValorBooleano || calidad.tipoValorTexto)
                {
                    calidad.pintarRojo = false;
                    calidad.pintarNaranja = false;
                }
                else
                {
                    // The range check is inclusive. Example: with toleranciaMin 10 and
                    // toleranciaMax 12, a reading of 12 clears both flags, while 12.5 sets orange
                    // on a non-critical row and red on a critical one, never both.
                    if (medicion >= resultadoTolerancia1 && medicion <= resultadoTolerancia2)
                    {
                        calidad.pintarRojo = false;
                        calidad.pintarNaranja = false;
                    }
                    else
                    {
                        if (!calidad.critico)
                        {
                            calidad.pintarRojo = false;
                            calidad.pintarNaranja = true;
                        }
                        else
                        {
                            calidad.pintarRojo = true;
                            calidad.pintarNaranja = false;
                        }
                    }
                }

                IsBusy = false;
                Console.WriteLine("valueFocusOutCheck___________________________________________ END");
            }
            catch (Exception)
            {
                // When parsing fails, the reading is cleared and the same formula rows are
                // recomputed with this row's own value taken as 0; other referenced rows still use
                // their Medicion.
                calidad.Medicion = "";
                if (dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    foreach (var c in dictValoresFuncion[calidad.orden])
                    {
                        // As on the success path, recomputation stops at the first entry with a
                        // different frecuencia.
                        if (c.frecuencia != calidad.frecuencia)
                        {
                            break;
                        }
                        double total = 0;
                        var cotas = new List<string>();
                        string pattern = "([+#-\\/\\*]*)(\\d*)";
                        // The same tokenising as above, with extra console tracing of each term.
                        MatchCollection matches = Regex.Matches(c.funcion.Substring(1), pattern);
                        var operation = new string[matches.Count];
                        int count = 0;
                        foreach (Match match in matches)
                        {
                            if (!string.IsNullOrEmpty(match.Value))
                            {
                                cotas.Add(match.Value);
                                count++;
                            }
                        }
                        for (int i = 0; i < cotas.Count; i++)
                        {
                            if (i == 0)
                            {
                                var numero1 = cotas[i];
                                Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                Console.WriteLine("[valueFocusOutCheck]: numero1 => " + numero1);
                                if (numero1[0] == '#')
                                {
                                    var cota = numero1.ToString().Substring(1);
                                    int cota1ABuscar = int.Parse(cota.ToString());
                                    Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar.ToString());
                                    if (cota1ABuscar == calidad.orden)
                                    {
                                        // 0.0.ToString() is never empty, so this row's
                                        // contribution is always a parsed zero.
                                        if (!string.IsNullOrEmpty(0.0.ToString()))
                                        {
                                            total = double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total = 0;
                                        }
                                    }
                                    else
                                    {
                                        var val = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total = double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // A literal first term follows the same rule as on the success
                                    // path: a leading non-digit is dropped before parsing with the
                                    // current culture.
                                    total = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                                Console.WriteLine("[valueFocusOutCheck]: Primer valor => " + total.ToString());
                            }
                            else
                            {
                                var numero = cotas[i];
                                char operador = numero[0];
                                var cota = numero.ToString().Substring(1);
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
                                // A self-reference now combines total with 0, so + and - leave it
                                // unchanged and * zeroes it.
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden)
                                {
                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(0.0.ToString()))
                                        {
                                            total -= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(0.0.ToString()))
                                        {
                                            total += double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(0.0.ToString()))
                                        {
                                            total *= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        if (!string.IsNullOrEmpty(0.0.ToString()))
                                        {
                                            total /= double.Parse(0.0.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + i.ToString() + " MEDICION => " + total.ToString());
                                }
                                else if (cota1ABuscar != -1)
                                {
                                    // Other rows still contribute their current Medicion, with
                                    // empty values taken as 0.
                                    var val = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total -= double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total += double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total *= double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        if (!string.IsNullOrEmpty(val.Medicion))
                                        {
                                            total /= double.Parse(val.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else
                                {
                                    if (operador == '-')
                                    {
                                        total -= double.Parse(cota);
                                    }
                                    else if (operador == '+')
                                    {
                                        total += double.Parse(cota);
                                    }
                                    else if (operador == '*')
                                    {
                                        total *= double.Parse(cota);
                                    }
                                    else if (operador == '/')
                                    {
                                        total /= double.Parse(cota);
                                    }
                                }
                            }
                        }
                        // The formula result is written with a point as the decimal separator, the
                        // same as on the success path.
                        c.Medicion = total.ToString().Replace(',', '.');
                    }
                }
                IsBusy = false;
            }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Handles a tap on a row's image. A row with a stored photo path but no local capture
        /// first has its base64 image fetched from the quality service. If an image exists, a popup
        /// opens and the row is remembered for the replace and delete buttons; otherwise the camera
        /// opens directly.
        /// </summary>
        async void handle_image_click(ValorCalidad elemento)
        {
            if (!(string.IsNullOrEmpty(elemento.foto)) && elemento.myMediaFile == null)
            {
                var resultado = await _calidadService.solicitarImagenHistoricoCalidad(elemento.foto); ;
                elemento.foto64 = resultado;
            }
            if (!string.IsNullOrEmpty(elemento.foto64) || elemento.myMediaFile != null)
            {
                // The popup is always built by decoding foto64, and the stream factory wraps the
                // same byte array each time the image source asks for it.
                byte[] bArray = Convert.FromBase64String(elemento.foto64);
                ImagenPopUp = ImageSource.FromStream(() => new System.IO.MemoryStream(bArray));
                AbrirPopUpFoto = true;
                valorCalidadSeleccionadoModal = elemento;
            }
            else
            {
                FotoCamara(elemento);
            }
        }
        /// <summary>
        /// Closes the photo popup and leaves the row unchanged.
        /// </summary>
        void cerrarFotoOperacion()
        {
            AbrirPopUpFoto = false;
        }
        /// <summary>
        /// Closes the popup and retakes the photo for the row the popup was opened for.
        /// </summary>
        void Btn_Reemplazar_Foto()
        {
            AbrirPopUpFoto = false;
            FotoCamara(valorCalidadSeleccionadoModal);
        }
        /// <summary>
        /// Clears the local capture, stored path and base64 from the selected row, marks it as
        /// having no photo, and stamps it with the user's Id.
        /// </summary>
        void Btn_Eliminar_Foto()
        {
            valorCalidadSeleccionadoModal.myMediaFile = null;
            valorCalidadSeleccionadoModal.foto = "";
            valorCalidadSeleccionadoModal.foto64 = "";
            valorCalidadSeleccionadoModal.idOperario = GlobalObject.UserData.Id;
            valorCalidadSeleccionadoModal.tieneFoto = false;
            AbrirPopUpFoto = false;
        }
        /// <summary>
        /// Takes a photo for a row. The media plugin is initialized before its camera availability
        /// checks are read, and a device without camera support gets an alert and nothing else.
        /// </summary>
        async void FotoCamara(ValorCalidad elemento)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(LangFile.mensaje, "El dispositivo no soporta esta función ", "Ok");
                    return;
                }
                ValorCalidad calidad = elemento;
                // The photo is requested as "myImage.jpg" in a "Sample" directory. When the user
                // cancels, the plugin returns null, which leaves myMediaFile null and exits below.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "myImage.jpg"
                });
                calidad.myMediaFile = file;
                if (elemento.myMediaFile == null)
                {
                    return;
                }
                // The whole file is read into memory and kept as base64 in foto64 so the popup can
                // show it before saving. The MediaFile itself is uploaded later by the save
                // routines.
                var fileStream = elemento.myMediaFile.GetStream();
                byte[] bytes = new byte[fileStream.Length];
                try
                {
                    await fileStream.ReadAsync(bytes, 0, (int)fileStream.Length);
                    elemento.foto64 = Convert.ToBase64String(bytes);
                    elemento.idOperario = GlobalObject.UserData.Id;
                    elemento.tieneFoto = true;
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // Other failures, such as initialization or capture errors, are only logged to the
                // console.
                Console.WriteLine("ERROR [FotoCamara]: " + ex.Message);
            }
        }
        /// <summary>
        /// Saves the rows of ListaTab1. Each row is prepared first, but only rows with EsCotaActual
        /// are sent. Pending photos are uploaded one by one before the send, and the first failed
        /// upload shows an error and stops, so nothing is sent.
        /// </summary>
        async void guardarValores()
        {
            IsBusy = true;
            BotonesEnable = false;
            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();
            foreach (ValorCalidad valor in ListaTab1)
            {
                // Booleans are encoded as text: checked becomes "1" and counts as within limits,
                // unchecked becomes "0" and counts as out of limits, and an unset (null) checkbox
                // sends no Medicion and is not flagged.
                if (valor.tipoValorBooleano)
                {
                    if (valor.checkeado == true)
                    {
                        valor.Medicion = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.checkeado == false)
                    {
                        valor.Medicion = "0";
                        valor.valorFueraLimites = true;
                    }
                    else
                    {
                        valor.Medicion = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else if (valor.tipoValorNumerico && !string.IsNullOrEmpty(valor.Medicion))
                {
                    if (double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) >= valor.toleranciaMin
                        && double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                    {
                        valor.valorFueraLimites = false;
                    }
                    else
                    {
                        valor.valorFueraLimites = true;
                    }
                }

                // Each row is timestamped with the device's local time at save.
                valor.fecha = DateTime.Now;
                // The tool serial id comes from the selected entry of serieUtillaje. With no list,
                // an empty list or no selection (-1), it is set to -1.
                if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                {
                    valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                }
                else
                {
                    valor.idUtillajeNSerie = -1;
                }
                // Saving always resets validation: not validated, no validation date and validator
                // -1. The icon image is also dropped from the payload.
                valor.validada = false;
                valor.fechaValidada = null;
                valor.idOperarioValidacion = -1;
                valor.imagenIcono64 = null;
                if (valor.EsCotaActual)
                {
                    listaValoresAEnviar.Add(valor);
                }
            }
            // Each upload's returned path replaces foto, and the local capture is cleared so it is
            // not uploaded again. If an upload fails, rows handled before it already carry their
            // new path and no local file.
            foreach (ValorCalidad valor in listaValoresAEnviar)
            {
                if (valor.myMediaFile != null)
                {
                    var imagenRuta = await _calidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(imagenRuta))
                        valor.foto = imagenRuta;
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        BotonesEnable = true;
                        return;
                    }
                }
                valor.myMediaFile = null;
            }
            // The false argument is passed on to the service unchanged, and a result above zero
            // counts as success.
            var resultado = await _calidadService.SetValoresCalidad(listaValoresAEnviar, false);
            if (resultado > 0)
            {
                // The alert has an empty accept label and Aceptar as the cancel button, so
                // pressing Aceptar returns false. That branch re-enables the UI and reloads the
                // screen through cargarDatosIniciales.
                var respuesta = await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "",LangFile.Aceptar);
                if (!respuesta)
                {
                    IsBusy = false;
                    BotonesEnable = true;
                    await cargarDatosIniciales();
                }
            }
            else
            {
                // On failure, the UI is unlocked before the error alert is shown.
                IsBusy = false;
                BotonesEnable = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
            }
        }
        /// <summary>
        /// Runs the same preparation and upload-then-send sequence for ListaVistaUltimasValidadas,
        /// with two differences: every row is sent, not only EsCotaActual ones, and each row's
        /// frecuencia is overwritten with the selected frequency.
        /// </summary>
        async void guardarValoresUltimasValidadas()
        {
            IsBusy = true;
            BotonesEnable = false;
            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();
            foreach (ValorCalidad valor in ListaVistaUltimasValidadas)
            {
                if (valor.tipoValorBooleano)
                {
                    if (valor.checkeado == true)
                    {
                        valor.Medicion = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.checkeado == false)
                    {
                        valor.Medicion = "0";
                        valor.valorFueraLimites = true;
                    }
                    else
                    {
                        valor.Medicion = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else if (valor.tipoValorNumerico && !string.IsNullOrEmpty(valor.Medicion))
                {
                    if (double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) >= valor.toleranciaMin
                        && double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                    {
                        valor.valorFueraLimites = false;
                    }
                    else
                    {
                        valor.valorFueraLimites = true;
                    }
                }
                valor.fecha = DateTime.Now;
                valor.frecuencia = frecuenciaSeleccionada.ToString();
                if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                {
                    valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                }
                else
                {
                    valor.idUtillajeNSerie = -1;
                }
                valor.validada = false;
                valor.fechaValidada = null;
                valor.idOperarioValidacion = -1;
                valor.imagenIcono64 = null;
                // All rows go into the payload; this list has no EsCotaActual filter.
                listaValoresAEnviar.Add(valor);
            }
            foreach(ValorCalidad valor in listaValoresAEnviar)
            {
                if (valor.myMediaFile != null)
                {
                    var imagenRuta = await _calidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(imagenRuta))
                        valor.foto = imagenRuta;
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        BotonesEnable = true;
                        return;
                    }
                }
                valor.myMediaFile = null;
            }
            var resultado = await _calidadService.SetValoresCalidad(listaValoresAEnviar, false);
            if (resultado > 0)
            {
                // On success, the UI is re-enabled before the confirmation appears, and no reload
                // follows.
                IsBusy = false;
                BotonesEnable = true;
                await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
            }
        }
        /// <summary>
        /// Only the "tab1" key starts validation, for ListaTab1 with the confirmation prompt; any
        /// other value does nothing.
        /// </summary>
        void validarTab(string x)
        {
            if (x == "tab1")
            {
                Btn_Validar_Clicked(ListaTab1);
            }
        }
        /// <summary>
        /// Validates all of ListaTab1 after confirmation, passing true as the second argument of
        /// validarValores. Cancelling restores IsBusy and BotonesEnable; confirming leaves them set
        /// and calls validarValores without awaiting it.
        /// </summary>
        async void validarTodas(string x)
        {
            IsBusy = true;
            BotonesEnable = false;
            var respuesta = await Application.Current.MainPage.DisplayAlert("", LangFile.deseaValidarValoresCalidad, LangFile.Continuar, LangFile.Cancelar);
            if (respuesta)
            {
                validarValores(ListaTab1, true, false);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
            }
        }
        /// <summary>
        /// Follows the same confirm-then-validate flow with the AvisoValidarCotasAnteriores prompt,
        /// but passes true as the third argument instead of the second.
        /// </summary>
        async void validarAnteriores(string x)
        {
            IsBusy = true;
            BotonesEnable = false;
            var respuesta = await Application.Current.MainPage.DisplayAlert("", LangFile.AvisoValidarCotasAnteriores, LangFile.Aceptar, LangFile.Cancelar);
            if (respuesta)
            {
                validarValores(ListaTab1, false, true);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
            }
        }
        /// <summary>
        /// Validates any given list with both validarValores flags false, after a prompt whose text
        /// gets a question mark appended. Cancelling unlocks the UI again.
        /// </summary>
        async void Btn_Validar_Clicked(IEnumerable lista)
        {
            IsBusy = true;
            BotonesEnable = false;
            var respuesta = await Application.Current.MainPage.DisplayAlert("", LangFile.deseaValidarValoresCalidad + "?", LangFile.Continuar, LangFile.Cancelar);
            if (respuesta)
            {
                validarValores(lista, false, false);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
            }
        }
    }
}
