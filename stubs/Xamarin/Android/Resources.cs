// Stand-in for Xamarin.Android: Android.Content.Res.Resources and Android.Util.DisplayMetrics (the stand-in phone's screen).
namespace Android.Content.Res
{
    public class Resources
    {
        internal Resources()
        {
        }

        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Medium = 160,
    }

    public class DisplayMetrics
    {
        // The stand-in phone's text screen has Android's baseline density (mdpi).
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Medium;
    }
}
