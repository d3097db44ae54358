using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNBase.Base;
using static XNBase.Base.XNCore;
using XNBase.Files;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace XNBase.Graphics
{
    /// <summary>
    /// Draws bitmap-font text as one textured quad per glyph through mEffect, which must be set
    /// before DrawText is called.
    /// </summary>
    public class XNFontRenderer
    {
        protected XNEffect mEffect;

        public XNFontRenderer()
        {
        }

        public void DrawText(string text, XNFont font, Vector2 pos, float size, Vector4 color, XNTextAlign align)
        {
            if (font == null || font.Texture == null)
                return;

            // Centered and Right shift the start left by the measured width, half or all of it, so
            // the text ends up centred on or ending at pos.
            if(align == XNTextAlign.Centered)
            {
                pos.X -= getRectSize(text, font, size).X / 2;
            }

            if(align == XNTextAlign.Right)
            {
                pos.X -= getRectSize(text, font, size).X;
            }

            // Setze Funktionspar mit der mittels Systems erzeugten Schrift 
            // und ihrem Status (Größe, Pos etc.)
            // d.h. alle relevanten Vertexshaderpar
            mEffect.Parameters["xTexture"].SetValue(font.Texture);
            mEffect.Parameters["xColor"].SetValue(color);

            Matrix view = Matrix.CreateLookAt(
              new Vector3(0, 0, 10),
              Vector3.Zero,
              Vector3.Up);
            Matrix projection = Matrix.CreateOrthographic(
              XNInstance.Camera.ViewWidth, XNInstance.Camera.ViewHeight, 1, 100);

            // The font texture is treated as a 32 by 32 grid of cells; a 512x512 texture gives a
            // 16x16 pixel cell.
            Vector2 charSize = font.TextureSize / 32;

            // Each glyph advances pos.X by half its width before drawing and half after, so the
            // quad sits centred on its cell and the pen ends at its right edge.
            for (int k = 0; k < text.Length; k++)
            {
                // Das Render-Recheck '\' muss übersprungen werden, außerdem wird für die Sonderzeichen, wie z.B. [c] 
                // die Schleife mit einem Sprung übergangen
                if (text[k] == '\\')
                    continue;

                // Special Char
                if (text[k] == '[')
                {
                    // Bestimme ob es sich tatsächlich um ein Sonderzeichen handelt, da auch '[' einfach gefordert sein
                    // kann wir brauchen also das Ende des Sonderzeichens ']'
                    char[] e = { ']' };
                    // IndexOfAny returns -1 when no ']' follows; the lone '[' is then skipped and
                    // not drawn.
                    int r = text.IndexOfAny(e, k);
                    if (r < 0 || r == text.Length)
                        continue;

                    // Die Render-Engine übergibt dem Effekt die benötigte Position in der Texture
                    string ch = text.Substring(k, r + 1 - k);

                    // Die jeweiligen Sonderzeichen werden einzeln vom System erzeugt
                    foreach (XNSpecialChar xnch in font.SpecialChars)
                    {
                        // A bracketed sequence with no matching special char draws nothing, and
                        // the loop resumes at the character after '['.
                        if (xnch.CharSequence == ch)
                        {
                            mEffect.Parameters["xMinCoord"].SetValue(xnch.Min);
                            mEffect.Parameters["xMaxCoord"].SetValue(xnch.Max);

                            // Glyph size is the texture-space extent times the cell size times
                            // size; an extent of 1/32 on a 512 texture at size 2 gives 32 pixels.
                            Vector2 bs = (xnch.Max - xnch.Min) * size * charSize;
                            mEffect.Parameters["xSize"].SetValue(bs);
                            // Special symbols are drawn untinted and keep only the requested
                            // alpha; the requested colour is restored after the draw.
                            mEffect.Parameters["xColor"].SetValue(new Vector4(1, 1, 1, color.W));
                            pos.X += (xnch.Width / 2f) * charSize.X * size;
                            Matrix worldMat = Matrix.CreateTranslation(new Vector3(pos, 0)) *
                              view * projection;
                            mEffect.Parameters["xWorldViewProj"].SetValue(
                              worldMat);

                            mEffect.Begin();
                            for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; i++)
                            {
                                mEffect.CurrentTechnique.Passes[i].Begin();
                                XNCore.XNInstance.RenderQuad.Draw();
                                mEffect.CurrentTechnique.Passes[i].End();
                            }
                            mEffect.End();

                            // Jump to ']' so the loop's increment continues after the whole
                            // sequence.
                            k = r;

                            // Color wieder auf die angefragte setzen
                            mEffect.Parameters["xColor"].SetValue(color);

                            // Nächste Position setzen
                            pos.X += (xnch.Width / 2f) * charSize.X * size;
                        }
                    }
                }
                else
                {
                    // Mittele der binären Darstellung des gefordeten ASCII's wird
                    // die zugehörige Graphic auf der Schrift genommen
                    Vector2 min = font.StdChars[((byte)text[k])].Min;
                    Vector2 max = font.StdChars[((byte)text[k])].Max;
                    mEffect.Parameters["xMinCoord"].SetValue(min);
                    mEffect.Parameters["xMaxCoord"].SetValue(max);

                    // Um die Schriftgröße beeinflussen zu können, müssen die jeweiligen Schritweitern
                    // angepasst werden                 
                    Vector2 bs = (max - min) * size * charSize;
                    mEffect.Parameters["xSize"].SetValue(bs);
                    pos.X += (font.StdChars[((byte)text[k])].Width / 2f) * charSize.X * size;
                    Matrix worldMat = Matrix.CreateTranslation(new Vector3(pos, 0)) *
                      view * projection;
                    mEffect.Parameters["xWorldViewProj"].SetValue(
                      worldMat);

                    mEffect.Begin();
                    for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; i++)
                    {
                        mEffect.CurrentTechnique.Passes[i].Begin();
                        XNCore.XNInstance.RenderQuad.Draw();
                        mEffect.CurrentTechnique.Passes[i].End();
                    }
                    mEffect.End();
                    pos.X += (font.StdChars[((byte)text[k])].Width / 2f) * charSize.X * size;
                }
            }
        }

        /// <summary>
        /// Measures the width DrawText would advance for the same string; only X is meaningful, Y
        /// stays zero.
        /// </summary>
        private Vector2 getRectSize(string text, XNFont font, float size)
        {
            if (font == null || font.Texture == null)
                return Vector2.Zero;

            Vector2 pos = Vector2.Zero;
            float lastWidth = 0;

            Vector2 charSize = font.TextureSize / 32;

            for (int k = 0; k < text.Length; k++)
            {
                // Adds the trailing half-width of the previous glyph once, so each glyph
                // contributes the full width across two iterations.
                pos.X += lastWidth;
                lastWidth = 0;

                // Das Render-Recheck '\' muss übersprungen werden, außerdem wird für die Sonderzeichen, wie z.B. [c] 
                // die Schleife mit einem Sprung übergangen
                if (text[k] == '\\')
                    continue;

                // Special Char
                if (text[k] == '[')
                {
                    // Bestimme ob es sich tatsächlich um ein Sonderzeichen handelt, da auch '[' einfach gefordert sein
                    // kann wir brauchen also das Ende des Sonderzeichens ']'
                    char[] e = { ']' };
                    int r = text.IndexOfAny(e, k);
                    if (r < 0 || r == text.Length)
                        continue;

                    // Die Render-Engine übergibt dem Effekt die benötigte Position in der Texture
                    string ch = text.Substring(k, r + 1 - k);

                    // Die jeweiligen Sonderzeichen werden einzeln vom System erzeugt
                    foreach (XNSpecialChar xnch in font.SpecialChars)
                    {
                        if (xnch.CharSequence == ch)
                        {
                            pos.X += (xnch.Width / 2f) * charSize.X * size;
                            k = r;
    
                            // Nächste Position setzen
                            lastWidth = (xnch.Width / 2f) * charSize.X * size;
                        }
                    }
                }
                else
                {
                    // Leading half of this glyph; the trailing half is added at the start of the
                    // next iteration.
                    pos.X += (font.StdChars[((byte)text[k])].Width / 2f) * charSize.X * size;
                    lastWidth = (font.StdChars[((byte)text[k])].Width / 2f) * charSize.X * size;
                }
            }

            // The trailing half of the last glyph.
            pos.X += lastWidth;
            return pos;

        }

        public XNEffect Effect
        {
            get { return mEffect; }
            set { mEffect = value; }
        }
    }
}
