// Stand-in for the controller help class from xnadevelopment.com's "What button was that" sample,
// which the game reworked and which is not to be had here; written from the game's calls. It lists
// each control's name with its text, the left-hand controls in a column on the left and the
// right-hand ones on the right. There is no controller picture (missing art).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace xnadevelopment.WhatButtonWasThat
{
    public class HowToPlay
    {
        private const int spacing = 20;

        private SpriteFont font;
        private float scale;

        public Color TextColor;
        public Point mViewport;

        public string DPadText;
        public string YButtonText;
        public string XButtonText;
        public string BButtonText;
        public string AButtonText;
        public string LeftShoulderText;
        public string RightShoulderText;
        public string StartButtonText;
        public string BackButtonText;
        public string LeftThumbStickText;
        public string RightThumbStickText;
        public string LeftTriggerText;
        public string RightTriggerText;

        public HowToPlay(SpriteFont font, ContentManager manager, float scale)
        {
            this.font = font;
            this.scale = scale;
        }

        private string[] LeftColumn
        {
            get
            {
                return new[]
                {
                    "Left Trigger: " + LeftTriggerText, "Left Shoulder: " + LeftShoulderText,
                    "Left Stick: " + LeftThumbStickText, "D-Pad: " + DPadText, "Back: " + BackButtonText
                };
            }
        }

        private string[] RightColumn
        {
            get
            {
                return new[]
                {
                    "Right Trigger: " + RightTriggerText, "Right Shoulder: " + RightShoulderText,
                    "Y: " + YButtonText, "X: " + XButtonText, "B: " + BButtonText, "A: " + AButtonText,
                    "Right Stick: " + RightThumbStickText, "Start: " + StartButtonText
                };
            }
        }

        public Point Size
        {
            get
            {
                Vector2 left = DrawColumn(LeftColumn, Vector2.Zero, null);
                Vector2 right = DrawColumn(RightColumn, Vector2.Zero, null);
                return new Point((int)(left.X + right.X) + 3 * spacing, (int)Math.Max(left.Y, right.Y) + 2 * spacing);
            }
        }

        public void Draw(SpriteBatch batch)
        {
            Vector2 topLeft = new Vector2(mViewport.X + spacing, mViewport.Y + spacing);
            Vector2 left = DrawColumn(LeftColumn, topLeft, batch);
            DrawColumn(RightColumn, topLeft + new Vector2(left.X + spacing, 0), batch);
        }

        /// <summary>
        /// Measures a column, and draws it as well when a batch is given.
        /// </summary>
        private Vector2 DrawColumn(string[] lines, Vector2 topLeft, SpriteBatch batch)
        {
            Vector2 size = Vector2.Zero;
            foreach (string line in lines)
            {
                Vector2 lineSize = font.MeasureString(line) * scale;
                if (batch != null)
                {
                    batch.DrawString(font, line, topLeft + new Vector2(0, size.Y), TextColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
                size.X = Math.Max(size.X, lineSize.X);
                size.Y += lineSize.Y + spacing * scale;
            }
            return size;
        }
    }
}
