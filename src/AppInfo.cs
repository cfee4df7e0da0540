/*
 * Static holder for application-wide values: version text, web address constants, a per-user data
 * folder, theme colors, and an icon and logo read from embedded resources. The properties hold no
 * cached state, so each read redoes its work.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

namespace PdfMnS
{
    static class AppInfo
    {
        public const string Name = "Welvirel PDF Merge & Split";
        public const string Version = "1.0.0.0";
        public const string HomeUrl = "https://tools.example";
        public const string VersionUrl = "https://tools.example/pdfmns/version.json";
        public const string FallbackVersionUrl = "https://tools.example/apps/pdfmns/version.json";
        public const string PageUrl = "https://tools.example/apps/pdfmns/";
        /// <summary>
        /// HelpUrl is built from PageUrl when the code is compiled, so it follows any change to
        /// PageUrl.
        /// </summary>
        public const string HelpUrl = PageUrl + "#howto";
        public static string VersionText { get { return "V" + Version; } }
        public static string ExePath { get { return Assembly.GetExecutingAssembly().Location; } }
        public static string DataDir
        {
            get
            {
                string d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalleTo", "pdfmns");
                // Creating the folder on every read lets callers write into it straight away, and
                // the call does nothing if the folder already exists.
                Directory.CreateDirectory(d);
                return d;
            }
        }

        public static readonly Color Accent = Color.FromArgb(196, 86, 18);
        public static readonly Color AccentDark = Color.FromArgb(156, 68, 14);
        public static readonly Color AccentLight = Color.FromArgb(251, 231, 218);
        public static readonly Color Ok = Color.FromArgb(29, 122, 51);
        public static readonly Color Bad = Color.FromArgb(179, 38, 30);
        public static readonly Color Dim = Color.FromArgb(120, 120, 120);
        public static Icon AppIcon
        {
            get
            {
                // Each read opens the resource stream again and returns a new Icon object.
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("PdfMnS.app.ico"))
                    return new Icon(s);
            }
        }

        public static Image Logo
        {
            get
            {
                // Each read decodes the image again and hands out a separate Bitmap.
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("PdfMnS.logo.png"))
                using (Image im = Image.FromStream(s))
                    return new Bitmap(im);   // ストリームを捨てても使えるように複製で持つ
            }
        }
    }
}
