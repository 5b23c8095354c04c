// Stand-in for a DockPanelSuite theme package (none is served here, and the built-in placeholder
// theme cannot show content): plain tabs drawn by hand, the rest taken from the built-in parts.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Essential.Editor.DockPanelTheme
{
	public class PlainTheme : ThemeBase
	{
		public PlainTheme()
		{
			var builtIn = new DockPanel().Theme;
			var parts = builtIn.Extender;
			Extender.AutoHideWindowFactory = parts.AutoHideWindowFactory;
			Extender.DockIndicatorFactory = parts.DockIndicatorFactory;
			Extender.DockOutlineFactory = parts.DockOutlineFactory;
			Extender.DockPaneCaptionFactory = parts.DockPaneCaptionFactory;
			Extender.DockPaneFactory = parts.DockPaneFactory;
			Extender.DockPaneSplitterControlFactory = parts.DockPaneSplitterControlFactory;
			Extender.DockWindowFactory = parts.DockWindowFactory;
			Extender.FloatWindowFactory = parts.FloatWindowFactory;
			Extender.PaneIndicatorFactory = parts.PaneIndicatorFactory;
			Extender.PanelIndicatorFactory = parts.PanelIndicatorFactory;
			Extender.WindowSplitterControlFactory = parts.WindowSplitterControlFactory;
			Extender.DockPaneStripFactory = new StripFactory();
			Extender.AutoHideStripFactory = new AutoHideStripFactory();
			ColorPalette = builtIn.ColorPalette;
			Skin = builtIn.Skin;
			ImageService = builtIn.ImageService;
			PaintingService = builtIn.PaintingService;
		}

		private class StripFactory : DockPanelExtender.IDockPaneStripFactory
		{
			public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
			{
				return new PlainPaneStrip(pane);
			}
		}

		private class AutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
		{
			public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
			{
				return new EmptyAutoHideStrip(panel);
			}
		}

		/// <summary>
		/// Tabs side by side, the active one white; a click activates its content.
		/// </summary>
		private class PlainPaneStrip : DockPaneStripBase
		{
			private const int TabHeight = 22;
			private const int TabPadding = 8;
			private bool _refreshing;

			public PlainPaneStrip(DockPane pane)
				: base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				Font = SystemFonts.MenuFont;
			}

			/// <summary>
			/// Tabs that do not fit side by side shrink to share the strip's width.
			/// </summary>
			private Rectangle TabRectangle(int index)
			{
				var widths = new int[Tabs.Count];
				int total = 0;
				for (int i = 0; i < Tabs.Count; i++)
				{
					widths[i] = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? string.Empty, Font).Width + 2 * TabPadding;
					total += widths[i];
				}
				int x = 0;
				for (int i = 0; i < Tabs.Count; i++)
				{
					int width = total > Width && Width > 0 ? widths[i] * Width / total : widths[i];
					if (i == index) return new Rectangle(x, 0, width, TabHeight);
					x += width;
				}
				return Rectangle.Empty;
			}

			protected override int MeasureHeight()
			{
				return TabHeight;
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				return TabRectangle(Tabs.IndexOf(tab));
			}

			protected override int HitTest(Point point)
			{
				for (int i = 0; i < Tabs.Count; i++)
				{
					if (TabRectangle(i).Contains(point)) return i;
				}
				return -1;
			}

			public override GraphicsPath GetOutline(int index)
			{
				var path = new GraphicsPath();
				var tab = RectangleToScreen(TabRectangle(index));
				var pane = DockPane.RectangleToScreen(DockPane.ClientRectangle);
				path.AddRectangle(tab);
				path.AddRectangle(pane);
				return path;
			}

			/// <summary>
			/// Empty: tabs here shrink to share the strip's width, so none is ever out of view to
			/// scroll to, whereas DockPanelSuite's theme strips scroll or list the tabs that do not
			/// fit.
			/// </summary>
			protected override void EnsureTabVisible(IDockContent content)
			{
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				e.Graphics.Clear(SystemColors.Control);
				for (int i = 0; i < Tabs.Count; i++)
				{
					var content = Tabs[i].Content;
					var bounds = TabRectangle(i);
					bool active = DockPane.ActiveContent == content;
					using (var brush = new SolidBrush(active ? Color.White : SystemColors.ControlLight))
					{
						e.Graphics.FillRectangle(brush, bounds);
					}
					e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
					TextRenderer.DrawText(e.Graphics, Shorten(content.DockHandler.TabText ?? string.Empty, bounds.Width - TabPadding), Font, bounds, SystemColors.ControlText,
						TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
				}
			}

			/// <summary>
			/// The text as it fits the width: a shrunk tab's text ends in "...".
			/// </summary>
			private string Shorten(string text, int width)
			{
				if (TextRenderer.MeasureText(text, Font).Width <= width) return text;
				while (text.Length > 1 && TextRenderer.MeasureText(text + "...", Font).Width > width) text = text.Substring(0, text.Length - 1);
				return text + "...";
			}

			protected override void OnRefreshChanges()
			{
				base.OnRefreshChanges();
				RefreshLayout();
				Invalidate();
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp(e);
				if (e.Button == MouseButtons.Right && HitTest(e.Location) >= 0 && HasTabPageContextMenu)
				{
					ShowTabPageContextMenu(e.Location);
				}
				RefreshLayout();
				Invalidate();
			}

			/// <summary>
			/// Mono has no window hooks, so the panel's active document is brought up to date here.
			/// </summary>
			private void RefreshLayout()
			{
				if (_refreshing || DockPane.DockPanel == null) return;
				_refreshing = true;
				try
				{
					DockPane.DockPanel.SuspendLayout(true);
					DockPane.DockPanel.ResumeLayout(true, true);
				}
				finally
				{
					_refreshing = false;
				}
			}
		}

		/// <summary>
		/// Auto-hidden windows are not used; the strip takes no room.
		/// </summary>
		private class EmptyAutoHideStrip : AutoHideStripBase
		{
			public EmptyAutoHideStrip(DockPanel panel)
				: base(panel)
			{
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				return Rectangle.Empty;
			}

			protected override IDockContent HitTest(Point point)
			{
				return null;
			}

			protected override int MeasureHeight()
			{
				return 0;
			}

			/// <summary>
			/// Any size given is set to zero, so no auto-hide strip takes room along the panel's
			/// edges, where DockPanelSuite's themes show the tabs of auto-hidden windows.
			/// </summary>
			protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
			{
				base.SetBoundsCore(x, y, 0, 0, specified);
			}
		}
	}
}
