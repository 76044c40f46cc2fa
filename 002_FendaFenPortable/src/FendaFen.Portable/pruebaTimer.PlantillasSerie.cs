/*
 * Builds the visual tree for two list cell templates on the pruebaTimer page. In each,
 * LoadDataTemplate creates a StackLayout holding one Label, binds the label's text to the item's
 * nSerie property and styles it with a resource found through FindStaticResource. That lookup
 * checks the new elements first, then the supplied parent chain, then the application resources.
 * The two templates differ only in background color: transparent for the normal cell and a fixed
 * opaque color for the selected one. A caller must set parentValues before calling
 * LoadDataTemplate.
 */
namespace FendaFen.Portable
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Auxiliares;
    using Idiomas;
    using Telerik.XamarinForms.DataControls;
    using Telerik.XamarinForms.DataGrid;
    using Telerik.XamarinForms.Input;
    using Telerik.XamarinForms.DataControls.ListView;
    using Telerik.XamarinForms.Primitives;

    public partial class pruebaTimer : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class PlantillaValoresPieza1
        {
            /// <summary>
            /// Returns the first match for key in the Resources of any VisualElement in parents,
            /// taken in array order. Entries that are not elements, or whose Resources is null, are
            /// skipped.
            /// </summary>
            private static global::System.Object FindStaticResource(global::System.Object[] parents, string key)
            {
                foreach (global::System.Object parent in parents)
                {
                    global::Xamarin.Forms.VisualElement element = parent as global::Xamarin.Forms.VisualElement;
                    global::System.Object value;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                    {
                        return value;
                    }
                }

                // If no application is running or it lacks the key, a KeyNotFoundException is
                // thrown, so a missing style key stops the whole cell from being built.
                global::System.Object applicationValue;
                if (global::Xamarin.Forms.Application.Current != null
                    && global::Xamarin.Forms.Application.Current.Resources != null
                    && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out applicationValue))
                {
                    return applicationValue;
                }

                throw new global::System.Collections.Generic.KeyNotFoundException("StaticResource not found for key " + key);
            }

            internal sealed class PlantillaSerie
            {
                /// <summary>
                /// Ancestor chain of the template host, nearest first. It must be non-null before
                /// LoadDataTemplate runs, because its Length is read there.
                /// </summary>
                internal global::System.Object[] parentValues;
                internal global::FendaFen.Portable.pruebaTimer root;
                
                public PlantillaSerie()
                {
                }
                
                internal global::System.Object LoadDataTemplate()
                {
                    global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
                    global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();

                    stackLayout.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
                    stackLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;

                    label.Margin = new global::Xamarin.Forms.Thickness(10);
                    label.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;

                    // The label and layout are put ahead of the copied chain so their own
                    // resources are searched first. For example, three inherited parents give a
                    // five-slot array with the inherited entries at indexes 2 to 4. The field
                    // itself is left unchanged, so repeated calls do not grow it.
                    global::System.Object[] parentValues = new global::System.Object[this.parentValues.Length + 2];
                    global::System.Array.Copy(this.parentValues, 0, parentValues, 2, this.parentValues.Length);
                    parentValues[0] = label;
                    parentValues[1] = stackLayout;
                    label.Style = (global::Xamarin.Forms.Style)FindStaticResource(parentValues, "valores-listado_key");

                    // The binding path resolves against the cell's BindingContext, meaning the
                    // list item shown in that row.
                    label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "nSerie");
                    // A locally set TextColor takes precedence over any TextColor the style
                    // supplies.
                    label.TextColor = global::Xamarin.Forms.Color.White;

                    stackLayout.Children.Add(label);

                    return stackLayout;
                }
            }
            
            internal sealed class PlantillaSerieSeleccionada
            {
                /// <summary>
                /// Same contract as in PlantillaSerie: it must be set before LoadDataTemplate,
                /// which reads its Length.
                /// </summary>
                internal global::System.Object[] parentValues;
                internal global::FendaFen.Portable.pruebaTimer root;
                
                public PlantillaSerieSeleccionada()
                {
                }
                
                internal global::System.Object LoadDataTemplate()
                {
                    global::Xamarin.Forms.StackLayout stackLayout = new global::Xamarin.Forms.StackLayout();
                    global::Xamarin.Forms.Label label = new global::Xamarin.Forms.Label();

                    // This background is the only difference from PlantillaSerie's cell.
                    stackLayout.BackgroundColor = new global::Xamarin.Forms.Color(0.21176470816135406, 0.658823549747467, 0.5176470875740051, 1.0);
                    stackLayout.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;

                    label.Margin = new global::Xamarin.Forms.Thickness(10);
                    label.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;

                    global::System.Object[] parentValues = new global::System.Object[this.parentValues.Length + 2];
                    global::System.Array.Copy(this.parentValues, 0, parentValues, 2, this.parentValues.Length);
                    parentValues[0] = label;
                    parentValues[1] = stackLayout;
                    label.Style = (global::Xamarin.Forms.Style)FindStaticResource(parentValues, "valores-listado_key");

                    label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "nSerie");
                    label.TextColor = global::Xamarin.Forms.Color.White;

                    stackLayout.Children.Add(label);

                    return stackLayout;
                }
            }
        }
    }
}
