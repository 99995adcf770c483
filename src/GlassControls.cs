/*
 * Draws the app's custom window pieces in Windows Forms: rounded glass panels, gradient buttons,
 * borderless dialog frames and dark menus, and switches their text between Arabic and English.
 * Controls do their own painting, and every backdrop goes through GlassTheme, which may draw a
 * dashboard wallpaper first and reports whether it did. GlassLanguage holds the process-wide
 * language choice, read once from the current user's registry key. It translates display strings
 * through a lazily loaded embedded JSON table and a bounded cache. Forms subscribe to its static
 * Changed event to restyle themselves and unsubscribe when closed; buttons and menus translate at
 * paint time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PubgTool
{
    /// <summary>
    /// Panel whose background is painted entirely by OnPaintBackground, choosing among wallpaper,
    /// store background, store glass, plain glass or the theme background according to DrawSurface,
    /// StoreStyle and whether a wallpaper was drawn.
    /// </summary>
    public class GlassPanel : Panel
    {
        public GlassPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = GlassTheme.Surface;
        }

        /// <summary>
        /// Lets a scrolling panel compute its scrollbars before it is first shown; it does nothing
        /// unless AutoScroll is on.
        /// </summary>
        internal void PrepareScrollLayout()
        {
            if (!AutoScroll) return;
            // Reading Handle forces the window to be created, so the scrollbar adjustment and
            // layout below run against a real window.
            var handle = Handle;
            AdjustFormScrollbars(true);
            PerformLayout();
        }

        public bool Emphasized { get; set; }
        public int CornerRadius { get; set; } = 12;
        public int GlassOpacity { get; set; } = 90;
        public bool DrawSurface { get; set; } = true;
        public bool StoreStyle { get; set; }
        public bool WallpaperBackdrop { get; set; }

        /// <summary>
        /// When the store or wallpaper backdrop is on, scrolling repaints the panel and all its
        /// children so the backdrop is redrawn for the new scroll position.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            if (StoreStyle || WallpaperBackdrop) Invalidate(true);
        }

        /// <summary>
        /// Moving the panel repaints it and its children for the same reason as scrolling.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (StoreStyle || WallpaperBackdrop) Invalidate(true);
        }

        protected override void OnPaintBackground(PaintEventArgs args)
        {
            // The wallpaper call always runs first; its result decides whether the later branches
            // paint an opaque fill or only a glass layer over the wallpaper.
            bool wallpaperDrawn = GlassTheme.DrawDashboardWallpaper(this, args.Graphics);
            // Store panel with no surface: it shows either the wallpaper or, without one, the
            // store background, and nothing more.
            if (!DrawSurface && StoreStyle)
            {
                if (!wallpaperDrawn) GlassTheme.DrawStoreBackground(args.Graphics, ClientRectangle);
                return;
            }
            // A surfaced store panel gets translucent wallpaper glass when a wallpaper is behind
            // it and store glass otherwise. A non-store surfaced panel uses plain glass at
            // GlassOpacity. A bare non-store panel falls back to the theme background only when no
            // wallpaper was drawn.
            if (DrawSurface && StoreStyle)
            {
                if (wallpaperDrawn) GlassTheme.DrawWallpaperGlass(args.Graphics, ClientRectangle, CornerRadius, Emphasized);
                else GlassTheme.DrawStoreGlass(args.Graphics, ClientRectangle, CornerRadius, Emphasized);
            }
            else if (DrawSurface) GlassTheme.DrawGlass(this, args.Graphics, ClientRectangle, CornerRadius, GlassOpacity, Emphasized);
            else if (!wallpaperDrawn) GlassTheme.DrawBackground(this, args.Graphics, true);
        }
    }

    /// <summary>
    /// Flow panel for rows of action buttons; GlassButton checks for this parent type to pick the
    /// matching StoreSurface fill behind its rounded corners.
    /// </summary>
    internal sealed class GlassActionFlowPanel : FlowLayoutPanel
    {
        public GlassActionFlowPanel()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = GlassTheme.StoreSurface;
            UpdateStyles();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Over a wallpaper the panel lays down glass with an 8-pixel corner radius; otherwise
            // it fills flat with StoreSurface.
            if (GlassTheme.DrawDashboardWallpaper(this, e.Graphics))
            {
                GlassTheme.DrawWallpaperGlass(e.Graphics, ClientRectangle, 8, false);
                return;
            }
            using (var brush = new SolidBrush(GlassTheme.StoreSurface)) e.Graphics.FillRectangle(brush, ClientRectangle);
        }
    }

    /// <summary>
    /// Button that paints itself completely: the Opaque style stops base background painting, so
    /// every pixel comes from OnPaintBackground and OnPaint in either the default or the store
    /// look.
    /// </summary>
    public class GlassButton : Button
    {
        /// <summary>
        /// Hover and press state set by the mouse overrides and read only when painting; leaving
        /// the control also clears pressed so a drag-out doesn't stay drawn as pressed.
        /// </summary>
        private bool hover, pressed;

        public GlassButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            FlatStyle = FlatStyle.Flat; FlatAppearance.BorderSize = 0; BackColor = GlassTheme.Surface; ForeColor = GlassTheme.Text;
            Font = GlassTheme.Font(12F, FontStyle.Bold); Cursor = Cursors.Hand; Size = new Size(220, 48);
        }

        public bool Primary { get; set; }
        public bool NewFeatureBadge { get; set; }
        public Color PrimaryColor { get; set; }
        internal Control CaptionAction { get; set; }
        public bool Selected { get; set; }
        public string Glyph { get; set; }
        public bool LargeGlyph { get; set; }
        public bool WrapText { get; set; }
        public bool Navigation { get; set; }
        public bool StoreStyle { get; set; }
        /// <summary>
        /// An empty PrimaryColor falls back to the theme accent.
        /// </summary>
        private Color PrimaryFill { get { return PrimaryColor.IsEmpty ? GlassTheme.Accent : PrimaryColor; } }
        /// <summary>
        /// Scales each RGB channel and clamps to 0..255, returning an opaque color because alpha is
        /// not carried over; for example (200, 100, 50) with factor 0.82 gives (164, 82, 41).
        /// </summary>
        private static Color Darken(Color color, float factor)
        {
            return Color.FromArgb(Math.Max(0, Math.Min(255, (int)(color.R * factor))), Math.Max(0, Math.Min(255, (int)(color.G * factor))), Math.Max(0, Math.Min(255, (int)(color.B * factor))));
        }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// Only the left button sets pressed, but any button forces a repaint.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) pressed = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The corners outside the rounded shape show this fill, so it matches the parent:
            // StoreSurface inside a GlassActionFlowPanel, Surface elsewhere.
            using (var brush = new SolidBrush(Parent is GlassActionFlowPanel ? GlassTheme.StoreSurface : GlassTheme.Surface)) e.Graphics.FillRectangle(brush, ClientRectangle);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var brush = new SolidBrush(Parent is GlassActionFlowPanel ? GlassTheme.StoreSurface : GlassTheme.Surface)) e.Graphics.FillRectangle(brush, ClientRectangle);
            // Inset rectangle that keeps the one-pixel border inside the client area; a 220x48
            // button gives (1, 1, 217, 45), and the Max calls keep it at least one pixel on tiny
            // sizes.
            var r = new Rectangle(1, 1, Math.Max(1, Width - 3), Math.Max(1, Height - 3));
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Store-style buttons take a separate path with gradient fill, gleam and badge, and
            // skip the flat drawing below.
            if (StoreStyle)
            {
                PaintStoreButton(e.Graphics, r);
                return;
            }
            using (GraphicsPath path = GlassTheme.Round(r, Navigation ? 8 : 10))
            {
                // Fill priority runs Primary, then Selected, then hover, then idle. Pressed
                // overrides that choice, and disabled overrides everything.
                Color fill = Primary ? PrimaryFill : Selected ? Color.FromArgb(46, GlassTheme.Accent) : hover ? Color.FromArgb(29, 46, 61) : Color.FromArgb(17, 27, 42);
                if (pressed) fill = Primary ? Darken(PrimaryFill, 0.82F) : Color.FromArgb(58, GlassTheme.Accent);
                if (!Enabled) fill = Color.FromArgb(30, 35, 44);
                using (SolidBrush fillBrush = new SolidBrush(fill)) e.Graphics.FillPath(fillBrush, path);
                // Navigation buttons draw no border at rest, only when selected or hovered.
                if (!Navigation || Selected || hover)
                    using (Pen border = new Pen(Primary ? PrimaryFill : Selected ? GlassTheme.Accent : GlassTheme.Border)) e.Graphics.DrawPath(border, path);
                // Selected navigation items get a 3-pixel accent bar on the reading-start side:
                // x=2 in English, Width-5 in Arabic, spanning the height minus 12 pixels top and
                // bottom.
                if (Navigation && Selected)
                    using (SolidBrush indicator = new SolidBrush(GlassTheme.Accent)) e.Graphics.FillRectangle(indicator, GlassLanguage.IsArabic ? Width - 5 : 2, 12, 3, Math.Max(1, Height - 24));
                if (Focused && ShowFocusCues) using (Pen focus = new Pen(Color.FromArgb(190, Color.White)) { DashStyle = DashStyle.Dot }) e.Graphics.DrawPath(focus, path);
            }
            Rectangle text = r;
            if (!string.IsNullOrWhiteSpace(Glyph))
            {
                // A large glyph is centred near the top at 34px with the caption below from y=49.
                // A small glyph is 28px and vertically centred, at x=16 or at Width-46 in Arabic.
                // The caption then gets the remaining width minus 68, starting at x=54, or at x=12
                // in Arabic; a 220-wide button puts the Arabic glyph at 174 and the caption over
                // 12..164.
                Rectangle glyphBounds = LargeGlyph ? new Rectangle((Width - 34) / 2, 13, 34, 34) : new Rectangle(GlassLanguage.IsArabic ? Width - 46 : 16, (Height - 28) / 2, 28, 28);
                GlassGlyph.Draw(e.Graphics, glyphBounds, Glyph, Primary ? Color.FromArgb(20, 23, 30) : Selected ? GlassTheme.Accent : GlassTheme.Muted);
                text = LargeGlyph ? new Rectangle(10, 49, Width - 20, Height - 53) : new Rectangle(GlassLanguage.IsArabic ? 12 : 54, 0, Math.Max(1, Width - 68), Height);
            }
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            // Navigation captions align to the reading-start side instead of centring; WrapText
            // trades the ellipsis for word breaking, and Arabic adds right-to-left rendering.
            if (Navigation) flags = (flags & ~TextFormatFlags.HorizontalCenter) | (GlassLanguage.IsArabic ? TextFormatFlags.Right : TextFormatFlags.Left);
            if (WrapText) flags = (flags & ~TextFormatFlags.EndEllipsis) | TextFormatFlags.WordBreak;
            if (GlassLanguage.IsArabic) flags |= TextFormatFlags.RightToLeft;
            // Only a control whose runtime type is named ModernComboButton translates its Text
            // while painting; other buttons draw Text exactly as set.
            string caption = GetType().Name == "ModernComboButton" ? GlassLanguage.Translate(Text) : Text;
            TextRenderer.DrawText(e.Graphics, caption, Font, CaptionBounds(text), !Enabled ? GlassTheme.Muted : Primary ? Color.FromArgb(20, 23, 30) : ForeColor, flags);
        }

        private void PaintStoreButton(Graphics graphics, Rectangle bounds)
        {
            using (GraphicsPath path = GlassTheme.Round(bounds, Navigation ? 10 : 13))
            {
                Color fill = Primary ? PrimaryFill : Selected ? Color.FromArgb(62, GlassTheme.Accent) : hover ? Color.FromArgb(28, 48, 66) : Color.FromArgb(17, 28, 44);
                Color lower = Primary ? Darken(PrimaryFill, 0.78F) : Selected ? Color.FromArgb(34, GlassTheme.Accent) : Color.FromArgb(11, 19, 31);
                // Pressing replaces both gradient stops with darker shades of the primary or
                // accent color; disabled overrides pressed.
                if (pressed) { fill = Darken(Primary ? PrimaryFill : GlassTheme.Accent, 0.84F); lower = Darken(Primary ? PrimaryFill : GlassTheme.Accent, 0.68F); }
                if (!Enabled) { fill = Color.FromArgb(30, 35, 48); lower = Color.FromArgb(22, 26, 37); }
                using (LinearGradientBrush fillBrush = new LinearGradientBrush(bounds, fill, lower, LinearGradientMode.Vertical)) graphics.FillPath(fillBrush, path);
                // The clip is saved and restored around the gleam so the half-height white
                // highlight stays inside the rounded shape without affecting the border and text
                // drawn afterwards.
                GraphicsState clip = graphics.Save();
                graphics.SetClip(path);
                var gleam = new Rectangle(bounds.X, bounds.Y, bounds.Width, Math.Max(1, bounds.Height / 2));
                using (LinearGradientBrush highlight = new LinearGradientBrush(gleam, Color.FromArgb(Primary ? 78 : 35, Color.White), Color.FromArgb(0, Color.White), LinearGradientMode.Vertical))
                    graphics.FillRectangle(highlight, gleam);
                graphics.Restore(clip);
                using (Pen border = new Pen(Primary ? PrimaryFill : Selected ? Color.FromArgb(175, GlassTheme.StoreViolet) : hover ? Color.FromArgb(110, GlassTheme.StoreCyan) : Color.FromArgb(52, 140, 159, 198), 1F))
                    graphics.DrawPath(border, path);
                if (Focused && ShowFocusCues) using (Pen focus = new Pen(Color.FromArgb(190, Color.White)) { DashStyle = DashStyle.Dot }) graphics.DrawPath(focus, path);
            }

            Rectangle text = bounds;
            if (!string.IsNullOrWhiteSpace(Glyph))
            {
                Rectangle glyphBounds = LargeGlyph ? new Rectangle((Width - 34) / 2, 13, 34, 34) : new Rectangle(GlassLanguage.IsArabic ? Width - 46 : 16, (Height - 28) / 2, 28, 28);
                GlassGlyph.Draw(graphics, glyphBounds, Glyph, Primary ? Color.FromArgb(19, 22, 40) : Selected ? GlassTheme.StoreCyan : GlassTheme.StoreViolet);
                text = LargeGlyph ? new Rectangle(10, 49, Width - 20, Height - 53) : new Rectangle(GlassLanguage.IsArabic ? 12 : 54, 0, Math.Max(1, Width - 68), Height);
            }
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            if (Navigation) flags = (flags & ~TextFormatFlags.HorizontalCenter) | (GlassLanguage.IsArabic ? TextFormatFlags.Right : TextFormatFlags.Left);
            if (WrapText) flags = (flags & ~TextFormatFlags.EndEllipsis) | TextFormatFlags.WordBreak;
            if (GlassLanguage.IsArabic) flags |= TextFormatFlags.RightToLeft;
            string caption = GetType().Name == "ModernComboButton" ? GlassLanguage.Translate(Text) : Text;
            Color foreground = !Enabled ? GlassTheme.Muted : Primary ? Color.White : Selected ? Color.White : ForeColor;
            // With the NEW badge the caption is shifted down 7 pixels so it doesn't run under the
            // badge in the top-left corner.
            if (NewFeatureBadge) { text.Y += 7; text.Height = Math.Max(1, text.Height - 7); }
            TextRenderer.DrawText(graphics, caption, Font, CaptionBounds(text), foreground, flags);
            if (NewFeatureBadge) DrawNewBadge(graphics);
        }

        /// <summary>
        /// Keeps the caption clear of CaptionAction by moving the left edge to 6 pixels past its
        /// right edge, never left of the original bounds and never narrower than one pixel. Bounds
        /// 54..206 with an action whose Right is 80 become 86..206.
        /// </summary>
        protected Rectangle CaptionBounds(Rectangle bounds)
        {
            if (CaptionAction == null) return bounds;
            int safeLeft = Math.Max(bounds.Left, CaptionAction.Right + 6);
            return Rectangle.FromLTRB(safeLeft, bounds.Top, Math.Max(safeLeft + 1, bounds.Right), bounds.Bottom);
        }

        /// <summary>
        /// Draws a fixed 35x14 rounded accent pill at (7, 3) with the localized label; only the
        /// store path calls it.
        /// </summary>
        protected void DrawNewBadge(Graphics graphics)
        {
            var badge = new Rectangle(7, 3, 35, 14);
            using (GraphicsPath path = GlassTheme.Round(badge, 6))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(205, GlassTheme.Accent))) graphics.FillPath(brush, path);
            TextRenderer.DrawText(graphics, GlassLanguage.Text("جديد", "NEW"), GlassTheme.Font(7F, FontStyle.Bold), badge, Color.FromArgb(8, 15, 24), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
    }

    /// <summary>
    /// Base form that applies the theme and rounded corners on load, wraps bordered dialogs in a
    /// custom header and scrolling body, and restyles itself when the language changes.
    /// </summary>
    public class GlassForm : Form
    {
        /// <summary>
        /// Makes the chrome and theme setup in OnLoad happen once even if OnLoad runs again.
        /// </summary>
        private bool styled;
        public GlassForm()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = GlassTheme.Surface;
            Font = GlassTheme.Font(10F, FontStyle.Regular);
            GlassLanguage.Changed += LanguageChanged;
        }

        /// <summary>
        /// Changed may be raised on any thread, so restyling is posted through BeginInvoke, which
        /// needs a created handle; forms without one or already disposed are skipped.
        /// </summary>
        private void LanguageChanged()
        {
            if (!IsDisposed && IsHandleCreated) BeginInvoke(new Action(() => GlassTheme.Apply(this)));
        }
        protected override void OnLoad(EventArgs e)
        {
            if (!styled)
            {
                styled = true;
                // Forms with a border, other than those whose type is named MainForm or AdminForm,
                // get the custom header; a specific set of type names is also excluded from the
                // DialogPreferences hook.
                if (FormBorderStyle != FormBorderStyle.None && GetType().Name != "MainForm" && GetType().Name != "AdminForm") AddDialogChrome();
                GlassTheme.Apply(this);
                if (GetType().Name != "MainForm" && GetType().Name != "InterfacePreferencesForm" && GetType().Name != "AdminLoginForm" && GetType().Name != "LicenseForm" && GetType().Name != "CaptureNotice") GlassTheme.DialogPreferences?.Invoke(this);
            }
            UpdateCorners();
            base.OnLoad(e);
        }

        [DllImport("user32.dll")] private static extern bool ReleaseCapture();
        [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);

        private void AddDialogChrome()
        {
            // The original client size is captured before anything moves, because it sets both the
            // new window size and the scroll extent.
            Size clientSize = ClientSize;
            var controls = Controls.Cast<Control>().ToArray();
            var content = new GlassPanel { Dock = DockStyle.Fill, CornerRadius = 14, AutoScroll = true, Name = "glassDialogBody" };
            SuspendLayout();
            // Every existing control is moved into the scrolling body so the header can sit above
            // the dialog's own content.
            foreach (Control control in controls) { Controls.Remove(control); content.Controls.Add(control); }
            Controls.Add(content);
            var header = new GlassPanel { Dock = DockStyle.Top, Height = 42, CornerRadius = 14, GlassOpacity = 115 };
            var title = new Label { Text = Text, Dock = DockStyle.Fill, Padding = new Padding(16, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft, ForeColor = GlassTheme.Text, BackColor = Color.Transparent, Font = GlassTheme.Font(11F, FontStyle.Bold) };
            var close = new GlassButton { Text = "×", Dock = DockStyle.Right, Width = 44, Font = GlassTheme.Font(20F, FontStyle.Regular) };
            close.Click += delegate { Close(); };
            header.Controls.Add(title); header.Controls.Add(close);
            MouseEventHandler drag = delegate(object sender, MouseEventArgs args)
            {
                // A left press on the header or title releases the mouse capture taken by the
                // clicked control, then sends a message to the form's own handle so the drag acts
                // on the whole window.
                if (args.Button == MouseButtons.Left) { ReleaseCapture(); SendMessage(Handle, 0xA1, new IntPtr(2), IntPtr.Zero); }
            };
            header.MouseDown += drag; title.MouseDown += drag;
            // SendToBack gives the header the last index, and docking is laid out from the last
            // index down, so the header claims the top 42 pixels before the Fill body takes the
            // rest.
            Controls.Add(header); header.SendToBack();
            FormBorderStyle = FormBorderStyle.None;
            Size available = Screen.FromControl(this).WorkingArea.Size;
            // The height grows by the 42-pixel header and both sides are clamped to the screen's
            // working area; AutoScrollMinSize keeps the original content size, so a clamped dialog
            // scrolls instead of cutting off controls.
            ClientSize = new Size(Math.Min(clientSize.Width, available.Width), Math.Min(clientSize.Height + header.Height, available.Height));
            content.AutoScrollMinSize = clientSize;
            ResumeLayout(true);
        }
        protected override void OnPaintBackground(PaintEventArgs e) { GlassTheme.DrawBackground(this, e.Graphics, false); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); UpdateCorners(); }
        /// <summary>
        /// The language event is static and would keep a reference to a closed form, so the handler
        /// is removed here.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e) { GlassLanguage.Changed -= LanguageChanged; base.OnFormClosed(e); }
        /// <summary>
        /// Clips the window to a 24-pixel rounded shape; zero-sized clients are skipped, maximized
        /// windows drop the region to stay rectangular, and the previous region is disposed only
        /// after the new one is assigned.
        /// </summary>
        private void UpdateCorners()
        {
            if (ClientSize.Width < 1 || ClientSize.Height < 1) return;
            if (WindowState == FormWindowState.Maximized) { Region = null; return; }
            using (GraphicsPath path = GlassTheme.Round(ClientRectangle, 24))
            {
                Region old = Region;
                Region = new Region(path);
                if (old != null) old.Dispose();
            }
        }
    }

    /// <summary>
    /// Menu renderer with a dark color table and rounded edges that also translates every item's
    /// text each time it is drawn.
    /// </summary>
    public sealed class GlassMenuRenderer : ToolStripProfessionalRenderer
    {
        private sealed class GlassMenuColors : ProfessionalColorTable
        {
            public override Color ToolStripDropDownBackground { get { return Color.FromArgb(27, 32, 44); } }
            public override Color ImageMarginGradientBegin { get { return ToolStripDropDownBackground; } }
            public override Color ImageMarginGradientMiddle { get { return ToolStripDropDownBackground; } }
            public override Color ImageMarginGradientEnd { get { return ToolStripDropDownBackground; } }
            public override Color MenuItemSelected { get { return Color.FromArgb(87, 38, 50); } }
            public override Color MenuItemBorder { get { return GlassTheme.Accent; } }
            public override Color MenuBorder { get { return Color.FromArgb(110, 124, 146); } }
        }

        public GlassMenuRenderer() : base(new GlassMenuColors()) { RoundedEdges = true; }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Disabled items use the muted color; the translation is applied here so menus follow
            // the current language without rebuilding their items.
            e.TextColor = e.Item.Enabled ? GlassTheme.Text : GlassTheme.Muted;
            e.Text = GlassLanguage.Translate(e.Text);
            base.OnRenderItemText(e);
        }
    }

    /// <summary>
    /// Process-wide language state and translation. IsArabic is cached after the first read;
    /// Translate maps display strings through an embedded table, keyed so that Arabic mode shows
    /// the table's keys and English mode shows its values.
    /// </summary>
    public static class GlassLanguage
    {
        private const string Key = "SOFTWARE\\PubgTool\\Appearance";
        private static bool? arabic;
        public static event Action Changed;
        public static bool IsArabic
        {
            get
            {
                // Read once: Arabic is the default and holds unless the user key exists with
                // Language equal to "en" in any case, so a missing key or value means Arabic.
                if (!arabic.HasValue)
                    using (var reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key))
                        arabic = !(string.Equals(reg == null ? null : reg.GetValue("Language") as string, "en", StringComparison.OrdinalIgnoreCase));
                return arabic.Value;
            }
        }
        /// <summary>
        /// Does nothing if the language is unchanged. In preview mode the choice isn't written to
        /// the registry but still takes effect for this process.
        /// </summary>
        public static void SetLanguage(bool useArabic)
        {
            if (IsArabic == useArabic) return;
            if (!GlassTheme.PreviewMode) using (var reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key)) reg.SetValue("Language", useArabic ? "ar" : "en");
            // The field, Revision and cache are all updated before Changed is raised, so handlers
            // that re-translate see the new language rather than cached results from the old one.
            arabic = useArabic;
            Revision++;
            DisplayCache.Clear();
            if (Changed != null) Changed();
        }
        public static string Text(string ar, string en) { return IsArabic ? ar : en; }

        /// <summary>
        /// english maps a normalized table key to its value with exact matching; reverse maps a
        /// normalized value back to its key ignoring case. Both stay null until Load runs.
        /// </summary>
        private static Dictionary<string, string> english, reverse;
        /// <summary>
        /// Table entries whose keys end with a colon, used to replace a label inside a longer
        /// string in English mode.
        /// </summary>
        private static KeyValuePair<string, string>[] prefixes;
        private static readonly System.Text.RegularExpressions.Regex PrefixPattern = new System.Text.RegularExpressions.Regex(@"^[^\p{L}\p{N}]+", System.Text.RegularExpressions.RegexOptions.Compiled);
        private static readonly System.Text.RegularExpressions.Regex SpacePattern = new System.Text.RegularExpressions.Regex(@"\s+", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Counts language switches; it rises by one on every effective SetLanguage call.
        /// </summary>
        public static int Revision { get; private set; }
        private static readonly Dictionary<string, string> DisplayCache = new Dictionary<string, string>();
        /// <summary>
        /// Returns the table value for the normalized input, or the normalized input itself when
        /// the table has no entry.
        /// </summary>
        internal static string CanonicalEnglish(string value)
        {
            Load();
            string translated;
            return english.TryGetValue(Normalize(value), out translated) ? translated : Normalize(value);
        }
        /// <summary>
        /// Removes every occurrence of the character in the literal, trims, strips leading
        /// non-letter, non-digit characters and collapses whitespace runs. "★ Settings  Menu"
        /// becomes "Settings Menu"; input made only of symbols, such as "---", falls back to the
        /// trimmed text so it never normalizes to empty.
        /// </summary>
        private static string Normalize(string value)
        {
            string stripped = (value ?? "").Replace("ـ", "").Trim();
            string withoutDecoration = SpacePattern.Replace(PrefixPattern.Replace(stripped, ""), " ").Trim();
            return withoutDecoration.Length == 0 ? stripped : withoutDecoration;
        }
        /// <summary>
        /// Lazy, one-time load. If the resource is missing the dictionaries stay empty and prefixes
        /// stays null, which TranslateCore allows for.
        /// </summary>
        private static void Load()
        {
            if (english != null) return;
            english = new Dictionary<string, string>(StringComparer.Ordinal);
            reverse = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var s = typeof(GlassLanguage).Assembly.GetManifestResourceStream("PubgTool.Assets.Translations.json"))
            {
                if (s == null) return;
                var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Dictionary<string, string>), new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
                foreach (KeyValuePair<string, string> pair in (Dictionary<string, string>)serializer.ReadObject(s))
                    if (pair.Key.Any(char.IsLetterOrDigit))
                    {
                        // Later keys that normalize alike overwrite earlier ones in english, but
                        // in reverse the first key seen for a value is kept.
                        english[Normalize(pair.Key)] = pair.Value;
                        if (!reverse.ContainsKey(Normalize(pair.Value))) reverse[Normalize(pair.Value)] = pair.Key;
                    }
            }
            // Only keys longer than five characters ending in a colon act as prefixes, so very
            // short labels aren't replaced inside unrelated text.
            prefixes = english.Where(pair => pair.Key.Length > 5 && pair.Key.EndsWith(":")).ToArray();
        }
        /// <summary>
        /// Null and empty input come back as an empty string. Results are cached by the exact raw
        /// string, and the cache is emptied at 2048 entries and on every language change, so it
        /// only ever holds results for the current language.
        /// </summary>
        public static string Translate(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? "";
            string cached;
            if (DisplayCache.TryGetValue(value, out cached)) return cached;
            cached = TranslateCore(value);
            if (DisplayCache.Count >= 2048) DisplayCache.Clear();
            DisplayCache[value] = cached;
            return cached;
        }

        private static string TranslateCore(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? "";
            // This exact string is always returned unchanged in either language.
            if (string.Equals(value, "iPad View", StringComparison.Ordinal)) return value;
            Load();
            string translated;
            if (IsArabic)
            {
                // In Arabic mode the normalized text is looked up among the table's values and
                // mapped back to its key; unmatched text returns unchanged with its original
                // decoration.
                return reverse.TryGetValue(Normalize(value), out translated) ? translated : value;
            }
            // In English mode an exact normalized match wins. Otherwise the first prefix found in
            // the raw text is replaced in place, so "X Name: Y" becomes "X " + value + " Y". Which
            // prefix wins when several match depends on dictionary order.
            if (english.TryGetValue(Normalize(value), out translated)) return translated;
            foreach (KeyValuePair<string, string> pair in prefixes ?? new KeyValuePair<string, string>[0])
            {
                int index = value.IndexOf(pair.Key, StringComparison.Ordinal);
                if (index >= 0) return value.Substring(0, index) + pair.Value + value.Substring(index + pair.Key.Length);
            }
            return value;
        }
    }
}
