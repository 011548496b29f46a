/*
 * Moves a player model on an orbit around the origin and runs its pooled shots and score counters.
 * RotateAngleX/RotateAngleY collect input angles, and UpdateMovement blends them into an
 * accumulated quaternion that sets both the position at radius OrbitRay and the rotation matrix.
 * UpdateFire then launches shots along that rotation's forward axis. SetFire must run before any
 * Fire method or Dispose, because it creates the shot pool, which is indexed by fire type and
 * slot. Only the current fire type's row is updated, drawn and tested. Update ages the multiplier
 * and clears the changed flags, so those flags must be read before the next Update.
 */
using System;
using System.Linq;

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

#endregion

namespace AvatarRailPanic
{
	#region Class Structs and Enums
	///////////////////////////////////////////////////////////////////////////////////
	#region Enum
	public enum ePlayerState
	{
		Play,
		Killed,
		Invulnerability,
		InvulnerabilityNoBlink
	}
	#endregion
	#region Class Structs
	///////////////////////////////////////////////////////////////////////////////////
	#region Classes

	public class Chacacter : BaseModel
	{
		#region Const, Variables and Properties
		const float StepMove = 3.0f;
		const float JumpYVel = 18.0f;
		const float JumpYVelFall = 1.1f;	// if you would like a zero gravity effect with the jump 1.1 is fair enough.
		/// <summary>
		/// Update lowers the multiplier by one step for each such period that passes while it is
		/// above 1.
		/// </summary>
		const double MultiplierDurationMilliseconds = 5000;
		const int maxMultiply = 100;

		public BaseModel objControl;
		public Vector3 ObjControlVelocityAdd;
		BehaviourState ObjControlState;
		public BoundingBox ObjControlCheckInsideFloor;
		public bool press_move;
		public bool press_fire;
		public TimeSpan press_move_timer = TimeSpan.Zero;
		private Collisions _collisions;
		private bool _collision_enemy;
		// Orbit rotation
		public float angleX;
		public float angleY;
		public Vector3 vel;
		private Vector3 angularVelocity = Vector3.Zero;
		private float _orbit_ray;
		public static Matrix _transform;
		// Target
		private Vector3 _planet_position;
		// Fire
		private const int BonusBombsForRecharge = 10;
		private const int maxBombs = 3;
		private const int FireMaxType = 3;
		/// <summary>
		/// The first index is (int)FireType, so the three FireType values map to rows 0 to 2. A
		/// slot is free only when it is inactive and its State is 0.
		/// </summary>
		private BaseModel[,] Fire;
		private int FireMaxShots;
		private Collisions fireCollisionTest;
		/// <summary>
		/// Counts down each UpdateFire; a new shot may be fired only while it is negative.
		/// </summary>
		public TimeSpan FireTimer;
		/// <summary>
		/// Interval between shots in milliseconds, added to FireTimer after each shot.
		/// </summary>
		private double fireFrequency;
		private float fireVelocity;
		private float fireOffset;
		private int fireHitPower;
		private FireType fireType;
		private float fireScalingFactor;
		/// <summary>
		/// Keeps growing across shots when spin is enabled, so each new shot starts with a
		/// different roll.
		/// </summary>
		private float fireSpin;
		private float fireSpinVel;
		private float fireShotMaxDinstance;
		// Smart Motion
		private float angleX_blend, angleY_blend;
		private float motion_blend_amount;
		private int life;
		private TimeSpan invulnerability;
		private int bomb;
		private int score;
		private int multiplier;
		private TimeSpan timerMultiplier;
		private Random rnd = new Random();
		public ePlayerState State;
		Vector3 noise =	Vector3.Zero;
		private Model[] modelType;
		private int modelTypeIndex;
		public int comboCounter;
		private bool weaponPowerup;
		public bool changedScore, changedMultiplier, changedBombs, changedLives, changedPowerup;
		private int bombRecharger;
		private int timeBonusCounter;
		private int numContinue;
		/// <summary>
		/// A value of -1 means FireSetUp has not run yet, which makes its first call reset the pool
		/// and apply the radius.
		/// </summary>
		private float boundingRadiusAdjust;

