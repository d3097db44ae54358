/*
 * Queues line segments during a frame and flushes them in one batched draw. AddLine and
 * AddBoundingRectangle append to a list. Draw turns that list into a vertex array with two
 * vertices per line and renders it through the assigned effect using the camera's current layer
 * view and projection. It then clears the queue and restores the render state it changed.
 * LoadContent must run before Draw to build the vertex declaration, and Effect must be set.
 * XNLayer.Draw calls Draw right after drawing a layer, so queued lines pick up that layer's
 * transform.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using XNBase.Base;

namespace XNBase.Graphics
{
    public class XNIMRenderer
    {
        protected XNEffect mEffect;
        protected List<XNLine> mLineList = new List<XNLine>();
        protected XNIMRendererElement[] mLineArray;
        protected VertexDeclaration mVertexDecl;

        public XNIMRenderer()
        {

        }

        public void LoadContent()
        {
            mVertexDecl = new VertexDeclaration(XNCore.XNInstance.GraphicsDevice, XNIMRendererElement.VertexElements);
        }

        public void AddLine(XNLine line)
        {
            mLineList.Add(line);
        }

        /// <summary>
        /// Queues eight lines: the four edges of the rotated rectangle, then the four of its
        /// axis-aligned corners; (i + 1) % 4 wraps so i = 3 joins corner 3 back to corner 0.
        /// </summary>
        public void AddBoundingRectangle(XNBoundingRectangle rect, Vector4 color)
        {
            Vector2[] corners = rect.GetRotatedCorners();

            for (int i = 0; i < 4; i++)
            {
                XNLine line = new XNLine();
                line.Point1 = corners[i % 4];
                line.Point2 = corners[(i + 1) % 4];
                line.Color = color;

                mLineList.Add(line);
            }

            corners = rect.GetAACorners();
            for (int i = 0; i < 4; i++)
            {
                XNLine line = new XNLine();
                line.Point1 = corners[i % 4];
                line.Point2 = corners[(i + 1) % 4];
                line.Color = color;

                mLineList.Add(line);
            }
        }

        public void Draw()
        {
            // With nothing queued, the render state, vertex declaration and effect are left
            // untouched.
            if (mLineList.Count < 1)
            {
                return;
            }

            GraphicsDevice dev = XNCore.XNInstance.GraphicsDevice;

            // Render state is saved here and restored at the end so the caller's draw settings
            // survive the line pass.
            bool oldAlphaBlend = dev.RenderState.AlphaBlendEnable;
            Blend oldDstBlend = dev.RenderState.DestinationBlend;
            Blend oldSrcBlend = dev.RenderState.SourceBlend;
            bool oldZBufferWrite = dev.RenderState.DepthBufferWriteEnable;
            BlendFunction oldBlendFunction = dev.RenderState.BlendFunction;
            CullMode oldCullMode = dev.RenderState.CullMode;

            // Blending and culling are switched off so lines draw opaque whichever way they face.
            dev.RenderState.AlphaBlendEnable = false;
            dev.RenderState.CullMode = CullMode.None;

            // Two vertices per line: three queued lines give six elements, and the draw call below
            // renders 6 / 2 = 3 line primitives.
            mLineArray = new XNIMRendererElement[mLineList.Count * 2];
            int n = 0;
            foreach (var line in mLineList)
            {
                mLineArray[n].Position = new Vector3(line.Point1, 0.0f);
                mLineArray[n].Color = line.Color;
                mLineArray[n].TextureCoordinate = line.TextureCoordinate1;

                mLineArray[n + 1].Position = new Vector3(line.Point2, 0.0f);
                mLineArray[n + 1].Color = line.Color;
                mLineArray[n + 1].TextureCoordinate = line.TextureCoordinate2;

                n += 2;
            }
            // The queue is emptied once copied, so lines must be queued again every frame to stay
            // visible.
            mLineList.Clear();

            XNCore.XNInstance.GraphicsDevice.VertexDeclaration = mVertexDecl;

            // View times projection follows XNA's row-vector convention; the values come from
            // whichever layer the camera was last set to.
            Matrix transform = XNCore.XNInstance.Camera.LayerView * XNCore.XNInstance.Camera.LayerProjection;
            mEffect.Parameters["xWorldViewProj"].SetValue(transform);

            mEffect.Begin();

            // Each effect pass draws the whole line array once.
            for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; ++i)
            {
                mEffect.CurrentTechnique.Passes[i].Begin();

                XNCore.XNInstance.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, mLineArray, 0, mLineArray.Length / 2);

                mEffect.CurrentTechnique.Passes[i].End();
            }
            mEffect.End();

            dev.RenderState.AlphaBlendEnable = oldAlphaBlend;
            dev.RenderState.DestinationBlend = oldDstBlend;
            dev.RenderState.SourceBlend = oldSrcBlend;
            dev.RenderState.BlendFunction = oldBlendFunction;
            dev.RenderState.DepthBufferWriteEnable = oldZBufferWrite;
            dev.RenderState.CullMode = oldCullMode;
        }

        public XNEffect Effect
        {
            get { return mEffect; }
            set { mEffect = value; }
        }
    }

}
