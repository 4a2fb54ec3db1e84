using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DRADELIN.ARP.InterOp;
using DRADELIN.Spec;
using DRADELIN.Spec.Classes;

namespace SpecExample
{
    /// <summary>
    /// SpecExample.exe [--screenshot FILE.png] [--delay MS]
    /// Reads the service settings from SpecExample.exe.config, shows a specification in ctrlSpecInfo
    /// and ctrlSpec, and opens frmEditSpec on it, which loads the catalogue from catalogueUrl. With
    /// --screenshot the screen is saved to FILE.png after MS milliseconds (5000) and the program ends.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string screenshot = null;
            var delay = 5000;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--screenshot" && i + 1 < args.Length) screenshot = args[++i];
                else if (args[i] == "--delay" && i + 1 < args.Length) delay = int.Parse(args[++i]);
            }

            var s = ConfigurationManager.AppSettings;
            var catalogueUrl = s["catalogueUrl"];
            Config.Init(catalogueUrl, s["catalogueToken"], s["enableBaseDocs"] == "true", s["userName"], s["userId"]);
            LANBEREX.InterOp.Api.Init(s["actsServiceUrl"], s["actsApiUrl"], s["actsApiToken"]);

            SampleCatalogue catalogue = null;
            if (s["sampleCatalogue"] == "true")
            {
                catalogue = new SampleCatalogue(catalogueUrl);
                catalogue.Start();
                Console.WriteLine("sample catalogue at " + catalogueUrl);
            }

            Application.EnableVisualStyles();
            Application.Run(new frmMain(SampleSpecification(), screenshot, delay));
            catalogue?.Stop();
            return 0;
        }

        /// <summary>
        /// A specification as a host program keeps it: brand, model, year and modification from the
        /// catalogue, plus colour and complectation.
        /// </summary>
        private static ModificationInfo SampleSpecification()
        {
            return new ModificationInfo
            {
                Marka = new XMarka { id = "2", title = "Toyota", shortTitle = "Toyota" },
                Model = new XModel { id = "21", title = "Camry", shortTitle = "Camry" },
                Year = 2019,
                Modification = SampleCatalogue.Camry25,
                Color = "белый",
                Complectation = "Престиж",
                DbVersion = "2024.1"
            };
        }
    }

    /// <summary>
    /// Main window: the specification in ctrlSpecInfo and ctrlSpec, and a button that opens the
    /// editor; the editor also opens once the window is shown.
    /// </summary>
    internal class frmMain : Form
    {
        private readonly ctrlSpecInfo specInfo;
        private readonly ctrlSpec spec;
        private ModificationInfo _modInfo;

        public frmMain(ModificationInfo modInfo, string screenshot, int delay)
        {
            _modInfo = modInfo;
            Name = "frmMain";
            Text = "Спецификация ТС — пример";
            ClientSize = new Size(760, 240);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(10, 10);

            specInfo = new ctrlSpecInfo { Location = new Point(10, 10), Size = new Size(738, 179) };
            spec = new ctrlSpec { Location = new Point(10, 198), Size = new Size(618, 33) };
            var btnEdit = new DRADELIN.Controls.XButton
            {
                Text = "Изменить",
                ButtonStyle = DRADELIN.Controls.XButtonStyle.Blue,
                Location = new Point(638, 200),
                Size = new Size(110, 28)
            };
            btnEdit.Click += (s, e) => OpenEditor();
            Controls.Add(specInfo);
            Controls.Add(spec);
            Controls.Add(btnEdit);

            specInfo.ModInfo = _modInfo;
            spec.Modification = _modInfo;
            spec.ModificationChanged += (sender, mod, act) => specInfo.ModInfo = _modInfo = mod;

            Shown += (s, e) => BeginInvoke((Action)OpenEditor);

            if (!string.IsNullOrEmpty(screenshot))
            {
                var timer = new Timer { Interval = delay };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    SaveScreen(screenshot);
                    Environment.Exit(0);
                };
                timer.Start();
            }
        }

        private void OpenEditor()
        {
            using (var frm = new frmEditSpec())
            {
                frm.InitSpecification(_modInfo);
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    _modInfo = frm.ModInfo;
                    specInfo.ModInfo = _modInfo;
                    spec.Modification = _modInfo;
                }
            }
        }

        /// <summary>
        /// Copies the whole screen, as the X server shows it, into a PNG file.
        /// </summary>
        private static void SaveScreen(string path)
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            using (var bmp = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bmp.Save(path, ImageFormat.Png);
            }
            Console.WriteLine("screenshot saved to " + path);
        }
    }
}