		// Sound objects
		private SoundBank soundBank;
		#endregion

		#region Constructor
		public Chacacter(Game game, ContentManager contentManager, string[] assetName, 
						BoundingSphereRenderer bs, BoundingBoxRenderer bb, SoundBank sound_bank) :
			base(game, contentManager, assetName[0], bs, bb, null)
		{
			_collisions = new Collisions();

			_collision_enemy = false;

			this.CollisionType = CollisionType.BoundingSphere;

			soundBank = sound_bank;

			angleX = 180f;
			angleY = 0.0f;

			_quaternion = Quaternion.Identity;

			Position = Vector3.Zero;

			FireTimer = TimeSpan.Zero;
			fireFrequency = 20.0;
			fireVelocity = 100.0f;
			fireOffset = 0.0f;
			fireHitPower = 1;
			fireType = FireType.PowerGun;
			fireScalingFactor = 0.0f;
			fireSpin = 0.0f;
			fireSpinVel = 0.0f;
			fireShotMaxDinstance = 1800.0f;
			fireCollisionTest = new Collisions();

			motion_blend_amount = 200.0f;

			invulnerability = TimeSpan.FromMilliseconds(0.0f);
			
			State = ePlayerState.Play;

			comboCounter = 0;

			weaponPowerup = false;

			// Loads every asset so ModelTypeIndex can swap the drawn model later; assetName[0] is
			// also the base model.
			modelType = new Model[assetName.Length];
			for(int n = 0; n < assetName.Length; n++)
			{
				modelType[n] = contentManager.Load<Model>(_contentPath + assetName[n]);
			}
			boundingRadiusAdjust = -1.0f;
			modelTypeIndex = 0;
		}

		public void Dispose()
		{
			#region Finalization Logic

			Dispose(true);
			// remove me from the Finalization queue 
			// since the resources have alreay been manually released
			System.GC.SuppressFinalize(this);
			#endregion
		}
		// Finalization is used for making sure unmanaged resources are handled correctly,
		// IDisposable is used to provide deterministic destruction of a Object 
		// along with the conventions for doing so.
		protected override void Dispose(bool disposing)
		{
			// Drops the model references, disposes the base, then disposes each pooled shot; the
			// shot loop relies on SetFire having created Fire.
			if (disposing)
			{
				for (int n = 0; n < modelType.Length; n++)
				{
					if (modelType[n] != null)
					{
						modelType[n] = null;
					}
				}
				modelType = null;
				base.Dispose();

				for (int NumTipo = 0; NumTipo < FireMaxType; NumTipo++)
				{
					for (int NumOggetto = 0; NumOggetto < FireMaxShots; NumOggetto++)
					{
						if (Fire[NumTipo, NumOggetto] != null)
						{
							Fire[NumTipo, NumOggetto].Dispose();
						}
					}
				}
			}
		}
		#endregion

		#region Other Methods

		/// <summary>
		/// The control model is hidden and attached at the given offset; Reset requires this to
		/// have been called first.
		/// </summary>
		public void SetCollisionObject(BaseModel model, Vector3 offset)
		{
			objControl = model;
			objControl.Visible = false;
			LinkToDummy(objControl, offset);
		}

		public BehaviourState GetState()
		{
			return ObjControlState;
		}
		#endregion

