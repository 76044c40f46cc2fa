// Stand-in for Xamarin.Forms: gradient brushes (Xamarin.Forms) and shapes with their geometry (Xamarin.Forms.Shapes).
// They keep their values (a path keeps its markup); nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public sealed class GradientStop : Element
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop), Color.Default);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(float), typeof(GradientStop), 0f);

        public GradientStop() { }

        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public float Offset { get => (float)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        public IList<GradientStop> GradientStops { get; } = new ObservableCollection<GradientStop>();
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public static readonly BindableProperty EndPointProperty = BindableProperty.Create(nameof(EndPoint), typeof(Point), typeof(LinearGradientBrush), new Point(1, 1));

        public Point EndPoint { get => (Point)GetValue(EndPointProperty); set => SetValue(EndPointProperty, value); }
    }

    public class PointTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = Parse.Numbers(value);
            return new Point(n[0], n[1]);
        }
    }
}

namespace Xamarin.Forms.Shapes
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    [TypeConverter(typeof(PathGeometryConverter))]
    public abstract class Geometry : BindableObject
    {
    }

    // A geometry given by path markup ("M10,10 L20,20 Z"), kept as written.
    public sealed class PathGeometry : Geometry
    {
        public PathGeometry(string markup) => Markup = markup;
        public string Markup { get; }
        public override string ToString() => Markup;
    }

    public class PathGeometryConverter : TypeConverter
    {
        /// <summary>
        /// Xamarin.Forms parses this markup into the Figures of a PathGeometry. This stub only
        /// turns null or whitespace-only text into null, and it does not read or check the rest of
        /// the markup.
        /// </summary>
        public override object ConvertFromInvariantString(string value) => string.IsNullOrWhiteSpace(value) ? null : new PathGeometry(value.Trim());
    }

    public abstract class Shape : View
    {
        public static readonly BindableProperty FillProperty = BindableProperty.Create(nameof(Fill), typeof(Brush), typeof(Shape), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Stretch), typeof(Shape), Stretch.None);

        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Stretch Aspect { get => (Stretch)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public sealed class Path : Shape
    {
        public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(Data), typeof(Geometry), typeof(Path), null);

        public Geometry Data { get => (Geometry)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }
}
