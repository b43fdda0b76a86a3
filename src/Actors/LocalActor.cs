using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using XNAnimation;
using XNAnimation.Controllers;

using Creed_Arena.Guns;

using Creed_Arena.LevelParts;

namespace Creed_Arena.Actors
{
	// --------------------------------------------------------
	// Local actor
	// --------------------------------------------------------
	public class LocalActor : Humanoid
	{
		// Names
		static string[] names = new string[4] { "WildCat", "Death Knight", "Kremlin", "Android" };

		// Network packet writer
		PacketWriter packetWriter;

		// Shot recently?
		bool shot;

		// Heal recharge timers
		float healTimer = 0.0f;
		/// <summary>
		/// Latches set every frame by Update and cleared after each data packet, so a shooting
		/// change between sends is still reported.
		/// </summary>
		bool shootOn = false;
		bool shootOff = false;

		// Constructor
		public LocalActor( CreedArena game, Vector3 position, float rotation, int team )
			: base( game, names[team-1], position, rotation )
		{ 
			// Grab reference to this actors packetwriter
			packetWriter = game.Multiplayer.PacketWriter;

			// Shot recently?
			shot = false;
		}
		
		// Action
		public override void Action( string action )
		{
			// Ignore repeated actions
			if( currentAction == action ) return;

			// Ignore any action aside from resurrect, if dead
			if( Dead && action != "resurrect" ) return;

			// "die" must announce the kill before base handling, while lastAggressor still names
			// the killer.
			switch( action )
			{
				case "die":
					// Tell other players this actor has been killed
					LocalNetworkGamer localGamer = (LocalNetworkGamer)game.Multiplayer.GetNetworkGamer( this );
					SendMsgKilled( localGamer, lastAggressor );
					base.Action( action );
					break;
				case "victory":
					// Do not allow animations for androids to override victorious huzzah
					if( Name == "Android" )
					{
						// Resetting the timer and setting currentAction directly bypasses the base
						// victory animation for this one name.
						victoryTimer = 0.0f;
						currentAction = action;
					}
					else
						base.Action( action );
					break;
				default:
				base.Action( action );
					break;
			}
		}

		// Damage receipt
		public override void InflictDamage( float damage, Actor aggressor, Vector3? blastDir, float blastForce, bool melee )
		{
			base.InflictDamage( damage, aggressor, blastDir, blastForce, melee );	// Regular

			// Mark last time a bullet struck
			healTimer = 0.0f;
			// Cleared again after the next data packet is sent.
			shot = true;
		}

		// If host, actually grab
		protected override void CheckForGunPickup()
		{
			// Only the host decides pickups; other machines learn of them through pickup messages.
			if( !game.Multiplayer.Host ) return;
			base.CheckForGunPickup();
		}

		// control
		public override void Update( float dt )
		{
			base.Update( dt );

			// Auto shut off
			if( gun != null && gun.Shooting ) shootOn = true; else shootOff = true;
		}

		// ========================================================
		// Package sending functions
		// ========================================================
		// Helpers
		void WritePacked( float data )
		{
			// Scaled by 1000 before packing to half precision; 1.5 becomes 1500 on the wire, so
			// receivers must divide by 1000, and values above about 65.5 exceed the half-float
			// range once scaled.
			packetWriter.Write( new HalfSingle( data * 1000.0f ).PackedValue );
		}

		void WritePacked( Vector3 data )
		{
			WritePacked( data.X );
			WritePacked( data.Y );
			WritePacked( data.Z );
		}