		#region Fire Setup
		public void SetFire(Game game, ContentManager content_manager, GraphicsDevice graphicsDevice,
							string assetNameFireType1, string assetNameFireType2, string assetNameFireType3, int max_shots,
							BoundingSphereRenderer boundingSphereRenderer, BoundingBoxRenderer boundingBoxRenderer)
		{
			// Each of the three types gets max_shots slots, all created inactive with State 0.
			FireMaxShots = max_shots;
			Fire = new BaseModel[FireMaxType, FireMaxShots];

			for (int n = 0; n < FireMaxShots; n++)
			{
				Fire[0, n] = new BaseModel(game, content_manager, assetNameFireType1, boundingSphereRenderer, boundingBoxRenderer, null);
				Fire[0, n].Active = false;
				Fire[0, n].State = 0;
				Fire[0, n].CollisionType = CollisionType.BoundingSphere;
			}
			for (int n = 0; n < FireMaxShots; n++)
			{
				Fire[1, n] = new BaseModel(game, content_manager, assetNameFireType2, boundingSphereRenderer, boundingBoxRenderer, null);
				Fire[1, n].Active = false;
				Fire[1, n].State = 0;
				Fire[1, n].CollisionType = CollisionType.BoundingSphere;
			}
			for (int n = 0; n < FireMaxShots; n++)
			{
				Fire[2, n] = new BaseModel(game, content_manager, assetNameFireType3, boundingSphereRenderer, boundingBoxRenderer, null);
				Fire[2, n].Active = false;
				Fire[2, n].State = 0;
				Fire[2, n].CollisionType = CollisionType.BoundingSphere;
			}

			fireType = FireType.PowerGun;
		}

		public void FireSetUp(	FireType type, double frequency, float velocity, 
								float bounding_radius_adjust, float offset, float scaling, float spin_vel, int hit_power)
		{
			fireFrequency = frequency;
			fireVelocity = velocity;
			fireOffset = offset;
			fireScalingFactor = scaling;
			fireSpinVel = spin_vel;
			fireHitPower = hit_power;
			// When the type changes, or on the first call, the old type's shots are switched off.
			// Only the current row is ever updated or drawn, so live shots left in the old row
			// would freeze and come back when that type is chosen again.
			if (type != fireType || boundingRadiusAdjust == -1.0f)
			{
				for (int n = 0; n < FireMaxShots; n++)
				{
					Fire[(int)fireType, n].active = false;
					Fire[(int)fireType, n].State = 0;
				}

				fireType = type;
				FireSetBoundingSphereRadiusAdjust(bounding_radius_adjust);
			}
			boundingRadiusAdjust = bounding_radius_adjust;
		}

		public void FireShot()
		{
			press_fire = true;
		}

		public void FireReset()
		{
			press_fire = false;
			FireTimer = TimeSpan.Zero;
		}

		/// <summary>
		/// press_fire is not cleared here, so firing continues every interval until FireReset.
		/// Adding the interval to the leftover negative time keeps the average rate. For example, a
		/// 20 ms interval with 16 ms frames goes 0→-16 (fire)→4, -12 (fire)→8, -8 (fire)→12, -4
		/// (fire)→16, 0 (no shot), which gives four shots per 80 ms.
		/// </summary>
		public void UpdateFire(GameTime gameTime)
		{
			float elapsedTimeMscs = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			FireTimer -= gameTime.ElapsedGameTime;
			// If the time is zero then shooting is allowed...
			if (FireTimer < TimeSpan.Zero)			
			{
				if (press_fire == true)
				{
					FireTimer += TimeSpan.FromMilliseconds(fireFrequency);
					bool added = false;						// shot added true or false
					for (int n = 0; n < FireMaxShots; n++)
					{
						// Seek for an unactive object
						if ((Fire[(int)fireType, n].Active == false) && (Fire[(int)fireType, n].State == 0))
						{
							noise.X = 0;
							// Random.Next excludes its upper bound, so the vertical jitter is 1 to
							// 9 units.
							noise.Y = rnd.Next(1, 10);
							noise.Z = 0;
							// The speed is applied once per update rather than per second, so the
							// shot's real speed depends on frame rate.
							Fire[(int)fireType, n].Velocity = Vector3.Normalize(Vector3.Transform(Vector3.Forward, _rotation_matrix)) * fireVelocity;
							Fire[(int)fireType, n].Position = _position + Vector3.Normalize(Fire[(int)fireType, n].Velocity) * (fireOffset) + noise;

							// Parts for fireballs
							{
								if (fireSpinVel > 0.0f)
								{
									Fire[(int)fireType, n].RotationMatrix = Matrix.CreateRotationZ(fireSpin += fireSpinVel) * _rotation_matrix;
								}
								else
								{
									Fire[(int)fireType, n].RotationMatrix = _rotation_matrix;
								}
							}
							
							Fire[(int)fireType, n].Active = true;
							// Raising State from 0 marks the slot as taken together with Active.
							Fire[(int)fireType, n].State = Fire[(int)fireType, n].State + 1;

							Fire[(int)fireType, n].Scale = 1.0f;

							added = true;
						}
						// Stops after the first free slot, so each firing launches at most one
						// shot; if every slot is busy, no shot is fired.
						if (added == true)
						{
							break;
						}
					}
				}
			}
			//
			// Update the shots location
			for (int n = 0; n < FireMaxShots; n++)
			{
				if (Fire[(int)fireType, n].Active == true)
				{
					Fire[(int)fireType, n].Position += Fire[(int)fireType, n].Velocity;
					// Scaling, unlike movement, is scaled by elapsed milliseconds.
					if (fireScalingFactor > 0.0f)
						Fire[(int)fireType, n].Scale += fireScalingFactor * elapsedTimeMscs;

					// The range is measured from the character's current position, not from where
					// the shot was launched.
					if (Vector3.Distance(Fire[(int)fireType, n].Position, this.Position) > fireShotMaxDinstance)
					{
						Fire[(int)fireType, n].Active = false;
						Fire[(int)fireType, n].State = 0;
					}
				}
			}
		}

