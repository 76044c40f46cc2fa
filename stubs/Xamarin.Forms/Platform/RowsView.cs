// Stand-in for Xamarin.Forms' platform side: what the platform reads from and does on a list, grid or picker, the
// way a renderer shows its rows and turns a user's tap into the control's selection and tap events and commands.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Platform
{
    public interface IRowsView
    {
        int RowCount { get; }

        // What the row shows: its cells, or the texts of the view built from its template.
        string RowText(int index);

        // A user's tap on the row: it is selected and the control raises its selection and tap events and commands.
        void TapRow(int index);
    }

    // A list whose rows are views built from its templates: the views of a row, where the user taps or types.
    public interface IRowViews
    {
        IEnumerable<Element> RowViews(int index);
    }

    public static class ElementText
    {
        // The texts that an element tree shows: each visible element's Text (or Value), joined.
        public static string Of(Element element)
        {
            var parts = new List<string>();
            Collect(element, parts);
            return string.Join(" | ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        static void Collect(Element element, List<string> parts)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var own = OwnText(element);
            if (own != null) parts.Add(own);
            foreach (var child in element.LogicalChildren) Collect(child, parts);
        }

        // The element's own Text, else its Value, else a tab's header, else null; a button that shows only a picture
        // shows its file.
        public static string OwnText(object element)
        {
            foreach (var name in new[] { "Text", "Value", "HeaderText" })
            {
                var property = element.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property.GetValue(element)?.ToString() ?? (element as Button)?.ImageSource?.ToString();
            }
            return null;
        }
    }
}
