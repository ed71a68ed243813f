// Stand-in for the Android support libraries: ContextCompat (permissions are granted), FragmentActivity, AppCompatActivity; Android.Widget.
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            // Always Granted; Android reports the real state.
            return Permission.Granted;
        }
    }
}

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace Android.Widget
{
    // ZebraReceiver imports Android.Widget and uses nothing from it; the namespace needs a type to exist.
    internal static class NamespaceAnchor
    {
    }
}