		/// <summary>
		/// Additive blending with read-only depth lets shots glow without hiding each other; the
		/// previous states are restored afterwards.
		/// </summary>
		public void DrawFire(float aspect_ratio, Matrix view, Matrix projection, GraphicsDevice graphicsDevice)
		{
			// Save the render states
			BlendState bsaveBlendState = graphicsDevice.BlendState;
			DepthStencilState dsaveDepthBufferState = graphicsDevice.DepthStencilState;

			graphicsDevice.BlendState = BlendState.Additive;
			graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

			// Draw the shot
			for (int n = 0; n < FireMaxShots; n++)
			{
				if (Fire[(int)fireType, n].Active == true)
				{
					Fire[(int)fireType, n].Draw(aspect_ratio, view, projection);
				}
			}
			// restore
			graphicsDevice.BlendState = bsaveBlendState;
			graphicsDevice.DepthStencilState = dsaveDepthBufferState;
		}

		/// <summary>
		/// Frees and returns only the first active shot that hits, so several hits need repeated
		/// calls; shot_collide is null when nothing hits.
		/// </summary>
		public bool FireCollisionTest(BaseModel model_test, ref BaseModel shot_collide)
		{
			int n = 0;
			for(n = 0; n < FireMaxShots; n++)
			{
				if (Fire[(int)fireType, n].Active == true)
				{
					if (fireCollisionTest.Check_BS_BS(Fire[(int)fireType, n], model_test))
					{
						Fire[(int)fireType, n].Active = false;
						Fire[(int)fireType, n].State = 0;
						shot_collide = Fire[(int)fireType, n];
						return true;
					}
				}
			}
			shot_collide = null;
			return false;
		}

		/// <summary>
		/// Relies on CollisionData.bCollisionDetected having been set by collision code elsewhere
		/// this frame.
		/// </summary>
		public void FireSetOffShotsCollided()
		{
			for (int n = 0; n < FireMaxShots; n++)
			{
				if (Fire[(int)fireType, n].Active == true)
				{
					if (Fire[(int)fireType, n].CollisionData.bCollisionDetected)
					{
						Fire[(int)fireType, n].Active = false;
						Fire[(int)fireType, n].State = 0;
					}
				}
			}
		}

		public void FireSetBoundingSphereRadiusAdjust(float factor)
		{
			for (int n = 0; n < FireMaxShots; n++)
			{
				Fire[(int)fireType, n].BoundingSphereRadiusAdjust = factor;
			}
		}

		public double FireFrequency
		{
			get {return fireFrequency;}
			set { fireFrequency = value; }
		}

		public float FireVelocity
		{
			get { return fireVelocity; }
			set { fireVelocity = value; }
		}

