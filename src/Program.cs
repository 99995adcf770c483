/*
 * Draws the tool's line icons, hosts them in a small control and shows themed dialogs with a
 * `MessageBox.Show`-style call. The updater then uses these pieces. `Main` picks the target
 * executable and a fresh download folder, builds a progress window, and starts an asynchronous
 * download once that window is shown. The completion handler continues into the install, which
 * validates the file, ends running copies at the target path, swaps the file in through a staged
 * copy and restarts it. Progress and status updates are marshalled onto the window's thread. Every
 * failure shows a dialog and then exits the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace PubgTool
{
    /// <summary>
    /// Glyphs are authored in a 24 by 24 unit grid, which `Draw` maps onto any target rectangle.
    /// </summary>
    public static class GlassGlyph
    {
        public static void Draw(Graphics graphics, Rectangle bounds, string name, Color color)
        {
            // The caller's transform and smoothing are saved here and put back at the end, so one
            // call never affects later drawing on the same `Graphics`.
            GraphicsState state = graphics.Save();
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.TranslateTransform(bounds.X, bounds.Y);
            // Scaling by `bounds` divided by 24 maps grid units to pixels; a 48 by 48 rectangle
            // doubles every coordinate and line width.
            graphics.ScaleTransform(bounds.Width / 24f, bounds.Height / 24f);
            using (Pen pen = new Pen(color, 1.65f)
            {
                StartCap = System.Drawing.Drawing2D.LineCap.Round,
                EndCap = System.Drawing.Drawing2D.LineCap.Round,
                LineJoin = System.Drawing.Drawing2D.LineJoin.Round
            })
            using (SolidBrush fill = new SolidBrush(color))
            {
                // A null name falls back to "tools", and matching ignores case. Any name not
                // listed reaches the default case, a circle with a short vertical stroke and a
                // dot.
                switch ((name ?? "tools").ToLowerInvariant())
                {
                    case "helmet":
                        using (System.Drawing.Drawing2D.GraphicsPath shell = new System.Drawing.Drawing2D.GraphicsPath())
                        {
                            // Battle-royale helmet profile: rounded top, face visor and chin opening.
                            shell.AddArc(3, 2, 19, 19, 180, 180);
                            shell.AddLine(22, 11, 21, 19);
                            shell.AddLine(21, 19, 16, 21);
                            shell.AddLine(16, 21, 14, 17);
                            shell.AddLine(14, 17, 2, 17);
                            shell.AddLine(2, 17, 3, 12);
                            shell.CloseFigure();
                            graphics.FillPath(fill, shell);
                        }
                        // The vent strokes use a fixed dark colour instead of the caller's colour,
                        // so they show up as cut-outs on the filled shell.
                        using (Pen vents = new Pen(Color.FromArgb(35, 41, 52), 1.8f))
                        {
                            graphics.DrawLine(vents, 4, 10, 14, 11);
                            graphics.DrawLine(vents, 3, 14, 13, 15);
                            graphics.DrawLine(vents, 17, 8, 16, 15);
                        }
                        break;
                    case "home":
                        graphics.DrawLines(pen, new[] { new Point(2,11), new Point(12,2), new Point(22,11), new Point(20,11), new Point(20,21), new Point(5,21), new Point(5,11) });
                        graphics.DrawRectangle(pen, 10, 14, 5, 7);
                        break;
                    case "monitor":
                    case "fps":
                        graphics.DrawRectangle(pen, 2, 3, 20, 14);
                        graphics.DrawLine(pen, 12, 17, 12, 22);
                        graphics.DrawLine(pen, 7, 22, 17, 22);
                        break;
                    case "cpu":
                        graphics.DrawRectangle(pen, 5, 5, 14, 14);
                        // With x = 7, 12 and 17, each side of the chip gets three pins.
                        for (int x = 7; x <= 17; x += 5)
                        {
                            graphics.DrawLine(pen, x, 1, x, 5);
                            graphics.DrawLine(pen, x, 19, x, 23);
                            graphics.DrawLine(pen, 1, x, 5, x);
                            graphics.DrawLine(pen, 19, x, 23, x);
                        }
                        break;
                    case "ram":
                        graphics.DrawRectangle(pen, 2, 5, 20, 13);
                        // With x = 5, 10 and 15 (20 exceeds 19), three chip outlines are drawn,
                        // each with a contact line below the module.
                        for (int x = 5; x <= 19; x += 5)
                        {
                            graphics.DrawRectangle(pen, x, 8, 2, 5);
                            graphics.DrawLine(pen, x, 18, x, 22);
                        }
                        break;
                    case "gpu":
                        graphics.DrawRectangle(pen, 4, 4, 18, 16);
                        graphics.DrawEllipse(pen, 10, 7, 10, 10);
                        graphics.DrawLine(pen, 15, 7, 15, 17);
                        graphics.DrawLine(pen, 10, 12, 20, 12);
                        // y = 5, 10, 15 and 20 give four bracket stubs on the card's left edge.
                        for (int y = 5; y < 21; y += 5)
                            graphics.DrawLine(pen, 1, y, 4, y);
                        break;
                    case "apps":
                        graphics.DrawRectangle(pen, 3, 3, 7, 7);
                        graphics.DrawRectangle(pen, 14, 3, 7, 7);
                        graphics.DrawRectangle(pen, 3, 14, 7, 7);
                        graphics.DrawRectangle(pen, 14, 14, 7, 7);
                        break;
                    case "user":
                        graphics.DrawEllipse(pen, 7, 2, 10, 10);
                        graphics.DrawArc(pen, 3, 14, 18, 15, 180, 180);
                        graphics.DrawLine(pen, 3, 21, 21, 21);
                        break;
                    case "apk":
                        graphics.DrawLines(pen, new[] { new Point(6,2), new Point(15,2), new Point(20,7), new Point(20,22), new Point(5,22), new Point(5,2) });
                        graphics.DrawLine(pen, 15, 2, 15, 8);
                        graphics.DrawLine(pen, 15, 8, 20, 8);
                        graphics.DrawRectangle(pen, 9, 11, 7, 7);
                        graphics.DrawLine(pen, 10, 9, 11, 11);
                        graphics.DrawLine(pen, 15, 9, 14, 11);
                        break;
                    case "clean":
                        graphics.DrawLine(pen, 17, 2, 11, 13);
                        graphics.DrawPolygon(pen, new[] { new Point(8,11), new Point(15,15), new Point(12,22), new Point(2,17) });
                        graphics.DrawLine(pen, 7, 17, 6, 20);
                        graphics.DrawLine(pen, 10, 18, 9, 21);
                        break;
                    case "update":
                        graphics.DrawArc(pen, 3, 3, 18, 18, 35, 140);
                        graphics.DrawArc(pen, 3, 3, 18, 18, 215, 140);
                        graphics.DrawLines(pen, new[] { new Point(3,4), new Point(3,10), new Point(9,10) });
                        graphics.DrawLines(pen, new[] { new Point(21,20), new Point(21,14), new Point(15,14) });
                        break;
                    case "power":
                        graphics.DrawArc(pen, 3, 3, 18, 18, -55, 290);
                        graphics.DrawLine(pen, 12, 1, 12, 12);
                        break;
                    case "play":
                        graphics.FillPolygon(fill, new[] { new Point(7,2), new Point(22,12), new Point(7,22) });
                        break;
                    case "settings":
                        // y = 5, 12 and 19 give three slider rails, each with its own knob
                        // ellipse.
                        for (int y = 5; y <= 19; y += 7)
                            graphics.DrawLine(pen, 2, y, 22, y);
                        graphics.DrawEllipse(pen, 6, 2, 6, 6);
                        graphics.DrawEllipse(pen, 14, 9, 6, 6);
                        graphics.DrawEllipse(pen, 5, 16, 6, 6);
                        break;
                    case "shield":
                        graphics.DrawPolygon(pen, new[] { new Point(12,2), new Point(21,5), new Point(20,15), new Point(12,23), new Point(4,15), new Point(3,5) });
                        graphics.DrawLines(pen, new[] { new Point(8,12), new Point(11,15), new Point(17,8) });
                        break;
                    case "gear":
                        graphics.DrawEllipse(pen, 5, 5, 14, 14);
                        graphics.DrawEllipse(pen, 9, 9, 6, 6);
                        // Eight spokes sit 45 degrees apart, running from radius 7 to radius 10
                        // around (12,12). For example, i = 2 gives an angle of π/2 and a spoke
                        // from (12,19) to (12,22).
                        for (int i=0;i<8;i++)
                        {
                            double angle = i*Math.PI/4;
                            graphics.DrawLine(pen, 12+7*(float)Math.Cos(angle), 12+7*(float)Math.Sin(angle), 12+10*(float)Math.Cos(angle), 12+10*(float)Math.Sin(angle));
                        }
                        break;
                    case "tools":
                        graphics.DrawArc(pen, 10, 1, 12, 12, -30, 240);
                        graphics.DrawLine(pen, 11, 10, 2, 19);
                        graphics.DrawLine(pen, 4, 22, 14, 12);
                        graphics.DrawLine(pen, 2, 19, 4, 22);
                        graphics.DrawLine(pen, 20, 2, 16, 6);
                        graphics.DrawLine(pen, 16, 6, 19, 9);
                        graphics.DrawLine(pen, 19, 9, 23, 5);
                        break;
                    default:
                        graphics.DrawEllipse(pen, 3, 3, 18, 18);
                        graphics.DrawLine(pen, 12, 7, 12, 14);
                        graphics.FillEllipse(fill, 11, 17, 2, 2);
                        break;
                }
            }
            graphics.Restore(state);
        }
    }

    /// <summary>
    /// Paints a single `GlassGlyph` in the current `ForeColor` on a transparent, double-buffered
    /// surface.
    /// </summary>
    public sealed class GlassIcon : Control
    {
        public string Glyph { get; set; } = "helmet";

        public GlassIcon()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            ForeColor = GlassTheme.Accent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The glyph is centred with a 4-pixel margin per side and capped at 48 pixels. A 40 by
            // 30 control gets a 22-pixel glyph. A control smaller than 9 pixels still gets 1
            // pixel, so `Draw` never receives a zero or negative size.
            int glyphSize = Math.Max(1, Math.Min(48, Math.Min(Width - 8, Height - 8)));
            Rectangle bounds = new Rectangle((Width - glyphSize) / 2, (Height - glyphSize) / 2, glyphSize, glyphSize);
            GlassGlyph.Draw(e.Graphics, bounds, Glyph, ForeColor);
        }
    }

    public static class GlassMessageBox
    {
        /// <summary>
        /// Arguments follow the order of `MessageBox.Show`: an optional owner, then text, then
        /// caption. Button, icon and default-button values are found by type wherever they appear.
        /// A missing enum becomes its zero value, so the defaults are OK only, no icon and the
        /// first button.
        /// </summary>
        public static DialogResult Show(params object[] arguments)
        {
            int offset = arguments.Length > 0 && arguments[0] is IWin32Window ? 1 : 0;
            IWin32Window owner = offset == 1 ? (IWin32Window)arguments[0] : Form.ActiveForm;
            string text = arguments.Length > offset ? Convert.ToString(arguments[offset]) : "";
            string caption = arguments.Length > offset + 1 ? Convert.ToString(arguments[offset + 1]) : "PUBG TOOL";
            MessageBoxButtons buttons = arguments.OfType<MessageBoxButtons>().FirstOrDefault();
            MessageBoxIcon icon = arguments.OfType<MessageBoxIcon>().FirstOrDefault();
            MessageBoxDefaultButton defaultButton = arguments.OfType<MessageBoxDefaultButton>().FirstOrDefault();

            // When no owner is passed, the first open form is used only to detect a call from
            // another thread. The call is then re-run on that form's thread with the same
            // arguments, and its result is returned.
            Control anchor = owner as Control ?? (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
            if (anchor != null && anchor.InvokeRequired)
                return (DialogResult)anchor.Invoke(new Func<DialogResult>(() => Show(arguments)));

            DialogResult[] results = Results(buttons);
            using (GlassForm dialog = new GlassForm())
            {
                dialog.Text = GlassLanguage.Translate(caption);
                const int dialogWidth = 570;
                int messageHeight = TextRenderer.MeasureText(text ?? "", GlassTheme.Font(11f), new Size(dialogWidth - 70, 1200),
                    TextFormatFlags.WordBreak).Height;
                // The height follows the measured text, clamped between 245 and 570. Text 60
                // pixels tall gives 210, which is raised to 245; text 500 pixels tall gives 650,
                // which is cut to 570.
                dialog.ClientSize = new Size(dialogWidth, Math.Max(245, Math.Min(570, 150 + messageHeight)));
                dialog.FormBorderStyle = FormBorderStyle.None;
                dialog.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                dialog.ShowInTaskbar = owner == null;
                GlassPanel surface = new GlassPanel { Dock = DockStyle.Fill, CornerRadius = 22, GlassOpacity = 175, Padding = new Padding(25) };
                dialog.Controls.Add(surface);
                Label title = new Label { Text = GlassLanguage.Translate(caption), Dock = DockStyle.Top, Height = 42,
                    Font = GlassTheme.Font(17f, FontStyle.Bold), ForeColor = icon == MessageBoxIcon.Error || icon == MessageBoxIcon.Warning ? GlassTheme.Accent : GlassTheme.Text,
                    TextAlign = GlassLanguage.IsArabic ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft };
                TextBox body = new TextBox { Text = GlassLanguage.Translate(text), Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                    BorderStyle = BorderStyle.None, Font = GlassTheme.Font(11f), BackColor = Color.FromArgb(25, 31, 42), ForeColor = GlassTheme.Text,
                    RightToLeft = GlassLanguage.IsArabic ? RightToLeft.Yes : RightToLeft.No };
                FlowLayoutPanel buttonRow = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 58, FlowDirection = GlassLanguage.IsArabic ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                    WrapContents = false, Padding = new Padding(0, 8, 0, 0) };
                // The fill body is added first. Docking works from the last added control, so the
                // title and button row claim their edges before the body takes the remaining
                // space.
                surface.Controls.Add(body); surface.Controls.Add(buttonRow); surface.Controls.Add(title);

                List<Button> created = new List<Button>();
                foreach (DialogResult result in results)
                {
                    // With a client width of 570, one button gives 490, two give 240 and three
                    // give 156, so the width always clamps to 150.
                    GlassButton button = new GlassButton { Text = ButtonLabel(result), Width = Math.Max(105, Math.Min(150, (dialog.ClientSize.Width - 70) / results.Length - 10)), Height = 43,
                        Margin = new Padding(5, 0, 5, 0), Primary = result == DialogResult.Yes || result == DialogResult.OK, DialogResult = result, AccessibleName = result.ToString() };
                    buttonRow.Controls.Add(button);
                    created.Add(button);
                    // Giving the Cancel button the form's `CancelButton` lets Escape and that
                    // button return Cancel.
                    if (result == DialogResult.Cancel) dialog.CancelButton = button;
                }
                // `MessageBoxDefaultButton` values step by 256, so dividing picks the button
                // index: Button2 (256) selects the second button. The result is clamped to the
                // buttons that exist, so Button3 on an OK-only box still selects OK.
                int selected = Math.Min(created.Count - 1, ((int)defaultButton) / 256);
                dialog.AcceptButton = created[Math.Max(0, selected)];
                dialog.Shown += (sender, args) => created[Math.Max(0, selected)].Focus();
                dialog.KeyPreview = true;
                // Escape is also handled here for button sets that have no Cancel, such as
                // `YesNo`, so closing always yields the result chosen by `DismissResult`.
                dialog.KeyDown += (sender, args) => { if (args.KeyCode == Keys.Escape) { dialog.DialogResult = DismissResult(results); dialog.Close(); } };
                DialogResult answered = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                // A dialog closed without any button, for example from the window frame, reports
                // `Cancel` (or `None`) even when it has no Cancel button, so any result outside the
                // button set is mapped to the same result Escape would give.
                return results.Contains(answered) ? answered : DismissResult(results);
            }
        }

        /// <summary>
        /// The priority order is Cancel, then No, then Abort, otherwise the first button. `YesNo`
        /// therefore gives No, `AbortRetryIgnore` gives Abort, and OK gives OK.
        /// </summary>
        private static DialogResult DismissResult(DialogResult[] results)
        {
            if (results.Contains(DialogResult.Cancel)) return DialogResult.Cancel;
            if (results.Contains(DialogResult.No)) return DialogResult.No;
            if (results.Contains(DialogResult.Abort)) return DialogResult.Abort;
            return results[0];
        }

        /// <summary>
        /// The order of the returned array is the on-screen order of the buttons and the index used
        /// by the default-button choice. Any button set not listed, including OK, gives a single
        /// OK.
        /// </summary>
        private static DialogResult[] Results(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                default: return new[] { DialogResult.OK };
            }
        }

        /// <summary>
        /// Each label passes an Arabic and an English string to `GlassLanguage.Text`. Any result
        /// not listed is labelled OK.
        /// </summary>
        private static string ButtonLabel(DialogResult result)
        {
            switch (result)
            {
                case DialogResult.Yes: return GlassLanguage.Text("نعم", "Yes");
                case DialogResult.No: return GlassLanguage.Text("لا", "No");
                case DialogResult.Cancel: return GlassLanguage.Text("إلغاء", "Cancel");
                case DialogResult.Retry: return GlassLanguage.Text("إعادة المحاولة", "Retry");
                case DialogResult.Abort: return GlassLanguage.Text("إيقاف", "Abort");
                case DialogResult.Ignore: return GlassLanguage.Text("تجاهل", "Ignore");
                default: return GlassLanguage.Text("موافق", "OK");
            }
        }
    }
}

namespace ExternalUpdater
{
    internal static class Program
    {
        /// <summary>
        /// Shared by the building, progress and status methods. They are set once by `BuildForm`
        /// before the message loop starts and read later from download callbacks.
        /// </summary>
        static Form form;
        static ProgressBar bar;
        static Label status;
        static Label percent;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // An empty or whitespace first argument is treated as absent, and the target then
            // defaults to `PubgTool.exe` beside this updater.
            string targetExe = args.Length > 0 && !string.IsNullOrWhiteSpace(args[0])
                ? args[0]
                : System.IO.Path.Combine(Application.StartupPath, "PubgTool.exe");
            // A new GUID folder per run keeps a download from clashing with files left behind by
            // an earlier or concurrent run.
            string downloadDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PubgTool", "UpdateDownloads", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(downloadDir);
            string tempExe = System.IO.Path.Combine(downloadDir, "PubgTool_Update.exe");

            BuildForm();
            // The download starts only after the window is shown, so the progress controls exist
            // and are visible before any callback updates them.
            form.Shown += (s, e) => StartDownload(targetExe, tempExe);
            Application.Run(form);
        }

        static void BuildForm()
        {
            form = new PubgTool.GlassForm
            {
                Text = "PUBG TOOL - External Updater",
                Size = new System.Drawing.Size(500, 230),
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                BackColor = PubgTool.GlassTheme.Palette(18, 18, 22)
            };

            Label title = new Label
            {
                Text = "⬇️ جاري تحميل التحديث",
                ForeColor = System.Drawing.Color.White,
                Font = new System.Drawing.Font(PubgTool.GlassTheme.Family, 13, System.Drawing.FontStyle.Bold),
                AutoSize = true,
                Location = new System.Drawing.Point(25, 25)
            };

            status = new Label
            {
                Text = "برجاء الانتظار...",
                ForeColor = System.Drawing.Color.Silver,
                Font = new System.Drawing.Font(PubgTool.GlassTheme.Family, 9f),
                AutoSize = false,
                Size = new System.Drawing.Size(430, 30),
                Location = new System.Drawing.Point(25, 60)
            };

            // The bar starts in marquee mode because the percentage is not known yet.
            // `SetProgress` switches it to continuous once a value arrives.
            bar = new ProgressBar
            {
                Minimum = 0,
                Maximum = 100,
                Value = 0,
                Style = ProgressBarStyle.Marquee,
                Size = new System.Drawing.Size(430, 25),
                Location = new System.Drawing.Point(25, 100)
            };

            percent = new Label
            {
                Text = "…",
                ForeColor = System.Drawing.Color.Orange,
                Font = new System.Drawing.Font(PubgTool.GlassTheme.Family, 11, System.Drawing.FontStyle.Bold),
                AutoSize = false,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Size = new System.Drawing.Size(430, 30),
                Location = new System.Drawing.Point(25, 132)
            };

            form.Controls.Add(title);
            form.Controls.Add(status);
            form.Controls.Add(bar);
            form.Controls.Add(percent);
        }

        /// <summary>
        /// Calls from another thread are re-posted to the window's thread without waiting. Calls
        /// after the window is disposed are dropped. The value is clamped to 0–100, so 150 shows
        /// 100% and -5 shows 0%.
        /// </summary>
        static void SetProgress(int value)
        {
            if (form.IsDisposed) return;
            if (form.InvokeRequired) { form.BeginInvoke(new Action<int>(SetProgress), value); return; }
            value = Math.Max(0, Math.Min(100, value));
            bar.Style = ProgressBarStyle.Continuous;
            bar.Value = value;
            percent.Text = value + "%";
        }

        /// <summary>
        /// Follows the same thread and disposal rules as `SetProgress`.
        /// </summary>
        static void SetStatus(string text)
        {
            if (form.IsDisposed) return;
            if (form.InvokeRequired) { form.BeginInvoke(new Action<string>(SetStatus), text); return; }
            status.Text = text;
        }

        static void StartDownload(string targetExe, string tempExe)
        {
            try
            {
                // TLS 1.2 is set for the process before the HTTPS request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // A stale file at the temp path is cleared, and its attributes are reset first so
                // that a read-only copy can be deleted. A failure here is ignored, and the
                // download then writes to the same path.
                try
                {
                    if (System.IO.File.Exists(tempExe))
                    {
                        System.IO.File.SetAttributes(tempExe, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(tempExe);
                    }
                }
                catch { }

                WebClient wc = new WebClient();

                // While the reported percentage is zero, the status shows the byte count received
                // instead, so the user still sees progress.
                wc.DownloadProgressChanged += (s, e) =>
                {
                    if (e.ProgressPercentage > 0)
                    {
                        SetProgress(e.ProgressPercentage);
                        SetStatus("جاري تحميل التحديث...");
                    }
                    else
                    {
                        SetStatus("جاري التحميل... " + FormatBytes(e.BytesReceived));
                    }
                };

                wc.DownloadFileCompleted += (s, e) =>
                {
                    // The client is disposed first on every outcome, since no path uses it after
                    // completion.
                    wc.Dispose();

                    if (e.Cancelled)
                    {
                        PubgTool.GlassMessageBox.Show("تم إلغاء التحديث", "PUBG TOOL", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Application.Exit();
                        return;
                    }

                    if (e.Error != null)
                    {
                        PubgTool.GlassMessageBox.Show("فشل تحميل التحديث:\n" + e.Error.Message, "PUBG TOOL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                        return;
                    }

                    // Reached only when the download was neither cancelled nor failed.
                    InstallUpdate(targetExe, tempExe);
                };

                SetStatus("بدء تحميل ملف التحديث...");
                // The no-cache header asks any cache along the way for a fresh copy of the build.
                wc.Headers[HttpRequestHeader.CacheControl] = "no-cache";
                wc.DownloadFileAsync(new Uri(PubgTool.WebsiteUpdateSource.DownloadUrl), tempExe);
            }
            catch (Exception ex)
            {
                PubgTool.GlassMessageBox.Show("فشل التحديث:\n" + ex.Message, "PUBG TOOL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        static void InstallUpdate(string targetExe, string tempExe)
        {
            try
            {
                // The bar is forced to 100% because the download has completed, even if the last
                // progress event reported less.
                SetProgress(100);
                SetStatus("جاري تثبيت التحديث...");

                // `Validate` runs before any running copy is touched. If it throws, the catch
                // below reports the error and nothing has been closed or replaced.
                PubgTool.WebsiteUpdatePayload.Validate(tempExe);
                // Processes are matched first by the target's file name. Only those whose full
                // executable path equals the target, compared without case, are ended. A process
                // with the same name elsewhere, or this updater itself, is left running.
                foreach (Process existing in Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(targetExe)))
                {
                    using (existing)
                    {
                        if (existing.Id == Process.GetCurrentProcess().Id || existing.HasExited)
                            continue;
                        if (!string.Equals(System.IO.Path.GetFullPath(existing.MainModule.FileName), System.IO.Path.GetFullPath(targetExe), StringComparison.OrdinalIgnoreCase)) continue;
                        existing.Kill();
                        // Each copy gets up to 10 seconds to exit. Otherwise the install stops
                        // with an `IOException`, because the file is likely still locked.
                        if (!existing.WaitForExit(10000)) throw new System.IO.IOException("تعذر إغلاق نسخة البرنامج المطلوب تحديثها.");
                    }
                }

                // A missing or zero-length download stops the install before the target is
                // changed.
                if (!System.IO.File.Exists(tempExe) || new System.IO.FileInfo(tempExe).Length == 0)
                    throw new Exception("ملف التحديث غير موجود أو فارغ");

                ReplaceApplication(tempExe, targetExe);
                
                // The downloaded copy is no longer needed once it has been swapped in. Failing to
                // delete it does not affect the result.
                try { System.IO.File.Delete(tempExe); } catch { }

                // Shell execution with the target's own folder as the working directory starts the
                // updated tool the same way a user launch would.
                Process.Start(new ProcessStartInfo
                {
                    FileName = targetExe,
                    WorkingDirectory = System.IO.Path.GetDirectoryName(targetExe),
                    UseShellExecute = true
                });

                Application.Exit();
            }
            catch (Exception ex)
            {
                PubgTool.GlassMessageBox.Show("فشل تثبيت التحديث:\n" + ex.Message, "PUBG TOOL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// Copies the download into a staging file in the target's own directory, so that
        /// `File.Replace`, which needs both files on one volume, can swap it in. The existing
        /// target is kept as `target` plus ".update-backup". When there is no target yet, the
        /// staged file is simply moved into place.
        /// </summary>
        internal static void ReplaceApplication(string downloaded, string target)
        {
            PubgTool.WebsiteUpdatePayload.Validate(downloaded);
            string staged = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(target)),
                ".PubgTool-" + Guid.NewGuid().ToString("N") + ".new");
            try
            {
                System.IO.File.Copy(downloaded, staged);
                // The staged copy is validated again, because the copy itself could have changed
                // or truncated the content.
                PubgTool.WebsiteUpdatePayload.Validate(staged);
                if (System.IO.File.Exists(target)) System.IO.File.Replace(staged, target, target + ".update-backup");
                else System.IO.File.Move(staged, target);
            }
            finally { if (System.IO.File.Exists(staged)) System.IO.File.Delete(staged); }
        }

        /// <summary>
        /// Uses binary steps of 1024. For example, 1023 gives "1023 B", 1536 gives "1.5 KB" and
        /// 5,242,880 gives "5.0 MB". The decimal separator follows the current culture.
        /// </summary>
        static string FormatBytes(long bytes)
        {
            if (bytes < 1024)
                return bytes + " B";

            if (bytes < 1024 * 1024)
                return (bytes / 1024.0).ToString("0.0") + " KB";

            return (bytes / 1024.0 / 1024.0).ToString("0.0") + " MB";
        }
    }
}
