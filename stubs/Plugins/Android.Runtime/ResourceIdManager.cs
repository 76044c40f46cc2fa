// Stand-in for Xamarin.Android's Android.Runtime.ResourceIdManager. The generated Resource class calls it from its
// static constructor so that the ids of referenced libraries are brought up to date; this head has no such libraries,
// so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
