/*
 * Describes the 32-byte vertex each particle is drawn with, along with the matching vertex
 * declaration elements.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Pushy3D
{
    struct ParticleVertex
    {
        public const int SizeInBytes = 32;

        public Vector3 Position;

        public Vector3 Velocity;

        public Color Random;

        public float Time;

        /// <summary>
        /// Offsets follow field order: two 12-byte Vector3s, a 4-byte packed Color and a 4-byte
        /// float add up to SizeInBytes. Velocity travels as Normal and Time as TextureCoordinate 0,
        /// so reordering the fields means changing these offsets too.
        /// </summary>
        public static readonly VertexElement[] VertexElements =new VertexElement[]{
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),

            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),

            new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0),

            new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0),};
    }
}
