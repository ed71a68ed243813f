using System;
using Xamarin.Forms;
using Titan;

public static class ContentPageExtensions
{
    public static Color? NavBarBackgroundColorByConnectionDefault;
    public static void ChangeStyleByConnection(this ContentPage some)
    {
        try
        {
            if (some.Parent is NavigationPage)
            {
                if (!NavBarBackgroundColorByConnectionDefault.HasValue)
                    NavBarBackgroundColorByConnectionDefault = ((NavigationPage)some.Parent).BarBackgroundColor;
                if (Titan.App.Instance.IsOnline)
                    ((NavigationPage)some.Parent).BarBackgroundColor = NavBarBackgroundColorByConnectionDefault ?? Color.Black;
                else ((NavigationPage)some.Parent).BarBackgroundColor = Color.DarkRed;
            }
        }
        catch (Exception ex) { Utility.WriteError(ex.ToString()); }
    }
}