		// Main data
		public void SendData( LocalNetworkGamer gamer, GameTime gameTime )
		{
			// Every send shares one writer, so the lock keeps two messages from interleaving in
			// one buffer.
			lock( packetWriter )
			{
				// Signifies data packet (Only 5 bits available for stuffing though!)
				packetWriter.Write( (byte)PacketType.Status );

				// Time
				float time = (float)gameTime.TotalRealTime.TotalSeconds;
				// Sender clock lets receivers order or extrapolate unreliable InOrder packets.
				packetWriter.Write( time );

				// Write position to packetWriter
				WritePacked( Position );

				// Write rotations to packetWriter
				WritePacked( rotation );
				WritePacked( Helper.Dir2Rot( WantedMoveDirection ) );

				float gunAim = 0.0f;
				// Gun can be swapped from elsewhere, so it is read under GunLock.
				lock( GunLock ) if( this.gun != null ) gunAim = this.gun.VerticalAim;
				WritePacked( gunAim );

				// Write health
				packetWriter.Write( (byte)life );

				// Fans 
				packetWriter.Write( (short)game.Crowds.Fans[game.Players.IndexOf( Player )] );
				
				// Write some info compactly into a byte..
				bool melee = CurrentAction == "melee";
				// Running means a move is wanted and the feet are not blocked.
				bool running = WantedMoveDirection.Length() > 0.0f && !FootBlock;
				bool rampage = rampageMult > 1.0f;
				Actor actor = TargetActor;
				bool isTarget = false;
				// 255 marks no target; it is written only when isTarget is set.
				byte targetId = 255;

				Gun gun = this.Gun;
				if( actor != null && gun != null )
				{
					NetworkGamer target = game.Multiplayer.GetNetworkGamer( actor );
					if( target != null )
					{
						targetId = target.Id;		// Find id of actor target
						isTarget = true;
					}
				}

				bool shooting = false;
				if( gun != null ) shooting = gun.Shooting;
				// Flags a shooting change the receiver may have missed: currently shooting but was
				// off since the last send, or the reverse.
				bool gunStop = ( shooting && shootOff ) || (!shooting && shootOn);

				shootOff = false;  shootOn = false;	// Shoot turned off?

				// All flags go into one byte; the last two slots are spare.
				byte bitpacked = game.Multiplayer.Compact( shooting, gunStop, melee, running, rampage, isTarget, false, false );

				packetWriter.Write( bitpacked );
				shot = false;

				// If enemy is within range, write target position aswell
				if( isTarget )
				{
					Ray look = new Ray( gun.Position, gun.GetShootDir() );
					// Sends the offset from the target's centre to the closest point on the aim
					// ray, so the receiver can rebuild the aim relative to that actor.
					Vector3 onLook = Helper.ClosestPointOnRay( look, actor.Center );
					WritePacked( onLook - actor.Center );
					packetWriter.Write( targetId );
				}

				int animIndex = skinnedModel.AnimationClips.IndexOf( animationController.AnimationClip );
				// Animation is sent by clip index, so every machine must load the clips in the
				// same order; an index of -1 goes out as 255.
				packetWriter.Write( (byte)( animIndex ) );

				// Position data is frequent, so InOrder without reliability lets lost packets be
				// replaced by newer ones.
				gamer.SendData( packetWriter, SendDataOptions.InOrder );
			}
		}

		// Send package that this local actor has been killed
		public void SendMsgKilled( LocalNetworkGamer gamer, Actor killer )
		{
			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.Death );

				// The killer must have a network gamer, or this throws.
				byte killerId = game.Multiplayer.GetNetworkGamer( killer ).Id;
				packetWriter.Write( killerId );

				gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
				
