using System;

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
#endregion

#region Structs
/// <summary>
/// Shared parameter set for the normal-map effect, declared outside the namespace.
/// </summary>
public struct NormalMapEffectParam
{
	// Matrices for 3D perspective projection
	public Matrix view, projection;

	public Vector3 lightPosition;
	public Vector4 lightColor, ambientLightColor;
	public float shininess, specularPower, outAlpha;
};
#endregion

namespace AvatarRailPanic
{
	#region Class Structs and Enums
	#region AI
	public enum SequenceType
	{
		Coin,
		Panino,
		Crow,
		Box,
		CoinsBag,
		Signal_Left,
		Signal_Right,
		Cage,
		Barrel_A_Green,
		Barrel_B_Red,
		Barrel_X_Blue,
		Barrel_Y_Yellow,
		/// <summary>
		/// Count of sequence types, placed last so it equals the number of real entries.
		/// </summary>
		max
	}
	#endregion

	#region Group Structs and Enums
	#region Chacacter

	public enum BehaviourState 
	{ 
		Fall, 
		Walk        
	}

	public enum CharacterRotationState 
	{ 
		GotoLeft, 
		GotoRight, 
		SetLeft,
		SetRight
	}
	#endregion
	#region BaseModel

	public struct BaseMesh
	{
		public string Name;
		public Vector3 Position;
		public Vector3 Velocity;
		public Vector3 Rotation;
		public Vector3 RotationVelocity;
		public float Scale;
		public Matrix Transform;
		public bool Active;
		public bool Visible;
		public float Alpha;
	}
	#endregion
	#region Camera
	public enum CameraType
	{
		FirstPerson,
		ThirdPerson,
		Static,
		Target,
		FollowX,
		FollowXY,
		/// <summary>
		/// Camera modes; the player orbit uses Orbit.
		/// </summary>
		Orbit
	}

	public struct CameraParams
	{
		public string Name;
		public Vector3 Position;
		public Vector3 Target;
		public float ViewAngle;
		public float NearClip;
		public float FarClip;
	}
	#endregion
	#region screen
	/// <summary>
	/// State of ScreenManager
	/// </summary>
	public enum ScreenState
	{
		/// <summary>
		/// This screen is transitioning on becoming visible.
		/// </summary>
		TransitionOn,
		/// <summary>
		/// This screen is visible and active.
		/// </summary>
		Active,
		/// <summary>
		/// This screen is transitioning off to become hidden.
		/// </summary>
		TransitionOff,
		/// <summary>
		/// This screen is not visible or active.
		/// </summary>
		Hidden
	}
	#endregion
	#region Audio
	/// <summary>
	/// Data of Audio objet
	/// </summary>
	public struct AudioObjects
	{
		/// <summary>
		/// Audio engine
		/// </summary>
		public AudioEngine audioEngine;
		/// <summary>
		/// Bank with all sounds of the game
		/// </summary>
		public SoundBank soundBank;
		/// <summary>
		/// Bank with all musics
		/// </summary>
		public WaveBank waveBank;
	}		
	#endregion
	#region HiScore
	/// <summary>
	/// Data of score object
	/// </summary>
	public struct HiScoreData
	{
		/// <summary>
		/// Player's name
		/// </summary>
		public string gamerTag;
		/// <summary>
		/// Score number
		/// </summary>
		public int score;
	}	
	#endregion
	#region SpaceFight
	#region Enum

	public enum CollisionType
	{
		None,
		BoundingBox,
		/// <summary>
		/// Pool shots use BoundingSphere so they can be tested with the sphere-to-sphere check.
		/// </summary>
		BoundingSphere
	};

	public enum FireType
	{
		/// <summary>
		/// Values double as the first index of the shot pool, so the order and count must match its
		/// three rows.
		/// </summary>
		PowerGun,
		MassiveGun,
		UltraGun
	}
	#endregion
	#endregion
	#endregion
	#endregion
}
