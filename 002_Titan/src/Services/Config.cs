/*
 * Holds fixed app settings: which attachment extensions get previews, the regex for weight
 * barcodes on income items, and the preview image size.
 */
using System.Collections.Generic;
using Titan.Views;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace Titan.Services
{
    public static class Config
    {
        /// <summary>
        /// Zoznam nasejchých povolených koncovíc pre priolohy pre náhľady
        /// </summary>
        public static List<string> PreviewExtensions 
        {
            // Builds a new list on each access, so a caller that changes it does not change what
            // other callers get.
            get 
            {
                return new List<string>() { ".jpg", ".jpeg", ".png" };
            }
        }

        /// <summary>
        /// Not anchored, so it also matches inside a longer string. For "7712345000250" group 1 is
        /// "12345" and group 2 is "000250".
        /// </summary>
        public static string IncomeItemByWeightBarcodePattern = @"77(\d{5})(\d{6})";

        public static int ImagePreviewSize = 120;
    }
}