				System.Diagnostics.Debug.WriteLine( this.Player.Name + " sending FRAG message killer:" + killer.Player.Name );
			}
		}

		// Send team list
		public void SendMsgTeamList( LocalNetworkGamer gamer, NetworkGamer target )
		{
			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.TeamList );
				// Count and each gamer's values are cast to bytes, so kills or deaths above 255
				// wrap.
				packetWriter.Write( (byte)game.Multiplayer.NetworkSession.AllGamers.Count );

				foreach( NetworkGamer networkGamer in game.Multiplayer.NetworkSession.AllGamers )
				{
					// Every gamer's Tag must hold its Actor before this runs.
					Player player = ((Actor)networkGamer.Tag).Player;

					packetWriter.Write( networkGamer.Id );					// ID
					packetWriter.Write( (byte)player.Team );				// Range 1-5
					packetWriter.Write( (byte)player.Kills );				// Range 0-99
					packetWriter.Write( (byte)player.Deaths );				// Range 0-99
				}

				if( target != null ) gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder, target );
				else gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
			}
		}

		// Send message about a weapon being removed
		public void SendMsgRemoveWeapon( LocalNetworkGamer gamer, Gun gun )
		{
			// 65535 is the unassigned ID; a gun never announced has nothing to remove remotely.
			if( gun.ID == ushort.MaxValue ) return;				// This gun has not been sent yet

			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.GunRemove );				// Signify a remove weapon message
				packetWriter.Write( gun.ID );				// Send gun ID

				gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
			}
		}

		// Send message about gun moving
		public void SendMsgMoveWeapon( LocalNetworkGamer gamer, Gun gun )
		{
			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.GunMove );				// Signify a move weapon message
				packetWriter.Write( gun.ID );				// Send gun ID

				// Send position packed into half floats
				WritePacked( gun.Position );

				gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
			}
		}

		// Send message about gun creation (force it at actor)
		public void SendMsgCreateWeapon( LocalNetworkGamer gamer, Gun gun )
		{
			SendMsgCreateWeapon( gamer, gun, null );
		}

		// Send message about gun creation
		public void SendMsgCreateWeapon( LocalNetworkGamer gamer, Gun gun, NetworkGamer target )
		{
			int sendType = -1;
			// Checks run in order and the last match wins, so a subclass tested later overrides
			// its base; -1 goes out as 255 for unknown types.
			if( gun is Club ) sendType = 0; if( gun is Keg ) sendType = 1; if( gun is Launcher ) sendType = 2;
			if( gun is Lightning ) sendType = 3; if( gun is PlasmaCannon ) sendType = 4; if( gun is Rifle ) sendType = 5;
			if( gun is Shotgun ) sendType = 6;

			if( gun.ID == ushort.MaxValue ) // Gun has not been sent, give it an ID
			{
				// Random IDs can collide between guns, and Random(65536) can yield 65535, which
				// reads as unassigned.
				gun.ID = (ushort)game.Random( 65536 );
			}

			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.GunDrop );					// Signify gun appear message
				packetWriter.Write( (byte)sendType );			// Gun type
				packetWriter.Write( gun.ID );					// Send gun ID
				// Creation sends a full-precision position, unlike move messages, which use packed
				// halves.
				packetWriter.Write( gun.Position );				// Send position

				// Send to everyone or a targeted gamer
				if( target == null ) gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
				else gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder, target );
			}
		}

		// Send message about gun pickup
		public void SendMsgPickupWeapon( LocalNetworkGamer gamer, Gun gun, Actor actor )
		{
			NetworkGamer target = game.Multiplayer.GetNetworkGamer( actor );
			if( target == null ) return;

			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.GunTake );					// Signify gun pickup message
				packetWriter.Write( target.Id );				// Gamer ID pickup actor
				packetWriter.Write( gun.ID );					// Send gun ID

				gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
			}
		}

		// Send melee hit
		public void SendMsgMeleeHit( LocalNetworkGamer gamer, Actor actor, float damage )
		{
			NetworkGamer target = game.Multiplayer.GetNetworkGamer( actor );
			if( target == null ) return;

			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.MeleeDamage );					// Signify melee hit message
				packetWriter.Write( target.Id );				// Gamer ID hit
				// Damage is truncated to whole points.
				packetWriter.Write( (ushort)damage );			// Damage received

				gamer.SendData( packetWriter, SendDataOptions.Reliable );
			}
		}

		// Send message about lift movement
		public void SendMsgLiftMove( LocalNetworkGamer gamer, Lift lift, LiftStatus status, float speed )
		{
			lock( packetWriter )
			{
				// Lifts are identified by their index in the level list, so all machines need
				// identical ordering; an unknown lift sends nothing.
				int liftId = game.Scene.Level.Lifts.IndexOf( lift );
				if( liftId == -1 ) return;

				packetWriter.Write( (byte)PacketType.LiftUpdate );					// Signify lift move message
				packetWriter.Write( (byte)liftId );				// Lift id (ordering index of level)
				packetWriter.Write( (byte)status );				// Lift status
				// Speed is full precision, not packed.
				packetWriter.Write( speed );				// Lift speed

				gamer.SendData( packetWriter, SendDataOptions.Reliable );
			}
		}

		// Send a message to host (from a non host) to indicate they are ready to begin!
		public void SendMsgReady( LocalNetworkGamer gamer )
		{
			lock( packetWriter )
			{
				packetWriter.Write( (byte)PacketType.ReadyPlayer );					// Signify ready message
				gamer.SendData( packetWriter, SendDataOptions.ReliableInOrder );
				
				System.Diagnostics.Debug.WriteLine( "SENT: " + ((Actor)gamer.Tag).Player.Name + " is ready" );
			}
		}
	}
}
