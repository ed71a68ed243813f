// Stand-in for Xamarin.Android: Android.Net.Uri (file: and content: addresses; the path is the local file's).
using System.Linq;

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text, string scheme, string path)
        {
            this.text = text;
            Scheme = scheme;
            Path = path;
        }

        public string Scheme { get; }

        // Decoded path; for content://authority/abs/path it is /abs/path.
        public string Path { get; }

        public static Uri Parse(string uriString)
        {
            int colon = uriString.IndexOf(':');
            string scheme = colon > 0 ? uriString.Substring(0, colon) : null;
            // A part after the scheme that does not start with a slash, such as mailto:x, keeps x
            // as its path in this stub. Android gives a null path for such opaque URIs.
            string path = uriString.Substring(colon + 1);
            if (path.StartsWith("//"))
            {
                int slash = path.IndexOf('/', 2);
                path = slash < 0 ? "" : path.Substring(slash);
            }
            int end = path.IndexOfAny(new[] { '?', '#' });
            if (end >= 0)
            {
                path = path.Substring(0, end);
            }
            return new Uri(uriString, scheme, System.Uri.UnescapeDataString(path));
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return Parse("file://" + Encode(System.IO.Path.GetFullPath(file.Path)));
        }

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
        {
            return Parse(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));
        }

        static string Encode(string path)
        {
            return string.Join("/", path.Split('/').Select(System.Uri.EscapeDataString));
        }

        public override string ToString()
        {
            return text;
        }
    }
}
