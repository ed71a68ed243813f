// Stand-in for Xamarin.Forms (Android platform assembly): Forms.Init makes the calling thread the main thread.
namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Internals.MainLoop.Install();
            global::Android.OS.Looper.PrepareMainLooper();
        }
    }
}
