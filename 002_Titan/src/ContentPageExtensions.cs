/*
 * Colors a page's navigation bar by connection state: the bar color found on the first call is
 * kept as the default, restored while App.Instance.IsOnline is true, and replaced by dark red
 * while offline.
 */
using System;
using Xamarin.Forms;
using Titan;

public static class ContentPageExtensions
{
    public static Color? NavBarBackgroundColorByConnectionDefault;
    public static void ChangeStyleByConnection(this ContentPage iPage)
    {
        try
        {
            if (iPage.Parent is NavigationPage)
            {
                // Captured once and shared by all pages, so later pages get the first page's bar
                // color back.
                if (!NavBarBackgroundColorByConnectionDefault.HasValue)
                    NavBarBackgroundColorByConnectionDefault = ((NavigationPage)iPage.Parent).BarBackgroundColor;
                if (Titan.App.Instance.IsOnline)
                    ((NavigationPage)iPage.Parent).BarBackgroundColor = NavBarBackgroundColorByConnectionDefault ?? Color.Black;
                else ((NavigationPage)iPage.Parent).BarBackgroundColor = Color.DarkRed;
            }
        }
        catch (Exception ex) { Utility.WriteError(ex.ToString()); }
    }
}
