using Microsoft.Xna.Framework;

namespace Pushy3D
{
    //describes a particle system placed in the world
    class particleSystemObject
    {
        /// <summary>
        /// Defaults describe an active, non-looping smoke plume with room for 100 particles.
        /// </summary>
        public bool active = true;
        public bool looping = false;
        public Vector3 position = new Vector3();
        public Pushy3D.ParticleState pType = Pushy3D.ParticleState.SmokePlume;
        public int MaxParticles = 100;
        public int ParticleCount = 0;
    }
}
