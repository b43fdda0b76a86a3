/*
 * Plays bullet impact feedback: a random hit clip, sometimes an extra ricochet clip, and a cube of
 * dust at the impact point. All clips share one array, with hits at 0 to 4 and ricochets at 5 and
 * 6. Playback cycles through 50 instance slots under a lock.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Creed_Arena
{
	public class Ricochet
	{
		private CreedArena game;
		private SoundEffect[] sounds;

		private SoundEffectInstance[] instances;
		private object lockObj;
		private int instanceUpto = 0;

		private readonly int hitCount = 5;
		private readonly int ricochetCount = 2;

		public Ricochet(CreedArena game)
		{
			this.game = game;
			lockObj = new object();
			sounds = new SoundEffect[hitCount + ricochetCount];

			int i;
			for(i = 0; i < hitCount; i++)
				sounds[i] = game.Content.Load<SoundEffect>("sounds/ricochet/hit" + i);

			for(i = 0; i < ricochetCount; i++)
				sounds[i + hitCount] = game.Content.Load<SoundEffect>("sounds/ricochet/ricochet" + i);

			instances = new SoundEffectInstance[50];
			
		}

		public void Hit(Vector3 position, bool hitSound)
		{
			lock(lockObj)
			{
				if(hitSound)
				{
					int index = game.Random(hitCount);
					// Round-robin slot: the 53rd sound (counter 52) reuses slot 2.
					int instanceIndex = instanceUpto++;
					instanceIndex = instanceIndex % instances.Length;
					game.SoundModule.Play3D(sounds[index], ref instances[instanceIndex], position, false, 0.6f);
				}

				// Layers a ricochet on top when Random(5) returns 1.
				if( hitSound && game.Random(5) == 1)
				{
					int index = game.Random(ricochetCount) + hitCount;
					int instanceIndex = instanceUpto++;
					instanceIndex = instanceIndex % instances.Length;
					game.SoundModule.Play3D(sounds[index], ref instances[instanceIndex], position, false, 1f);
				}

				// Eight dust puffs at the corners of a 0.2 cube starting from the impact point.
				for(int a = 0;a < 2;a++)
					for(int b = 0;b < 2;b++)
						for(int c = 0;c < 2;c++)
							game.ParticleManager.AddDust(position + new Vector3(a * 0.2f, b * 0.2f, c * 0.2f));
			}
		
		}
	}
}