		public int FireHitPower
		{
			get { return fireHitPower; }
			// For example, 0 becomes 1 and 5000 becomes 1000.
			set { fireHitPower = (int)MathHelper.Clamp(value, 1.0f, 1000.0f); }
		}
		#endregion

		#region Properties

		public bool CollisionEnemy
		{
			get { return _collision_enemy; }
			set { _collision_enemy = value; }
		}
		/// <summary>
		/// Orbit Ray
		/// </summary>
		public float OrbitRay
		{
			get { return _orbit_ray; }
			set { _orbit_ray = value; }
		}

		/// <summary>
		/// Life
		/// </summary>
		public int Life
		{
			get { return life; }
			set { life = value; }
		}

		/// <summary>
		/// Bomb
		/// </summary>
		public int Bomb
		{
			get { return bomb; }
			set { bomb = value; }
		}

		/// <summary>
		/// Score
		/// </summary>
		public int Score
		{
			get { return score; }
			set { score = value; }
		}

		/// <summary>
		/// Bomb Recharger
		/// </summary>
		public int BombRecharger
		{
			get { return bombRecharger; }
			// When the counter reaches 10 and bombs are below 3, one bomb is granted and the
			// counter resets. With 3 bombs the counter keeps growing, so the next set after a bomb
			// is used grants one at once.
			set {
				bombRecharger = value;
				if ((bombRecharger >= BonusBombsForRecharge) && (bomb < maxBombs))
				{
					bomb++;
					bombRecharger = 0;
					changedBombs = true;
					soundBank.PlayCue("Jetboy_Get_Bomb");
				}
			}
		}

		/// <summary>
		/// Time Bonus
		/// </summary>
		public int TimeBonus
		{
			get { return timeBonusCounter; }
			set { timeBonusCounter = value; }
		}

		/// <summary>
		/// Multiplier
		/// </summary>
		public int Multiplier
		{
			get { return multiplier; }
			// Any assignment restarts the 5 s timer, even when the value is unchanged; only the
			// upper bound is enforced.
			set { 
				// The new value is kept up to the limit of 100.
				if(value < maxMultiply)
				{
					multiplier = value;
				}
				else
				{
					multiplier = maxMultiply;
				}
				timerMultiplier = TimeSpan.FromMilliseconds(MultiplierDurationMilliseconds);
			}
		}

		/// <summary>
		/// Invulnerability Milliseconds
		/// </summary>
		public double InvulnerabilityMilliseconds
		{
			get { return invulnerability.TotalMilliseconds; }
			set { invulnerability = TimeSpan.FromMilliseconds(value); }
		}

		/// <summary>
		/// Weapon Powerup
		/// </summary>
		public bool WeaponPowerup
		{
			get { return weaponPowerup; }
			set { weaponPowerup = value; }
		}
		/// <summary>
		/// Continue
		/// </summary>
		public int Continue
		{
			get { return numContinue; }
			set { numContinue = value; }
		}

		#endregion

		#region Handle Input
		public void UpdateMovement(GameTime gameTime)
		{
			float elapsedTimeMs = gameTime.ElapsedGameTime.Milliseconds;

			// if invulenerable...
			if (invulnerability.TotalMilliseconds > 0.0)
			{
				invulnerability -= gameTime.ElapsedGameTime;
			}
			else
			{
				invulnerability = TimeSpan.Zero;
			}

			// Each frame applies a fraction elapsed/motion_blend_amount of the pending angle, and
			// the remainder decays afterwards. With 16 ms frames and 200, an input of 180° applies
			// 14.4°, then 13.25°, and so on, which adds up to about 180° spread over many frames.
			angleX_blend = MathHelper.Lerp(angleX_blend, angleX, elapsedTimeMs / motion_blend_amount);
			angleY_blend = MathHelper.Lerp(angleY_blend, angleY, elapsedTimeMs / motion_blend_amount);

			angleX = angleX_blend;
			angleY = angleY_blend;

			// Rotations build up in the stored quaternion, so the orientation is relative to the
			// previous frame and not absolute.
			_quaternion *= Quaternion.CreateFromAxisAngle(new Vector3(0.0f, 0.0f, 1.0f), MathHelper.ToRadians(angleX));
			_quaternion *= Quaternion.CreateFromAxisAngle(new Vector3(1.0f, 0.0f, 0.0f), MathHelper.ToRadians(angleY));

			// The orbit is centred on the world origin, at OrbitRay along the rotated local Y
			// axis.
			Vector3 translate = Vector3.Transform(new Vector3(0.0f, _orbit_ray, 0.0f), Matrix.CreateFromQuaternion(_quaternion));

			_position = translate;

			// The -90° pitch is applied before the orbit orientation; UpdateFire derives the shot
			// direction from this matrix.
			_rotation_matrix = Matrix.CreateFromYawPitchRoll(0f, MathHelper.ToRadians(-90.0f), 0.0f);
			_rotation_matrix *= Matrix.CreateFromQuaternion(_quaternion);

			// Clears the input so each RotateAngle call is consumed once.
			angleX = 0.0f;
			angleY = 0.0f;
			press_move = false;
		}

