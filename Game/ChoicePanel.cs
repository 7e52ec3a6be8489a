/*
 * Builds the bid-entry panel and applies the rules for which choices are allowed. There are five
 * level buttons labelled 6 to 10 on the middle row and two wide accept and decline buttons on the
 * top row, and the controls in c are laid along the bottom row. Compact mode shows only accept and
 * decline. A level button records itself in ChoiceButton's static activeButton, and OnSelected
 * then checks that choice against current and level. A failed check calls SetText on the parent
 * PuzzleForm and leaves the panel open; a passing one writes the tile into the form's State. Every
 * committing path disposes the panel, which also clears the static selection.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using B;
using D;
using H;
using ButtonBase = B.ButtonBase;
using ColorPalette = D.ColorPalette;
namespace Game
{
    public class ChoicePanel : ControlBase
    {
        /// <summary>
        /// Level the panel was opened with. Under strict rules, a level button whose tile equals
        /// current is enabled only when this is nonzero.
        /// </summary>
        private int level;
        /// <summary>
        /// When true, only buttons 5 and 6 are created and the panel shrinks to one image high.
        /// </summary>
        private bool compact;
        /// <summary>
        /// Tile that the level choices are compared against by enum value. Level buttons below it
        /// stay disabled.
        /// </summary>
        private TileMask current;
        /// <summary>
        /// Enables the accept button and relaxes the first check in OnSelected.
        /// </summary>
        private bool allowAccept;
        /// <summary>
        /// Slots 0 to 4 hold the levels, 5 is accept and 6 is decline. In compact mode slots 0 to 4
        /// stay null, so Dispose skips nulls.
        /// </summary>
        private ChoiceButton[] buttons = new ChoiceButton[7];

        public ChoicePanel(TileMask current, int level, bool compact, bool strict, bool allowAccept, string acceptText, string declineText) : base(new Point(), new Size((GameState.CardWidth << 2) - 14, GameState.CardHeight), ColorPalette.ToColor(ColorPalette.ColorCode.C), ColorPalette.ToColor(ColorPalette.ColorCode.B))
        {
            this.level = level;
            this.compact = compact;
            this.allowAccept = allowAccept;
            Image image = this.suitButtons[4].Image;
            int width = image.Width;
            int height = image.Height;
            // The panel is five images wide and three high. For example, a 90 by 40 image gives a
            // 450 by 120 panel.
            Width = width * 5;
            Height = height * 3;
            // Shift binds looser than minus, so this is (496 - Width) halved, which centres the
            // panel across 496 pixels. A Width of 450 puts the left edge at 23.
            Location = new Point(496 - Width >> 1, 4 + GameState.CardHeight);
            int i = 0;
            foreach (ButtonBase control in this.suitButtons)
            {
                // Each control in c goes one image width further right, with its bottom edge on
                // the panel's bottom edge.
                control.Location = new Point(i++ * width, Height - control.Height);
            }
            // Resizing after the bottom row is placed leaves those controls below the visible area
            // in compact mode.
            if (compact)
            {
                Height = image.Height;
                Top = Top - 2 + (GameState.CardHeight - image.Height >> 1);
            }
            this.current = current;
            // Compact mode starts at 5, so only accept and decline are built.
            i = compact ? 5 : 0;
            while (i < 7)
            {
                buttons[i] = new ChoiceButton(i);
                ChoiceButton button = buttons[i];
                if (!compact)
                {
                    // The middle row sits two image heights above the bottom.
                    button.Location = new Point(i * width, Height - (height << 1));
                }
                TileMask tile = Ring.TileForIndex(i);
                bool flag;
                // Accept is enabled exactly when allowAccept is set. Decline is enabled in compact
                // mode, or when strict is set and current is below SixtyFour. Every other case
                // falls to the level rule, which is false for 5 and 6.
                if ((i != 5 || !allowAccept) && (i != 6 || !compact && (current >= TileMask.SixtyFour || !strict)))
                {
                    // A level is offered when its tile outranks current, or when it ties current
                    // and either level is nonzero or strict is off.
                    flag = i < 5 && (tile > current || tile == current && (level != 0 || !strict));
                }
                else
                {
                    flag = true;
                }
                bool enabled = flag;
                // Index 0 to 4 maps to the labels 6 to 10, matching Ring.Weight of
                // Ring.TileForIndex(i).
                string text = (i + 6).ToString();
                button.Size = image.Size;
                switch (i)
                {
                    case 5:
                    {
                        text = acceptText;
                        image = Accept();
                        // A disabled accept or decline button gets no handler at all, not just a
                        // greyed look.
                        if (enabled)
                        {
                            button.Click += AcceptClick;
                        }
                        break;
                    }
                    case 6:
                    {
                        text = declineText;
                        image = decline;
                        if (enabled)
                        {
                            button.Click += DeclineClick;
                        }
                        break;
                    }
                    default:
                    {
                        // Setting this to false subscribes nothing, so a disabled level can never
                        // become activeButton.
                        button.ClickEnabled = enabled;
                        break;
                    }
                }
                if (i > 4)
                {
                    // Halving happens before multiplying, so an odd width loses a pixel: width 91
                    // gives 225. The two wide buttons sit side by side from x = 0.
                    button.Width = (width >> 1) * 5;
                    button.Location = new Point((i - 5) * button.Width, 0);
                }
                // Only the button at index 4 narrows its text box by a pixel.
                button.Image = RenderLabelImage(text, image, new Rectangle(0, 0, button.Width, button.Height), i == 4);
                button.Enabled = enabled;
                Controls.Add(buttons[i++]);
            }
        }
        /// <summary>
        /// The sender's position among c becomes rank, and the highlighted ChoiceButton supplies
        /// the tile; the choice is committed only if both pass the rule checks.
        /// </summary>
        protected override void OnSelected(object sender, EventArgs e)
        {
            PuzzleForm form = (PuzzleForm)Parent;
            form.SetText(0, true);
            // Rank counts from 1 along c, and the fifth control maps to 0. A sender not found in c
            // ends one past the count.
            int rank = 1;
            foreach (ButtonBase control in suitButtons)
            {
                if (control.Equals(sender))
                {
                    if (rank == 5)
                    {
                        rank = 0;
                    }
                    break;
                }
                rank++;
            }
            // The button at index 5 exists in both modes, so reading it here is always valid.
            bool acceptDisabled = !buttons[5].Enabled;
            // Without a highlighted level, the panel shows a message and stays open.
            if (ChoiceButton.NoneSelected())
            {
                form.SetText(8, false);
                return;
            }
            int index = ChoiceButton.activeButton.Index;
            // Without accept and with level 0, a tie with current is refused for any positive
            // rank.
            if (!allowAccept && level == 0 && Ring.TileForIndex(index) == current && rank > level)
            {
                form.SetText(9, false);
                return;
            }
            // When the form gives no hint and the tile ties current with a nonzero rank, the rank
            // is refused if it does not exceed level while accept is enabled, or if it is below
            // level while accept is disabled.
            if (!form.ShouldHintFor(current, rank, index) && Ring.TileForIndex(index) == current && rank != 0)
            {
                if (rank <= level && !acceptDisabled || acceptDisabled && rank != level && rank < level)
                {
                    form.SetText(9, false);
                    return;
                }
            }
            // The first commit only sets Selection from -1 to 0; later commits call InvalidateHint
            // instead.
            if (form.State.Selection == -1)
            {
                form.State.Selection = 0;
            }
            else
            {
                form.InvalidateHint();
            }
            TileMask tile = Ring.TileForIndex(index);
            // Slot 0 of Sequence takes the chosen tile, and Message takes the same 6 to 10 label
            // shown on the button.
            form.State.Sequence.SetSlot(0, tile);
            form.State.Message = (index + 6).ToString();
            form.SetCurrentStep(rank, tile);
            // Closing the panel also resets activeButton through Dispose.
            Dispose();
        }
        protected override void Dispose(bool disposing)
        {
            // The reset runs even when disposing is false, so the next panel always starts with no
            // selection.
            ChoiceButton.activeButton = null;
            if (disposing)
            {
                foreach (ChoiceButton button in buttons)
                {
                    if (button != null)
                    {
                        button.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Accept drops any level highlight, stores TileMask.None in slot 0, sets IsTimerRunning
        /// and closes the panel.
        /// </summary>
        protected void AcceptClick(object sender, EventArgs e)
        {
            ChoiceButton.ClearSelection();
            PuzzleForm.SessionState state = ((PuzzleForm)Parent).State;
            state.Sequence.SetSlot(0, TileMask.None);
            state.IsTimerRunning = true;
            Dispose();
        }
        /// <summary>
        /// Decline stores One in compact mode. Otherwise it calls SetStateAndShow with Sixteen when
        /// current is below Sixteen, and with SixtyFour in every other case.
        /// </summary>
        protected void DeclineClick(object sender, EventArgs e)
        {
            ChoiceButton.ClearSelection();
            PuzzleForm form = (PuzzleForm)Parent;
            if (compact)
            {
                form.State.Sequence.SetSlot(0, TileMask.One);
            }
            else
            {
                form.SetStateAndShow(current < TileMask.Sixteen ? TileMask.Sixteen : TileMask.SixtyFour);
            }
            Dispose();
        }
        /// <summary>
        /// Overriding without calling base means the panel paints nothing itself, and only its
        /// child controls draw.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Returns a new bitmap the size of bounds, which the caller owns. The background is
        /// stretched over the whole bitmap and the text is drawn on top in LabelFont.
        /// </summary>
        public static Bitmap RenderLabelImage(string text, Image background, Rectangle bounds, bool trimRight)
        {
            Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.DrawImage(background, bounds, 0, 0, background.Width, background.Height, GraphicsUnit.Pixel, new ImageAttributes());
                using (GraphicsWrapper wrapper = new GraphicsWrapper(graphics))
                {
                    if (trimRight)
                    {
                        // Bounds is a struct copy, so narrowing it changes only the text area, not
                        // the already drawn background or the bitmap size.
                        bounds.Width -= 1;
                    }
                    wrapper.DrawText(text, ColorPalette.ToColor(ColorPalette.ColorCode.A), LabelFont, bounds);
                }
            }
            return bitmap;
        }

        internal static Font LabelFont = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold | FontStyle.Italic);
        /// <summary>
        /// Level button that remembers its 0 to 4 index. One shared static field enforces a single
        /// highlighted button across all panels.
        /// </summary>
        public class ChoiceButton : ButtonBase
        {
            public const short BorderInset = 2;
            private bool highlighted;
            private int index;
            /// <summary>
            /// Static field, so a selection outlives the panel unless Dispose or ClearSelection
            /// resets it.
            /// </summary>
            public static ChoiceButton activeButton;

            public ChoiceButton(int index)
            {
                this.index = index;
            }

            public int Index
            {
                get
                {
                    return index;
                }
            }

            /// <summary>
            /// Write-only property that subscribes SelectButton once per true assignment. Assigning
            /// true twice would select twice per click.
            /// </summary>
            public bool ClickEnabled
            {
                set
                {
                    if (value)
                    {
                        Click += SelectButton;
                    }
                }
            }

            /// <summary>
            /// Unhighlights the previous button first, then repaints only the inner rectangle inset
            /// by BorderInset. DoEvents processes that repaint before the handler returns.
            /// </summary>
            private void SelectButton(object sender, EventArgs e)
            {
                ClearSelection();
                Highlighted = true;
                activeButton = this;
                Invalidate(new Rectangle(2, 2, Width - 5, Height - 5));
                Application.DoEvents();
            }

            /// <summary>
            /// Refresh repaints the old button at once with its highlight off before the reference
            /// is dropped.
            /// </summary>
            public static void ClearSelection()
            {
                if (activeButton != null)
                {
                    activeButton.Highlighted = false;
                    activeButton.Refresh();
                    activeButton = null;
                }
            }

            /// <summary>
            /// The highlight is drawn only inside the inset rectangle and only where it meets the
            /// clip area, so partial repaints skip it when they do not overlap.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (highlighted && !Muted)
                {
                    Rectangle rectangle = new Rectangle(2, 2, Width - 5, Height - 5);
                    rectangle.Intersect(e.ClipRectangle);
                    if (!rectangle.IsEmpty)
                    {
                        using (DrawHelper helper = new DrawHelper())
                        {
                            helper.Mark(rectangle, Handle);
                        }
                    }
                }
            }

            public bool Highlighted
            {
                set
                {
                    highlighted = value;
                }
            }

            public static bool NoneSelected()
            {
                return activeButton == null;
            }
        }
    }
}
