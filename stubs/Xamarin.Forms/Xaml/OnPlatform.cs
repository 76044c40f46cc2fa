// Stand-in for Xamarin.Forms: OnPlatform<T>, On and OnIdiom<T>, the values that differ by platform or device idiom.
// They turn into T for the platform the app runs on (Android) and the idiom of its device (Tablet).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        bool hasDefault;
        T defaultValue;

        public IList<On> Platforms { get; } = new List<On>();

        public T Default
        {
            get => defaultValue;
            set { hasDefault = true; defaultValue = value; }
        }

        public T Android { get => Get("Android"); set => Set("Android", value); }
        public T iOS { get => Get("iOS"); set => Set("iOS", value); }
        public T WinPhone { get => Get("WinPhone"); set => Set("WinPhone", value); }

        T Get(string platform)
        {
            var on = Platforms.FirstOrDefault(p => p.Platform.Contains(platform));
            return on != null ? Xaml.XamlValues.ConvertTo<T>(on.Value) : default(T);
        }

        void Set(string platform, T value) => Platforms.Add(new On { Platform = new List<string> { platform }, Value = value });

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            // An On whose Platform list is null throws here, unlike Xamarin.Forms, which skips
            // such an entry.
            var on = onPlatform.Platforms.FirstOrDefault(p => p.Platform.Contains(Device.RuntimePlatform));
            return on != null ? Xaml.XamlValues.ConvertTo<T>(on.Value) : onPlatform.hasDefault ? onPlatform.defaultValue : default(T);
        }
    }

    public class OnIdiom<T>
    {
        readonly Dictionary<TargetIdiom, T> values = new Dictionary<TargetIdiom, T>();

        public T Phone { get => Get(TargetIdiom.Phone); set => values[TargetIdiom.Phone] = value; }
        public T Tablet { get => Get(TargetIdiom.Tablet); set => values[TargetIdiom.Tablet] = value; }
        public T Desktop { get => Get(TargetIdiom.Desktop); set => values[TargetIdiom.Desktop] = value; }
        public T TV { get => Get(TargetIdiom.TV); set => values[TargetIdiom.TV] = value; }
        public T Watch { get => Get(TargetIdiom.Watch); set => values[TargetIdiom.Watch] = value; }
        public T Default { get; set; }

        T Get(TargetIdiom idiom) => values.TryGetValue(idiom, out var value) ? value : Default;

        public static implicit operator T(OnIdiom<T> onIdiom) => onIdiom.Get(Device.Idiom);
    }
}
