/*
 * Gives Windows Forms controls one shared dark look, and every colour follows a private design
 * index that SetDashboardDesign keeps between 0 and 2. The colour properties are worked out again
 * on each read, so painters and Apply always see the current design. Embedded fonts and images
 * load lazily on first use and stay in static fields; Round builds rounded outlines and DrawCover
 * crops artwork for every painter. Apply walks a control tree once to restyle it and hooks later
 * children and text changes. After that it only translates again when GlassLanguage.Revision
 * moves, while StyleMenu restyles menu items and their submenus recursively.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PubgTool {
    public static class GlassTheme {
        internal static bool PreviewMode = false;
        internal static Action<Control> DialogPreferences;
        /// <summary>
        /// Registers font bytes with GDI for the process, so text drawn through GDI (TextRenderer)
        /// can use the embedded font as well as GDI+ through the PrivateFontCollection.
        /// </summary>
        [DllImport("gdi32.dll")] static extern IntPtr AddFontMemResourceEx(IntPtr font, uint bytes, IntPtr reserved, ref uint count);
        /// <summary>
        /// Gives a native window a visual theme; EnableDarkScrollbars uses it to request the dark
        /// Explorer scrollbars.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)] static extern int SetWindowTheme(IntPtr window, string appName, string idList);
        /// <summary>
        /// Design 0 and 1 pick their own accent, and any other value, which after clamping can only
        /// be 2, falls to the last colour.
        /// </summary>
        public static Color Accent { get { return dashboardDesign == 0 ? Color.FromArgb(244, 66, 82) : dashboardDesign == 1 ? Color.FromArgb(190, 198, 208) : Color.FromArgb(70, 215, 248); } }
        public static Color Surface { get { return dashboardDesign == 1 ? Color.FromArgb(5, 6, 8) : Color.FromArgb(10, 16, 27); } }
        public static readonly Color Text = Color.FromArgb(247, 247, 250), Muted = Color.FromArgb(151, 164, 180);
        public static Color Border { get { return dashboardDesign == 0 ? Color.FromArgb(105, 43, 52) : dashboardDesign == 1 ? Color.FromArgb(64, 68, 74) : Color.FromArgb(38, 59, 76); } }
        public static readonly Color Success = Color.FromArgb(67, 237, 151);
        /// <summary>
        /// Starts at design 2, and previousAccent starts as design 2's accent, so IsDesignAccent
        /// already knows the default accent before any switch.
        /// </summary>
        static int dashboardDesign = 2;
        static Color previousAccent = Color.FromArgb(70, 215, 248);
        public static Color StoreCyan { get { return Accent; } }
        public static readonly Color StorePink = Color.FromArgb(255, 91, 203);
        public static Color StoreViolet { get { return dashboardDesign == 2 ? Color.FromArgb(103, 170, 255) : Accent; } }
        public static Color CardSurface { get { return dashboardDesign == 1 ? Color.FromArgb(15, 16, 18) : dashboardDesign == 0 ? Color.FromArgb(34, 22, 29) : Color.FromArgb(25, 32, 43); } }
        public static Color StoreSurface { get { return dashboardDesign == 1 ? Color.FromArgb(10, 11, 13) : dashboardDesign == 0 ? Color.FromArgb(34, 22, 29) : Color.FromArgb(20, 29, 49); } }
        /// <summary>
        /// Saves the outgoing accent before switching, so colours set under the old design are
        /// still recognised as accents. The value is clamped: 5 becomes 2 and -1 becomes 0.
        /// Example: switching from 2 to 0 saves (70,215,248), and Accent then returns (244,66,82).
        /// </summary>
        public static void SetDashboardDesign(int design) { previousAccent = Accent; dashboardDesign = Math.Max(0, Math.Min(2, design)); }
        /// <summary>
        /// Compares ToArgb values, because Color equality also compares names and would not match a
        /// named colour to the same ARGB value. Only the last design's accent is remembered; older
        /// accents match only if they are in the fixed list.
        /// </summary>
        public static bool IsDesignAccent(Color color) { return color.ToArgb() == Accent.ToArgb() || color.ToArgb() == previousAccent.ToArgb() || color.ToArgb() == Color.FromArgb(40, 184, 232).ToArgb() || color.ToArgb() == Color.FromArgb(70, 215, 248).ToArgb() || color.ToArgb() == Color.FromArgb(103, 145, 255).ToArgb() || color.ToArgb() == Color.FromArgb(177, 53, 255).ToArgb() || color.ToArgb() == Color.FromArgb(61, 20, 96).ToArgb(); }
        static void EnableDarkScrollbars(Control control) {
            // Exits on disposed or handle-less controls, and swallows failures from the native
            // call, so styling goes on without dark scrollbars.
            Action apply = () => { if (control.IsDisposed || !control.IsHandleCreated) return; try { SetWindowTheme(control.Handle, "DarkMode_Explorer", null); } catch { } };
            // Runs again on every new handle, because WinForms recreates handles (for example when
            // RightToLeft changes), and that drops the window theme.
            control.HandleCreated += (sender, args) => apply();
            if (control.IsHandleCreated) apply();
        }
        /// <summary>
        /// Weak keys let styled controls be garbage-collected; their state goes with them.
        /// </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, StyledState> States = new System.Runtime.CompilerServices.ConditionalWeakTable<Control, StyledState>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, WallpaperCache> Wallpapers = new System.Runtime.CompilerServices.ConditionalWeakTable<Control, WallpaperCache>();
        static readonly System.Drawing.Text.PrivateFontCollection Fonts = new System.Drawing.Text.PrivateFontCollection();
        static readonly List<IntPtr> FontMemory = new List<IntPtr>();
        static readonly Dictionary<string, Font> FontCache = new Dictionary<string, Font>();
        static bool fontsLoaded;
        static void LoadFonts() {
            if (fontsLoaded) return;
            // Set before loading, so a missing or failing resource is not retried on later calls.
            fontsLoaded = true;
            foreach (string name in new[] { "Tajawal-Regular.ttf", "Tajawal-Bold.ttf" }) using (Stream stream = typeof(GlassTheme).Assembly.GetManifestResourceStream("PubgTool.Assets.Fonts." + name)) {
                // A missing resource is skipped, and Font and Family then fall back to system
                // families.
                if (stream == null) continue;
                // Stream.Read may return fewer bytes than asked, so the loop keeps reading until
                // the buffer is full or the stream ends.
                byte[] data = new byte[stream.Length]; for (int total = 0, read; total < data.Length && (read = stream.Read(data, total, data.Length - total)) > 0; total += read);
                // The unmanaged copy has to stay valid while the memory fonts are in use, so its
                // pointer is kept in FontMemory.
                IntPtr pointer = Marshal.AllocCoTaskMem(data.Length); Marshal.Copy(data, 0, pointer, data.Length); Fonts.AddMemoryFont(pointer, data.Length); uint count = 0; AddFontMemResourceEx(pointer, (uint)data.Length, IntPtr.Zero, ref count); FontMemory.Add(pointer);
            }
        }
        /// <summary>
        /// Uses the first loaded family, or generic sans-serif when none loaded.
        /// </summary>
        public static FontFamily Family { get { LoadFonts(); return Fonts.Families.FirstOrDefault() ?? FontFamily.GenericSansSerif; } }
        /// <summary>
        /// Fonts are cached by size and style under a lock and shared between controls. Example:
        /// 10.5 with Bold gives key "10.5:Bold"; the invariant culture keeps the decimal point the
        /// same on every locale. Without an embedded family, Segoe UI is used.
        /// </summary>
        public static Font Font(float size, FontStyle style = FontStyle.Regular) { lock (FontCache) { LoadFonts(); string key = size.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + style; Font font; if (!FontCache.TryGetValue(key, out font)) { var family = Fonts.Families.FirstOrDefault(); font = family == null ? new Font("Segoe UI", size, style) : new Font(family, size, style); FontCache[key] = font; } return font; } }
        static readonly object ArtworkSync = new object();
        /// <summary>
        /// Copies the decoded bitmap, because a GDI+ bitmap made from a stream needs that stream to
        /// stay open; the copy can outlive the disposed stream. Returns null when the resource is
        /// missing.
        /// </summary>
        public static Image LoadImage(string name) { using (Stream stream = typeof(GlassTheme).Assembly.GetManifestResourceStream("PubgTool.Assets.Glass." + name)) { if (stream == null) return null; using (Bitmap source = new Bitmap(stream)) return new Bitmap(source); } }
        static Image background;
        /// <summary>
        /// Loaded once under ArtworkSync; a missing image leaves the field null, so the load is
        /// tried again on each read.
        /// </summary>
        public static Image Background { get { lock (ArtworkSync) return background ?? (background = LoadImage("battlefield.png")); } }
        static Image hero;
        /// <summary>
        /// Falls back to Background when the hero image is missing.
        /// </summary>
        public static Image Hero { get { lock (ArtworkSync) return hero ?? (hero = LoadImage("hero.png") ?? Background); } }
        /// <summary>
        /// Returns an empty path for an empty rectangle. The arc diameter is kept between 1 and the
        /// shorter side. Example: a 100x40 rectangle with radius 30 gives min(60,40)=40, so the
        /// short ends become full semicircles.
        /// </summary>
        public static GraphicsPath Round(Rectangle bounds, int radius) { GraphicsPath path = new GraphicsPath(); if (bounds.Width <= 0 || bounds.Height <= 0) return path; int diameter = Math.Max(1, Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height))); path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180, 90); path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270, 90); path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0, 90); path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90, 90); path.CloseFigure(); return path; }
        /// <summary>
        /// Scales the image to fill the destination and trims the overflow equally on both sides.
        /// Example: a 400x400 image into 200x100 gives scale max(0.5,0.25)=0.5, and the source is
        /// 400x200 starting at y=100. The lock shares ArtworkSync with the lazy loaders.
        /// </summary>
        public static void DrawCover(Graphics graphics, Image image, Rectangle destination) { if (image == null || destination.Width < 1 || destination.Height < 1) return; lock (ArtworkSync) { float scale = Math.Max((float)destination.Width / image.Width, (float)destination.Height / image.Height); var source = new RectangleF((image.Width - (destination.Width / scale)) / 2f, (image.Height - (destination.Height / scale)) / 2f, destination.Width / scale, destination.Height / scale); graphics.DrawImage(image, destination, source, GraphicsUnit.Pixel); } }
        /// <summary>
        /// Applying blocks re-entry while styling, TextUpdating hides the theme's own text writes
        /// from the TextChanged handler, and LanguageVersion records the translation revision last
        /// applied.
        /// </summary>
        sealed class StyledState { public bool Styled; public bool Applying; public bool TextUpdating; public string OriginalText; public int LanguageVersion = -1; }
        sealed class WallpaperCache { public Bitmap Bitmap; public Size Size; public int Design = -1; }
        /// <summary>
        /// Finds the nearest ancestor GlassPanel with WallpaperBackdrop set, renders its wallpaper
        /// once into a cached bitmap, and draws the slice under this control. Nested controls
        /// therefore look like one continuous picture. Returns false when there is no such
        /// ancestor, its size is zero or the artwork is missing, so the caller can paint something
        /// else.
        /// </summary>
        public static bool DrawDashboardWallpaper(Control control, Graphics graphics) {
            if (control == null || graphics == null) return false;
            Control wallpaperControl = control;
            while (wallpaperControl != null && !(wallpaperControl is GlassPanel && ((GlassPanel)wallpaperControl).WallpaperBackdrop)) wallpaperControl = wallpaperControl.Parent;
            if (wallpaperControl == null || wallpaperControl.ClientSize.Width < 1 || wallpaperControl.ClientSize.Height < 1 || Background == null) return false;
            // The cache entry frees its bitmap when the owning control is disposed.
            var cache = Wallpapers.GetValue(wallpaperControl, key => { var created = new WallpaperCache(); key.Disposed += (sender, args) => { if (created.Bitmap != null) created.Bitmap.Dispose(); created.Bitmap = null; }; return created; });
            // Rebuilds only when the backdrop was resized or the design changed.
            if (cache.Bitmap == null || cache.Size != wallpaperControl.ClientSize || cache.Design != dashboardDesign) {
                // Premultiplied ARGB is the format GDI+ blits fastest.
                if (cache.Bitmap != null) cache.Bitmap.Dispose(); cache.Size = wallpaperControl.ClientSize; cache.Design = dashboardDesign; cache.Bitmap = new Bitmap(cache.Size.Width, cache.Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics render = Graphics.FromImage(cache.Bitmap)) {
                    render.Clear(Surface); DrawCover(render, Background, new Rectangle(Point.Empty, cache.Size));
                    // A translucent dark veil over the photo keeps foreground text readable.
                    using (SolidBrush veil = new SolidBrush(Color.FromArgb(122, 5, 9, 18))) render.FillRectangle(veil, 0, 0, cache.Size.Width, cache.Size.Height);
                    Color light = dashboardDesign == 0 ? Color.FromArgb(72, 244, 66, 82) : dashboardDesign == 1 ? Color.FromArgb(46, 214, 224, 236) : Color.FromArgb(86, 70, 215, 248);
                    Color shadow = dashboardDesign == 1 ? Color.FromArgb(18, 214, 224, 236) : Color.FromArgb(34, 142, 82, 255);
                    // Starts off-canvas so the gradient begins beyond the top-left corner.
                    // Example: 800x600 gives x=-160, y=-120, width 600, height 900. Both beams keep
                    // at least one pixel, since a gradient brush rejects an empty rectangle.
                    var sunbeam = new Rectangle(-cache.Size.Width / 5, -cache.Size.Height / 5, Math.Max(1, cache.Size.Width * 3 / 4), cache.Size.Height * 3 / 2);
                    using (var brush = new LinearGradientBrush(sunbeam, light, Color.FromArgb(0, light), LinearGradientMode.Horizontal)) render.FillRectangle(brush, sunbeam);
                    // Covers the lower half and fades from transparent to the shadow tint towards
                    // the bottom.
                    var blueBeam = new Rectangle(0, cache.Size.Height / 2, cache.Size.Width, Math.Max(1, cache.Size.Height / 2));
                    using (var brush = new LinearGradientBrush(blueBeam, Color.FromArgb(0, shadow), shadow, LinearGradientMode.Vertical)) render.FillRectangle(brush, blueBeam);
                }
            }
            // Finds where this control sits inside the backdrop control by way of screen
            // coordinates.
            Point offset = ReferenceEquals(wallpaperControl, control) ? Point.Empty : wallpaperControl.PointToClient(control.PointToScreen(Point.Empty));
            using (SolidBrush backdrop = new SolidBrush(Surface)) graphics.FillRectangle(backdrop, control.ClientRectangle);
            // Shifting the image by the negative offset lines up this control's part of the shared
            // bitmap.
            graphics.DrawImageUnscaled(cache.Bitmap, -offset.X, -offset.Y);
            return true;
        }
        public static void DrawWallpaperGlass(Graphics graphics, Rectangle bounds, int radius, bool emphasized) {
            if (bounds.Width < 2 || bounds.Height < 2) return;
            // Shrinks by one pixel so the right and bottom border strokes stay inside the bounds;
            // antialiasing is on only until Restore.
            bounds.Width--; bounds.Height--; GraphicsState state = graphics.Save(); graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = Round(bounds, radius)) {
                Color from = dashboardDesign == 0 ? Color.FromArgb(178, 39, 14, 28) : dashboardDesign == 1 ? Color.FromArgb(188, 12, 15, 19) : Color.FromArgb(174, 10, 25, 46);
                Color to = dashboardDesign == 0 ? Color.FromArgb(205, 20, 10, 19) : dashboardDesign == 1 ? Color.FromArgb(212, 8, 10, 13) : Color.FromArgb(201, 8, 17, 33);
                using (LinearGradientBrush brush = new LinearGradientBrush(bounds, from, to, LinearGradientMode.Vertical)) graphics.FillPath(brush, path);
                graphics.Restore(state);
                // The shine is inset 2 pixels and is min(34, height/3) tall. Example: a 200x90
                // area shrinks to 199x89, so the shine is 29 pixels tall.
                Rectangle shineBounds = new Rectangle(bounds.Left + 2, bounds.Top + 1, Math.Max(1, bounds.Width - 4), Math.Max(1, Math.Min(34, bounds.Height / 3)));
                using (GraphicsPath shine = Round(shineBounds, Math.Min(radius, 12))) using (LinearGradientBrush brush = new LinearGradientBrush(shineBounds, Color.FromArgb(31, 255, 255, 255), Color.FromArgb(0, 255, 255, 255), LinearGradientMode.Vertical)) graphics.FillPath(brush, shine);
                // A wider translucent stroke under the thin border gives the glow; emphasis raises
                // both its alpha and its width.
                using (Pen glow = new Pen(Color.FromArgb(emphasized ? 74 : 40, Accent), emphasized ? 3f : 2f)) graphics.DrawPath(glow, path);
                using (Pen border = new Pen(Color.FromArgb(emphasized ? 220 : 118, Accent), 1f)) graphics.DrawPath(border, path);
                // A faint white outline one pixel inside gives the glass edge.
                using (Pen innerGlow = new Pen(Color.FromArgb(37, Color.White), 1f)) using (GraphicsPath inner = Round(new Rectangle(bounds.Left + 1, bounds.Top + 1, bounds.Width - 2, bounds.Height - 2), Math.Max(1, radius - 1))) graphics.DrawPath(innerGlow, inner);
            }
        }
        public static void DrawBackground(Control control, Graphics graphics, bool blurred = false) {
            using (SolidBrush brush = new SolidBrush(Surface)) graphics.FillRectangle(brush, control.ClientRectangle);
        }
        public static void DrawGlass(Control control, Graphics graphics, Rectangle bounds, int radius = 16, int opacity = 100, bool emphasized = false) {
            if (bounds.Width < 2 || bounds.Height < 2) return;
            // Same one-pixel shrink as DrawWallpaperGlass, so the border is not clipped.
            bounds.Width--; bounds.Height--; GraphicsState state = graphics.Save(); graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = Round(bounds, radius)) {
                using (SolidBrush brush = new SolidBrush(CardSurface)) graphics.FillPath(brush, path);
                graphics.Restore(state);
                // Emphasis swaps the neutral border for the accent colour.
                using (Pen border = new Pen(emphasized ? Accent : Border, 1f)) graphics.DrawPath(border, path);
            }
        }
        public static void DrawStoreGlass(Graphics graphics, Rectangle bounds, int radius = 16, bool emphasized = false) {
            if (bounds.Width < 2 || bounds.Height < 2) return;
            bounds.Width--; bounds.Height--; GraphicsState state = graphics.Save(); graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = Round(bounds, radius)) {
                using (SolidBrush brush = new SolidBrush(StoreSurface)) { graphics.FillPath(brush, path); }
                graphics.Restore(state);
                // The highlight line is inset by the radius so it stays on the straight top edge
                // and clear of the corners.
                using (Pen top = new Pen(Color.FromArgb(34, StoreCyan), 1f)) graphics.DrawLine(top, bounds.Left + radius, bounds.Top + 1, bounds.Right - radius, bounds.Top + 1);
                using (Pen border = new Pen(emphasized ? Color.FromArgb(180, StoreCyan) : Color.FromArgb(75, 152, 171, 218), 1f)) graphics.DrawPath(border, path);
            }
        }
        public static void DrawStoreBackground(Graphics graphics, Rectangle bounds) {
            if (bounds.Width < 1 || bounds.Height < 1) return;
            // A solid per-design base for store panels, with no artwork.
            using (SolidBrush brush = new SolidBrush(dashboardDesign == 1 ? Color.FromArgb(255, 5, 6, 8) : dashboardDesign == 0 ? Color.FromArgb(255, 15, 9, 13) : Color.FromArgb(255, 12, 17, 31))) graphics.FillRectangle(brush, bounds);
        }
        /// <summary>
        /// Maps a designed colour onto the theme. Bright colours whose blue is strong become
        /// Accent, dark ones become Surface, and the rest are kept. Example: (40,120,220) has max
        /// 220, blue over 50 and over 132, so it gives Accent; (60,60,60) has max below 85 and
        /// gives Surface; (200,200,200) stays as it is.
        /// </summary>
        public static Color Palette(int red, int green, int blue) { int max = Math.Max(red, Math.Max(green, blue)); return max > 100 && (blue > red * 1.25 && blue > green * 1.1 || red > 90 && blue > 100 && green < 130) ? Accent : max < 85 ? Surface : Color.FromArgb(red, green, blue); }
        public static void Apply(Control control) {
            if (control == null || control.IsDisposed) return;
            // Returns early during its own re-entry, or when the control is styled and already
            // translated for the current revision.
            StyledState state = States.GetOrCreateValue(control);
            if (state.Applying || (state.Styled && state.LanguageVersion == GlassLanguage.Revision)) return;
            state.Applying = true;
            try {
                // The styling below runs once per control, and later calls only translate.
                if (!state.Styled) {
                    // OriginalText is the untranslated source, so translation always starts from
                    // it and never from earlier output.
                    state.Styled = true; state.OriginalText = control.Text;
                    // Controls added later are styled as well.
                    control.ControlAdded += (sender, args) => Apply(args.Control);
                    control.TextChanged += (sender, args) => {
                        // Ignores the theme's own writes and editable controls, whose text is user
                        // data.
                        if (state.TextUpdating || control is TextBoxBase || control is ComboBox || control.GetType().Name == "ModernComboButton") return;
                        state.OriginalText = control.Text; Translate(control, state);
                    };
                    Button button = control as Button;
                    if (button != null && !(button is GlassButton)) {
                        // GlassButton paints itself, so only other buttons get the flat dark look.
                        // AccessibleName keeps the text from before translation when it was unset.
                        button.FlatStyle = FlatStyle.Flat; button.FlatAppearance.BorderSize = 1; button.FlatAppearance.BorderColor = Color.FromArgb(110, 168, 181, 197);
                        button.FlatAppearance.MouseOverBackColor = Color.FromArgb(70, 46, 54); button.FlatAppearance.MouseDownBackColor = Color.FromArgb(120, 41, 53);
                        button.BackColor = Color.FromArgb(44, 48, 61); button.ForeColor = Text; button.Cursor = Cursors.Hand; button.AccessibleName = button.AccessibleName ?? button.Text;
                    }
                    TextBoxBase textBox = control as TextBoxBase;
                    if (textBox != null) { textBox.BackColor = Color.FromArgb(24, 29, 39); textBox.ForeColor = Text; if (textBox is TextBox) ((TextBox)textBox).BorderStyle = BorderStyle.FixedSingle; }
                    ComboBox combo = control as ComboBox;
                    if (combo != null) { combo.BackColor = Color.FromArgb(30, 35, 46); combo.ForeColor = Text; combo.FlatStyle = FlatStyle.Flat; }
                    if (control is ListBox) { control.BackColor = Color.FromArgb(22, 28, 39); control.ForeColor = Text; }
                    if (control is ListView) { control.BackColor = Color.FromArgb(22, 28, 39); control.ForeColor = Text; }
                    if (control is Label || control is CheckBox || control is RadioButton || control is PictureBox || control is FlowLayoutPanel || control is TableLayoutPanel || control is TabPage) {
                        // GlassActionFlowPanel keeps its own background.
                        if (!(control is GlassActionFlowPanel)) control.BackColor = Color.Transparent;
                        // Only system foreground colours are replaced, so colours set on purpose
                        // survive.
                        if (!(control is PictureBox) && control.ForeColor.IsSystemColor) control.ForeColor = Text;
                    }
                    if (control is LinkLabel) { LinkLabel link = (LinkLabel)control; link.LinkColor = Text; link.ActiveLinkColor = Accent; link.VisitedLinkColor = Muted; }
                    ScrollableControl scrollable = control as ScrollableControl;
                    bool hasNativeScrollbar = control is TextBox && ((TextBox)control).ScrollBars != ScrollBars.None || control is RichTextBox && ((RichTextBox)control).ScrollBars != RichTextBoxScrollBars.None;
                    // Dark scrollbars are requested only where native scrollbars can appear.
                    if ((scrollable != null && scrollable.AutoScroll) || control is ListBox || control is ListView || hasNativeScrollbar) EnableDarkScrollbars(control);
                    if (control is ToolStrip) ((ToolStrip)control).Renderer = new GlassMenuRenderer();
                    if (control.ContextMenuStrip != null) StyleMenu(control.ContextMenuStrip);
                    // Monospace Consolas and symbol or emoji families are left alone; other fonts
                    // switch to the theme family at a minimum of 8pt. The Equals check skips
                    // assignments that would only cause a relayout.
                    if (control.Font != null && control.Font.FontFamily.Name != "Consolas" && !control.Font.FontFamily.Name.Contains("Symbol") && !control.Font.FontFamily.Name.Contains("Emoji")) { Font glass = Font(Math.Max(8f, control.Font.Size), control.Font.Style); if (!control.Font.Equals(glass)) control.Font = glass; }
                }
                Translate(control, state);
                foreach (Control child in control.Controls) Apply(child);
                // Stamped last, so an exception leaves the old revision and the next Apply tries
                // again.
                state.LanguageVersion = GlassLanguage.Revision;
            } finally { state.Applying = false; }
        }
        static void Translate(Control control, StyledState state) {
            // Editable controls keep their text untouched.
            if (control is TextBoxBase || control is ComboBox || control.GetType().Name == "ModernComboButton") return;
            // Translating from OriginalText means switching language back and forth never
            // compounds.
            string translated = GlassLanguage.Translate(state.OriginalText ?? control.Text);
            if (control.Text != translated) {
                state.TextUpdating = true;
                try { control.Text = translated; }
                finally { state.TextUpdating = false; }
            }
            if (control is Label || control is ButtonBase)
                control.RightToLeft = GlassLanguage.IsArabic && ContainsArabic(control.Text) ? RightToLeft.Yes : RightToLeft.No;
            Label label = control as Label;
            // Only labels whose source text is Arabic are mirrored; centred alignments are never
            // changed.
            if (label != null && ContainsArabic(state.OriginalText)) {
                if (label.TextAlign == ContentAlignment.TopRight || label.TextAlign == ContentAlignment.TopLeft) label.TextAlign = GlassLanguage.IsArabic ? ContentAlignment.TopRight : ContentAlignment.TopLeft;
                if (label.TextAlign == ContentAlignment.MiddleRight || label.TextAlign == ContentAlignment.MiddleLeft) label.TextAlign = GlassLanguage.IsArabic ? ContentAlignment.MiddleRight : ContentAlignment.MiddleLeft;
                if (label.TextAlign == ContentAlignment.BottomRight || label.TextAlign == ContentAlignment.BottomLeft) label.TextAlign = GlassLanguage.IsArabic ? ContentAlignment.BottomRight : ContentAlignment.BottomLeft;
            }
        }
        /// <summary>
        /// Checks for characters in the Unicode Arabic block U+0600 to U+06FF; null counts as no
        /// Arabic.
        /// </summary>
        static bool ContainsArabic(string value) { return (value ?? "").Any(character => character >= 0x0600 && character <= 0x06FF); }
        public static void StyleMenu(ToolStrip menu) {
            menu.Renderer = new GlassMenuRenderer(); menu.BackColor = Color.FromArgb(27, 32, 44); menu.ForeColor = Text; menu.Font = Font(10f);
            foreach (ToolStripItem item in menu.Items) {
                item.ForeColor = Text;
                // Sizes items for the translated text plus 40 pixels of room for margins.
                int minimumWidth = TextRenderer.MeasureText(GlassLanguage.Translate(item.Text), menu.Font).Width + 40;
                // AutoSize is turned off so the width holds; items only grow, never shrink, and
                // are at least 28 pixels tall.
                item.AutoSize = false; item.Width = Math.Max(item.Width, minimumWidth); item.Height = Math.Max(28, item.Height);
                // Submenus are styled recursively through their drop-downs.
                ToolStripMenuItem parent = item as ToolStripMenuItem; if (parent != null && parent.HasDropDownItems) StyleMenu(parent.DropDown);
            }
        }
    }
}
