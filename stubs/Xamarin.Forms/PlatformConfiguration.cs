// Stand-in for Xamarin.Forms: the platform-configuration namespaces that the app's files import. The app sets no
// platform-specific value; the namespaces hold the platforms that such values are keyed by.
namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum UIModalPresentationStyle { FullScreen, FormSheet, Automatic, OverFullScreen, PageSheet }
}
