using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Creed_Arena
{
	// Generic particle collection class
    public class ParticleCollection<T> where T : Particle
    {
		public List<T> List;
		/// <summary>
		/// Intended capacity, used only as the list's initial size; the list itself is not filled
		/// here.
		/// </summary>
		public int Count;

		// Constructor
		public ParticleCollection( int count )
		{
			Count = count;
			List = new List<T>( count );
		}

		// Update all living particles
		public void Update( float dt )
		{
			foreach( T particle in List ) if( !particle.Dead ) particle.Update( dt );
		}

		// Draw all living particles
		public void Draw( Camera camera, float exposure, Camera directionalCamera )
		{
			foreach( T particle in List ) if( !particle.Dead ) particle.Draw( camera, exposure, directionalCamera );
		}

		// Find first dead particle found
		public T FindDead()
		{
			// Linear scan; null means every particle is alive, and callers must handle that.
			foreach( T particle in List ) if( particle.Dead ) return particle;
			return null;
		}
    }
}
