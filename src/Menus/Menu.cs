/*
 * Base for list menus: a subclass fills items, sets position and size, and overrides SelectItem to
 * act on a choice. The first Show or Draw builds the graphics from position and size, so those
 * must be set before then, and later changes do not move the panel. Update turns key, pad and
 * mouse input into a selected row and a choice. Draw paints the panel, the highlight and the item
 * text in one sprite batch.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Menus
{
    /// <summary>
    /// A list of items in a panel. Up/Down (pad, arrow keys) or the mouse over a row move the
    /// selection; pad A, Enter or a left click on a row choose it.
    /// </summary>
    public class Menu : SelectorControl
    {
        protected List<string> items = new List<string>();
        protected Vector2 size, position;
        protected Color color = new Color(0, 0, 0, 50), fontColor = Color.White;
        protected Color selectorColor = new Color(150, 0, 0, 150);
        protected float itemHeight = 40, itemYOffset = 0;
        protected int selectedItem = 0;
        protected Rectangle mainPanelRect;
        protected Texture2D back;
        protected SpriteFont itemFont;
        protected ResolveTexture2D resolve;
        protected Panel selector;

        bool visible = false;
        Vector2 lastMouse;

        public bool Visible { get { return visible; } }

        public Menu(CreedArena game)
            : base(game)
        {
        }

        protected void InitGraphics()
        {
            mainPanelRect = new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);
            itemFont = q.Content.Load<SpriteFont>("Fonts/cardHeading");
            back = q.Content.Load<Texture2D>("textures/blank");
            Helper.Dispose(resolve);
            resolve = new ResolveTexture2D(q.GraphicsDevice, q.Width, q.Height, 1, q.GraphicsDevice.DisplayMode.Format);
            // The highlight panel starts on the current row; Draw moves it every frame.
            selector = new Panel(q.SpriteBatch, ItemRect(selectedItem), position, selectorColor, back);
        }

        public virtual void Show()
        {
            if (selector == null)
                InitGraphics();
            visible = true;
            UpdateControls();
            // Recording the pointer here keeps a pointer already resting over a row from taking
            // the selection on the first frame.
            lastMouse = q.MousePointer.Position;
        }

        public void Hide()
        {
            // Graphics are kept, so showing the menu again skips InitGraphics.
            visible = false;
        }

        Rectangle ItemRect(int i)
        {
            // Rows stack down from the panel top plus itemYOffset: with itemHeight 40, row 2
            // covers offsets 80 to 120.
            return new Rectangle(mainPanelRect.X, (int)(mainPanelRect.Y + itemYOffset + i * itemHeight), mainPanelRect.Width, (int)itemHeight);
        }

        int ItemAt(Vector2 p)
        {
            for (int i = 0; i < items.Count; i++)
                if (ItemRect(i).Contains((int)p.X, (int)p.Y))
                    return i;
            // Returns -1 when the point is on no row.
            return -1;
        }

        public virtual void Update(float dt)
        {
            // With no items there is nothing to select, so input is ignored.
            if (!visible || items.Count == 0)
                return;
            UpdateControls();
            q.MousePointer.Visible = true;

            // Adding Count - 1 before the modulo wraps upward without going negative: with 5
            // items, row 0 goes to row 4.
            if (JustPressed(Keys.Up) || JustPressed(Buttons.DPadUp) || JustPressed(Buttons.LeftThumbstickUp))
                selectedItem = (selectedItem + items.Count - 1) % items.Count;
            if (JustPressed(Keys.Down) || JustPressed(Buttons.DPadDown) || JustPressed(Buttons.LeftThumbstickDown))
                selectedItem = (selectedItem + 1) % items.Count;

            // The mouse only takes the selection when it moves, so a resting pointer does not
            // fight the keys.
            Vector2 mousePos = q.MousePointer.Position;
            int hover = ItemAt(mousePos);
            if (hover != -1)
            {
                q.MousePointer.Hand = true;
                if (mousePos != lastMouse)
                    selectedItem = hover;
            }
            lastMouse = mousePos;

            // A pad's A press wins over a click, and a click wins over Enter; the pad's controller
            // index goes to SelectItem, while mouse and keyboard pass 0.
            int pad = WhoJustPressed(Buttons.A);
            if (pad != -1)
                SelectItem(selectedItem, pad);
            else if (hover != -1 && JustClicked(true))
            {
                selectedItem = hover;
                SelectItem(hover, 0);
            }
            else if (JustPressed(Keys.Enter))
                SelectItem(selectedItem, 0);
        }

        protected virtual void SelectItem(int which, int controller)
        {
        }

        public virtual void Draw()
        {
            if (!visible)
                return;
            if (selector == null)
                InitGraphics();
            q.MousePointer.Visible = true;

            q.SpriteBatch.Begin();
            q.SpriteBatch.Draw(back, mainPanelRect, color);
            selector.Rect = ItemRect(selectedItem);
            selector.Draw();
            DrawMenuItems();
            q.SpriteBatch.End();
        }

        protected virtual void DrawMenuItems()
        {
            // Text starts 5 pixels in from the panel's left edge, at the top of each row.
            Vector2 pos = new Vector2(mainPanelRect.X + 5, mainPanelRect.Y + itemYOffset);
            foreach (string item in items)
            {
                q.SpriteBatch.DrawString(itemFont, item, pos, fontColor);
                pos.Y += itemHeight;
            }
        }
    }
}
