/*
 * Draws a reflective floor quad in two steps per frame. First, DrawReflectionMap renders the scene
 * from a mirrored camera into a 512×512 target through a caller-supplied callback. Then Draw
 * textures the quad with that image plus floor, mask and normal maps through the loaded Reflection
 * effect. Initialize must run after construction and before either step, because it creates the
 * target, loads content and builds the vertices. The reflection view matrix and texture are
 * written by the first step and read by the second, and all camera data comes from static Pushy3D
 * fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Pushy3D
{
    public class planeReflection
    {
        RenderTarget2D reflectionRT;
        Texture2D reflectionMap;
        Texture2D floorMap, spotLight, normal;
        Matrix reflectionViewMatrix;
        public GraphicsDevice device;
        int WIDTH;
        int HEIGHT;
        public Vector3 position;
        Effect effect;
        VertexPositionTexture[] planeVertices;
        public float planeHeight;

        public planeReflection(int width, int height, Vector3 position, float planeHeight)
        {
            WIDTH = width;
            HEIGHT = height;
            this.position = position;
            this.planeHeight = planeHeight;
        }

        /// <summary>
        /// Callback that draws the scene for the reflection pass, given the mirrored view matrix
        /// and the mirrored camera position.
        /// </summary>
        public delegate void RenderReflectionHandler(Matrix view, Vector3 reflectionCamPosition);

        public void Initialize(GraphicsDevice device, ContentManager content)
        {
            this.device = device;

            // Fixed at 512×512 with a 24-bit depth buffer whatever the plane's size, so reflection
            // resolution doesn't scale with the floor.
            reflectionRT = new RenderTarget2D(device, 512, 512, false, SurfaceFormat.Color, DepthFormat.Depth24);
            effect = content.Load<Effect>("Effects/Reflection");
            floorMap = content.Load<Texture2D>("Textures/checkerBoard");
            spotLight = content.Load<Texture2D>("Textures/spotlight");
            normal = content.Load<Texture2D>("Textures/checkerBoardNormals");
            SetUpPlaneVertices();
        }

        private void SetUpPlaneVertices()
        {
            // Two triangles span X from 0 to WIDTH and Z from 0 to HEIGHT at planeHeight. The
            // origin corner gets texture V of 1, so V runs opposite to Z.
            planeVertices = new VertexPositionTexture[6];

            planeVertices[0] = new VertexPositionTexture(new Vector3(0, planeHeight, 0), new Vector2(0, 1));
            planeVertices[1] = new VertexPositionTexture(new Vector3(WIDTH, planeHeight, HEIGHT), new Vector2(1, 0));
            planeVertices[2] = new VertexPositionTexture(new Vector3(0, planeHeight, HEIGHT), new Vector2(0, 0));

            planeVertices[3] = new VertexPositionTexture(new Vector3(0, planeHeight, 0), new Vector2(0, 1));
            planeVertices[4] = new VertexPositionTexture(new Vector3(WIDTH, planeHeight, 0), new Vector2(1, 1));
            planeVertices[5] = new VertexPositionTexture(new Vector3(WIDTH, planeHeight, HEIGHT), new Vector2(1, 0));
        }

        public void DrawReflectionMap(RenderReflectionHandler render)
        {
            //calulate reflectionViewMatrix
            reflectionViewMatrix = UpdateReflectiveMatrices();

            // Mirrors the camera height about the plane: with planeHeight 0 and the camera at Y
            // 900, the reflected camera sits at -900.
            float reflectionCameraY = (planeHeight * 2) - Pushy3D.cameraPosition.Y;
            Vector3 reflectionCameraPosition = new Vector3(Pushy3D.cameraPosition.X, reflectionCameraY, Pushy3D.cameraPosition.Z);

            device.SetRenderTarget(reflectionRT);
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
             // Clearing to black with depth 1 first means anything the callback doesn't draw
             // reflects as black.
             render(reflectionViewMatrix, reflectionCameraPosition);
            // The render target must be unset before it is read as a texture.
            device.SetRenderTarget(null);
            // A RenderTarget2D is itself a Texture2D, so this keeps a reference to the same image,
            // and the next reflection pass overwrites it.
            reflectionMap = reflectionRT;
            
        }

        public void Draw(Matrix view, Matrix projection, GameTime gameTime)
        {
            // Centres the quad on position. WIDTH and HEIGHT are ints, so halving truncates: a
            // width of 1001 shifts by 500. position.Y adds to the planeHeight already built into
            // the vertices.
            Matrix world = Matrix.CreateTranslation(position - new Vector3(WIDTH / 2, 0, HEIGHT / 2));

                effect.Parameters["World"].SetValue(world);
                effect.Parameters["View"].SetValue(view);
                effect.Parameters["Projection"].SetValue(projection);
                // Draw depends on DrawReflectionMap having run first. Before that,
                // reflectionViewMatrix is zero and reflectionMap is null.
                effect.Parameters["ReflectionView"].SetValue(reflectionViewMatrix);

                effect.Parameters["ReflectionMap"].SetValue(reflectionMap);
                effect.Parameters["FloorMap"].SetValue(floorMap);
                effect.Parameters["maskMap"].SetValue(spotLight);
                effect.Parameters["normalMap"].SetValue(normal);

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // Each pass draws the two triangles straight from the vertex array.
                    device.DrawUserPrimitives(PrimitiveType.TriangleList, planeVertices, 0, 2);
                }
        }

        /// <summary>
        /// Builds the reflection-pass view from the static camera state. X and Z are negated as in
        /// a normal view, but Y uses cameraPosition.Y − 1050, which puts the virtual camera at
        /// height 1050 − Y (150 for a camera at 900). Pitch is negated so the view tilts the
        /// opposite way.
        /// </summary>
        public Matrix UpdateReflectiveMatrices()
        {
            //reflection matrix
            Matrix reflectionMatrix = Matrix.Identity;
            reflectionMatrix *= Matrix.CreateTranslation(new Vector3(-Pushy3D.cameraPosition.X, Pushy3D.cameraPosition.Y - 1050f, -Pushy3D.cameraPosition.Z));
            reflectionMatrix *= Matrix.CreateRotationZ(Pushy3D.cameraRotation.Z);
            reflectionMatrix *= Matrix.CreateRotationY(Pushy3D.cameraRotation.Y);
            reflectionMatrix *= Matrix.CreateRotationX(-Pushy3D.cameraRotation.X);

            return reflectionMatrix;
        }
    }
}
