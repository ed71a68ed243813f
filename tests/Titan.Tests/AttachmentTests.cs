/*
 * Tests attachments end to end. Each test starts a TitanServer and runs a scripted phone session
 * against its BaseUrl through PhoneRun. It then checks entries of the returned output array and
 * what the server's Store received. Pictures are made on the fly with ImageSharp in new folders.
 * Assertions read the output at fixed positions, so they are tied to the exact step lists.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using server::Titan.Server;
using Dto = server::Api.Class;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace Titan.Tests
{
    // Issue 12: attachments (prílohy) to jobs and devices.
    public class AttachmentTests
    {
        /// <summary>
        /// Passes this server's BaseUrl and the given steps to PhoneRun.Login, whose result the
        /// tests hand to PhoneRun.Run as the script.
        /// </summary>
        static string[] Login(TitanServer s, params string[] then)
        {
            return PhoneRun.Login(s.BaseUrl, then);
        }

        // A picture of that size in a new folder (noise: it does not compress to a few bytes).
        static string Picture(string name, int width, int height, bool noise = false)
        {
            string path = Path.Combine(PhoneRun.NewHome(), name);
            // The fixed seed makes the noise, and so the file size, the same on every run.
            Random random = new Random(1);
            using (Image<Rgb24> image = new Image<Rgb24>(width, height, new Rgb24(200, 50, 50)))
            {
                if (noise)
                {
                    // Random bytes overwrite each row's raw Rgb24 data, three bytes a pixel, so a
                    // 300 by 300 noise picture carries 270,000 bytes that PNG cannot shrink much.
                    image.ProcessPixelRows(rows => { for (int y = 0; y < rows.Height; y++) random.NextBytes(System.Runtime.InteropServices.MemoryMarshal.AsBytes(rows.GetRowSpan(y))); });
                }
                image.Save(path);
            }
            return path;
        }

        static (int, int) Pixels(byte[] picture)
        {
            // Identify reads the picture's size from its header without decoding the pixels.
            IImageInfo info = Image.Identify(picture);
            return (info.Width, info.Height);
        }

        [Fact]
        public void PhotosGoToTheChosenJobAndShowThere()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // No TxName is typed for small, so its file name becomes its attachment name, as
                // the names checked below show.
                string big = Picture("big.png", 2600, 1300), small = Picture("foto+1.png", 40, 30);
                // Before the last job is chosen, the server stops answering for the saved attachments.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), 35, () => { lock (s.Store) s.Store.Fail["Attachment/GetList"] = 500; },
                    Login(s, "menu", "row ListViewMenu Prílohy", "tap BtnSave", "answer Ok",
                    "tap BtnJobFind", "type TxKeyword servis", "enter TxKeyword", "row LvItems 0",
                    "tap BtnFileAddCamera", "photo " + big, "type TxName Foto1", "type TxDesc Popis", "tap BtnSave",
                    "tap BtnFileAdd", "photo " + small, "tap BtnSave", "tap BtnSave", "wait 4", "answer Ok",
                    "menu", "row ListViewMenu Prílohy", "scan 444_1", "tap Foto1", "tap ImgPreview", "tap BtnCancel", "scan 444_3", "answer Ok"));
                // The first Save comes before any job is chosen, so the app asks for a parent
                // record.
                Assert.Contains("!! Chyba: Najskôr musíte vybrať nadradený záznam (zákazka, zariadenie, ...)!", r[13]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-001 - Servis\"", r[18]);
                Assert.Contains("Image[ImgPreview] (titan-", r[20]);
                Assert.Contains("Label \"Foto1\"", r[23]);
                Assert.Contains("Label \"foto+1.png\"", r[26]);
                Assert.Contains("!! Hotovo: Prílohy boli úspešne odoslané!", r[28]);
                Assert.Contains("(PageHome)", r[29]);

                List<Dto.Attachment> sent = s.Store.Attachments;
                // Foto1 is the typed name, and the second attachment goes under its file name.
                Assert.Equal(new[] { "Foto1", "foto+1.png" }, sent.Select(a => a.name));
                // Both belong to job 1, the first row of the servis search, with Job as the parent
                // type.
                Assert.All(sent, a => Assert.Equal((1, (int)Dto.Attachment.TypeParent.Job), (a.id_parent, a.type_parent)));
                Assert.Equal("Popis", sent[0].desc);
                // The 2:1 shape is kept: 1300 × 2560 / 2600 = 1280, while the 40 by 30 picture is
                // under the limit and keeps its size.
                Assert.Equal((2560, 1280), Pixels(sent[0].filebytes)); // resized to the setting's 2560
                Assert.Equal((40, 30), Pixels(sent[1].filebytes));

                Assert.Contains("Label[LblFilesSaved] \"Existujúce prílohy\"\nLabel \"Foto1\"\nImage (stream)\nLabel \"foto+1.png\"\nImage (stream)", r[32]);
                Assert.Contains("Editor[TxDesc] \"Popis\"", r[33]);
                Assert.Contains("Button[BtnCancel] \"Späť\"", r[33]);
                Assert.DoesNotContain("BtnDelete", r[33]);
                // The regex takes the first non-space text after ">> open ", which must lie under
                // the server's /download/1/ path.
                Assert.StartsWith(s.BaseUrl + "/download/1/", Regex.Match(r[34], ">> open (\\S+)").Groups[1].Value);
                // The 500 on Attachment/GetList shows as an unknown error, yet job 3 is still
                // chosen.
                Assert.Contains("!! Neznáma chyba:", r[36]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-003 - Montáž regálov\"", r[37]);
                Assert.DoesNotContain("Foto1", r[37]); // job 1's attachments are not shown as job 3's
            }
        }

        [Fact]
        public void ChosenFilesGoToADeviceAndTheUserIsLoggedOut()
        {
            using (TitanServer s = TitanServer.Start())
            {
                string pdf = Path.Combine(PhoneRun.NewHome(), "navod.pdf"), other = Path.Combine(Path.GetDirectoryName(pdf), "zmluva.pdf");
                byte[] big = new byte[8 * 1024 * 1024]; // over Kestrel's default body limit once sent as numbers
                Array.Fill(big, (byte)255);
                // The file is a short header plus 8,388,608 bytes of 255. Written as "255," each
                // byte takes four characters, about 33.5 million in all, above Kestrel's
                // 30,000,000-byte default.
                File.WriteAllBytes(pdf, new byte[] { 37, 80, 68, 70, 45, 49, 46, 52, 10 }.Concat(big).ToArray());
                // other is deleted on the phone before saving and must never reach the server.
                File.WriteAllBytes(other, new byte[] { 37, 80, 68, 70, 10 });
                // The second toggle is the setting shown as "Po uložení príloh". With it on, the
                // session ends after the upload, as the empty Sessions check shows.
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Nastavenia", "toggle SwGenerallyAllMediaWithMultiSelect",
                    "toggle Po uložení príloh", "back", "menu", "row ListViewMenu Prílohy", "tap BtnDeviceFind", "type TxKeyword bosch", "enter TxKeyword",
                    "row LvItems 0", "tap BtnFileAdd", "tap BtpTypePdf", "files " + Picture("foto.png", 10, 10), "files " + pdf + " " + other,
                    "tap zmluva.pdf", "tap BtnDelete", "answer Áno, vymazať", "tap BtnSave", "wait 15"));
                Assert.Contains("Entry[TxDeviceName] \"Vŕtačka Bosch\"", r[21]);
                Assert.Contains("-- file chooser open (application/pdf) --", r[23]);
                // The chooser was opened for PDFs only, so the PNG is not offered.
                Assert.Contains("?? the chooser does not offer foto.png (image/png)", r[24]);
                Assert.Contains("Label \"navod.pdf\"\nImage (img_download.png)\nLabel \"zmluva.pdf\"", r[25]);
                Assert.Contains("!! Vymazať: Naozaj chcete vymazať položku?", r[27]);
                Assert.DoesNotContain("zmluva.pdf", r[28]);
                Assert.Contains("(MainPageLogin)", r[30]);
                Assert.Contains("!! Hotovo: Prílohy boli úspešne odoslané!", r[30]);
                // Only navod.pdf arrives, on device 101, the first row of the bosch search.
                Dto.Attachment sent = Assert.Single(s.Store.Attachments);
                Assert.Equal((101, (int)Dto.Attachment.TypeParent.Device, "navod.pdf"), (sent.id_parent, sent.type_parent, sent.filename_original));
                Assert.Equal(File.ReadAllBytes(pdf), sent.filebytes); // not a picture: sent as it is
                Assert.Empty(s.Store.Sessions);
            }
        }

        [Fact]
        public void RefusedFileStopsTheUploadAndARetrySendsOnlyTheRest()
        {
            using (TitanServer s = TitanServer.Start())
            {
                // With the limit at 5000 bytes, male.png passes and the noise picture sum.png is
                // refused.
                s.Store.AttachmentMaxBytes = 5000;
                string[] r = PhoneRun.Run(PhoneRun.NewHome(), Login(s, "menu", "row ListViewMenu Prílohy", "scan 444_99", "answer Ok", "scan 444_3",
                    "tap BtnFileAdd", "photo " + Picture("male.png", 40, 30), "tap BtnSave", "tap BtnFileAdd", "photo " + Picture("sum.png", 300, 300, true), "tap BtnSave",
                    "tap BtnSave", "wait 2", "answer Ok", "tap BtnSave", "wait 2"));
                // A code with no job gives an error, and 444_3 then chooses job 3.
                Assert.Contains("!! Chyba: Zákazka s kódom: 444_99 nebola nájdená.", r[13]);
                Assert.Contains("Entry[TxJobName] \"Z-2026-003 - Montáž regálov\"", r[15]);
                Assert.Contains("!! Chyba: Súbor: sum.png nebolo možné odoslať!", r[23]);
                // After the failure only the unsent sum.png stays listed, and the already sent
                // male.png is gone.
                Assert.DoesNotContain("Label \"male.png\"", r[24]);
                Assert.Contains("Label \"sum.png\"", r[24]);
                // The retry, the second Save, fails again on the same file.
                Assert.Contains("!! Chyba: Súbor: sum.png nebolo možné odoslať!", r[26]);
                Assert.Equal("male.png", Assert.Single(s.Store.Attachments).filename_original); // sent once, not again on the retry
            }
        }
    }
}