		/// <summary>
		/// Builds an orthonormal basis from the direction O-P and the up hint U, with rows side,
		/// look and up. If O-P is parallel to U, the cross product is zero and normalising it
		/// yields NaN.
		/// </summary>
		private Matrix RotateToFace(Vector3 O, Vector3 P, Vector3 U)
		{
			Vector3 objectF = O - P;

			Vector3 objectS = Vector3.Cross(U, objectF);
			Vector3.Normalize(ref objectS, out objectS);

			Vector3 objectU = Vector3.Cross(objectS, U);
			Vector3.Normalize(ref objectU, out objectU);

			Vector3 objectL = Vector3.Cross(objectU, objectS);


			Matrix matrix = new Matrix(objectS.X, objectS.Y, objectS.Z, 0,
					 objectL.X, objectL.Y, objectL.Z, 0,
					 objectU.X, objectU.Y, objectU.Z, 0,
					 0, 0, 0, 1);
			return matrix;
		}
		#endregion

		#region Other

		/// <summary>
		/// Angles add up until the next UpdateMovement consumes them.
		/// </summary>
		public void RotateAngleX(float add_value)
		{
			press_move = true;
			angleX += add_value;
		}

		public void RotateAngleY(float add_value)
		{
			press_move = true;
			angleY += add_value;
		}

		public float MotionBlendAmount
		{
			get { return motion_blend_amount; }
			set { motion_blend_amount = value; }
		}

		public void Reset()
		{
			// objControl must have been set through SetCollisionObject.
			objControl.Position = new Vector3(1000.0f, 3000.0f, -150.0f);
			objControl.Velocity = Vector3.Zero;

			ObjControlVelocityAdd = Vector3.Zero;
			ObjControlState = BehaviourState.Walk;
		}

		/// <summary>
		/// For example, a multiplier of 3 drops to 2 after 5 s, then to 1 after 10 s, and stays at
		/// 1.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			// Timer of multiplay
			if (multiplier > 1)
			{
				timerMultiplier -= gameTime.ElapsedGameTime;
				if (timerMultiplier <= TimeSpan.Zero)
				{
					multiplier--;
					timerMultiplier = TimeSpan.FromMilliseconds(MultiplierDurationMilliseconds);
				}
			}
			
			// Reset variable
			changedScore = false;
			changedMultiplier = false;
			changedBombs = false;
			changedLives = false;
			changedPowerup = false;
		}

		/// <summary>
		/// Only the radius is used by UpdateMovement for placement.
		/// </summary>
		public void SetPlanetTarget(Vector3 planet_pos, float orbit_ray)
		{
			_planet_position = planet_pos;
			_orbit_ray = orbit_ray;
		}

		public int ModelTypeIndex
		{
			get { return modelTypeIndex; }
			set
			{
				// value must be a valid index into the asset names given to the constructor.
				_model = modelType[value];
				modelTypeIndex = value;
			}
		}
		#endregion
	}
	#endregion
	#endregion
	#endregion
}
