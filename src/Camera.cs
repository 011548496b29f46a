/*
 * Computes a view and projection matrix each frame from one of several camera types, optionally
 * starting from named presets. Add stores presets in a list, and Set copies one into the active
 * parameters. Update then works out position, target, up vector and clip planes for the current
 * Type, eases the displayed position toward the computed one, and builds the matrices that GetView
 * and GetProjection return until the next Update. FirstPerson, ThirdPerson, Target, FollowX,
 * FollowXY and Orbit all read TargetObject, so it must be set before Update runs for them, and
 * RotationMatrix drives FirstPerson, ThirdPerson and Orbit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarRailPanic
{
	public class Camera
	{
		/// <summary>
		/// Named presets filled by Add and searched by Set; a name may appear more than once, and
		/// Set takes the first match.
		/// </summary>
		List<CameraParams> listCamera = new List<CameraParams>();

		#region Variables

		private Viewport viewport; private Matrix rotation_matrix;
		/// <summary>
		/// position is where the current type puts the camera this frame; positionBlend is the
		/// eased position actually used for the view and returned by Position; position_prev keeps
		/// FollowXY's position before its rotation about the target.
		/// </summary>
		private Vector3 targetHeadOffset, position, positionBlend, position_prev, target, target_offset, position_offset;
		private Vector3 transformedReference, reference, thirdPersonReference;
		private BaseModel targetObject;

		private float fieldOfView, aspectRatio, nearClip, farClip;

		private CameraType type;
		/// <summary>
		/// Active preset; CameraParams is a value type, so edits through Position or FieldOfView
		/// change this copy and not the entry stored in listCamera.
		/// </summary>
		private CameraParams currentParams;

		private Vector3 vectorUp;
		private float motion_blend_amount;
		private bool motion_blend;
		private float orbit_distance;
		private float revolve_angle_x;

		private Matrix view, projection;

		#endregion

		public Camera() { }

		/// <summary>
		/// Starts as a first-person camera at the origin with a π/4 field of view and a 1 to 100000
		/// clip range; the blend starts at the position, so the first frame shows no easing.
		/// </summary>
		public Camera(Viewport v)
		{
			viewport = v;

			targetHeadOffset = new Vector3(0.0f, 200.0f, -100.0f);
			reference = new Vector3(0.0f, 0.0f, 10.0f);
			thirdPersonReference = new Vector3(0.0f, 500.0f, -2000.0f);
			type = CameraType.FirstPerson;
			target_offset = new Vector3(0.0f, 0.0f, 0.0f);
			position_offset = new Vector3(0.0f, 0.0f, 0.0f);
			revolve_angle_x = 90.0f;

			currentParams.Position = position = new Vector3(0.0f, 0.0f, 0.0f);
			currentParams.Target = target = Vector3.Zero;

			currentParams.ViewAngle = fieldOfView = MathHelper.PiOver4;
			currentParams.NearClip = nearClip = 1.0f; currentParams.FarClip = farClip = 100000.0f;
			motion_blend_amount = 0.1f;
			positionBlend = position;
			motion_blend = true;
			quaternion = Quaternion.Identity;
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empties and drops the preset list; after this, Add, Set and any Update in Static mode
		/// would read a null list, so they must not be called.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (listCamera != null)
				{
					listCamera.Clear();
					listCamera = null;
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reading returns the eased position, not the one just written, so a read straight after a
		/// write gives the old value until Update or ResetBlend runs. Writing also stores into the
		/// active preset copy, which Static, Target and the Follow types reload every frame.
		/// </summary>
		public Vector3 Position
		{
			get { return positionBlend; }
			set { position = value; currentParams.Position = value; }
		}

		public void SetPositionBlend(Vector3 position_blend)
		{
			positionBlend = position_blend;
		}

		public Vector3 FirstPersonHeadOffset
		{
			get { return targetHeadOffset; }
			set { targetHeadOffset = value;	}
		}

		public Vector3 ThirdPersonReference
		{
			get { return thirdPersonReference; }
			set { thirdPersonReference = value; }
		}

		public BaseModel TargetObject
		{
			get { return targetObject; }
			set { targetObject = value; }
		}

		public CameraType Type
		{
			get { return type; }
			set { type = value; }
		}

		public Vector3 TargetOffset
		{
			get { return target_offset; }
			set { target_offset = value; }
		}

		public Vector3 PositionOffset
		{
			get { return position_offset; }
			set { position_offset = value; }
		}

		public float RevolveAngle
		{
			get { return revolve_angle_x; }
			set { revolve_angle_x = value; }
		}

		public Matrix RotationMatrix
		{
			get { return rotation_matrix; }
			set { rotation_matrix = value; }
		}

		public float MotionBlendAmount
		{
			get { return motion_blend_amount; }
			set { motion_blend_amount = value; }
		}

		public float OrbitDistance
		{
			get { return orbit_distance; }
			set { orbit_distance = value; }
		}

		public Vector3 Up
		{
			get { return vectorUp; }
		}

		#endregion

		#region Get Methods

		public Matrix GetView()
		{
			return view;
		}

		public Matrix GetProjection()
		{
			return projection;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Snaps the eased position onto the computed one, so the next view starts there with no
		/// easing.
		/// </summary>
		public void ResetBlend()
		{
			positionBlend = position;
		}

		public bool MotionBlend
		{
			get { return motion_blend; }
			set { motion_blend = value;	}
		}

		public float FieldOfView
		{
			get{ return fieldOfView; }
			// Kept within 0..π radians, and in currentParams, which the non-follow types reload
			// every frame.
			set{ fieldOfView = currentParams.ViewAngle = MathHelper.Clamp(value, 0.0f, MathHelper.Pi); }
		}

		#endregion

		#region Update

		public void Update(GameTime gameTime)
		{
			aspectRatio = viewport.AspectRatio;

			// set current position, target and fov as set by clip if required
			if(type != CameraType.FirstPerson && type != CameraType.ThirdPerson &&
				type != CameraType.Orbit)
			{
				// Static, Target and the Follow types begin each frame from the active preset, so
				// values given through Set, Position or FieldOfView persist; FirstPerson,
				// ThirdPerson and Orbit compute their position from the target object instead.
				position = currentParams.Position;
				target = currentParams.Target;
				fieldOfView = currentParams.ViewAngle;
				nearClip = currentParams.NearClip;
				farClip = currentParams.FarClip;
			}

			float dist;
			// Milliseconds since the last frame, used as the blend step: the Lerp amount is
			// timeDiff / MotionBlendAmount capped at 1. With the default 0.1, a 16 ms frame gives
			// 160, capped to 1, so the camera lands on its position at once; an amount of 64 would
			// move it a quarter of the way per 16 ms frame.
			float timeDiff = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

			switch(type)
			{
				case CameraType.FirstPerson:
					vectorUp = Vector3.Up;

					// camera - consider the head offset and rotation
					Vector3 temp = Vector3.Transform(targetHeadOffset, rotation_matrix);
					// The head offset turns with the object's rotation, so with the default (0,
					// 200, -100) and an identity rotation the eye sits 200 units above and 100
					// behind the object's origin.
					position = targetObject.Position + temp;

					// Only the direction of the rotated (0, 0, 10) reference matters, since the
					// target is the eye position plus this vector.
					transformedReference = Vector3.Transform(reference,rotation_matrix);
					target = transformedReference + position;

					// These fixed clip planes replace any preset values while this type is active.
					nearClip = 5.0f; farClip = 20000.0f;
					break;

				case CameraType.ThirdPerson:
					vectorUp = Vector3.Up;

					// consider the reference offset and rotation
					transformedReference = Vector3.Transform(thirdPersonReference, rotation_matrix);

					// With the default reference and an identity rotation, the camera sits 500
					// above and 2000 behind the object and looks at its origin.
					position = transformedReference + targetObject.Position;
					target = targetObject.Position;

					nearClip = 5.0f; farClip = 20000.0f;
					break;

				case CameraType.Static:
					vectorUp = Vector3.Up;
					// With no presets there is nothing to aim at, so the view falls back to the
					// world origin; otherwise position and target stay as the preset gave them.
					if (listCamera.Count == 0)
					{
						target = Vector3.Zero;
					}
					break;

				case CameraType.Target:
					vectorUp = Vector3.Up;

					// The position stays at the preset's while the aim tracks the object every
					// frame.
					target = targetObject.Position;
					
					break;

				case CameraType.FollowX:
					vectorUp = Vector3.Up;

					// for a more maneageable way of controlling the offset, we control
					// the values using the position_offset and target_offset and then
					// finally add it onto the targetObject's position.
					position.X = targetObject.Position.X + position_offset.X;

					// Only X follows the object here; Y and Z still come from the preset reloaded
					// above, and dist is measured from that partly updated position to the offset
					// target.
					target = targetObject.Position + target_offset;
					dist = Vector3.Distance(position, target);

					// Puts the camera on a horizontal circle of radius dist around the object,
					// keeping Y. At the default 90 degrees cos is 0 and sin is 1, so the camera
					// lands at (object X, Y, object Z + dist); at 0 degrees it lands at (object X
					// + dist, Y, object Z).
					position = new Vector3(
						(float)Math.Cos((double)MathHelper.ToRadians(revolve_angle_x)) * dist + targetObject.Position.X,
						position.Y, 
						(float)Math.Sin((double)MathHelper.ToRadians(revolve_angle_x)) * dist + targetObject.Position.Z);
					break;

				case CameraType.FollowXY:
					vectorUp = Vector3.Up;

					// for a more maneageable way of controlling the offset, we control
					// the values using the position_offset and target_offset and then
					// finally add it onto the targetObject's position.
					position.X = targetObject.Position.X + position_offset.X;
					position.Y = targetObject.Position.Y + position_offset.Y;
					// Z comes from the preset rather than the object, so before the rotation below
					// the camera tracks the object in X and Y only.
					position.Z = currentParams.Position.Z + position_offset.Z;

					target = targetObject.Position+target_offset;
					// Stored before the rotation, so it holds the unrotated follow position.
					position_prev = position;

					// rotate on the y axis around target
					dist = Vector3.Distance(position, target);

					position = new Vector3(
						(float)Math.Cos((double)MathHelper.ToRadians(revolve_angle_x)) * dist + targetObject.Position.X,
						position.Y, 
						(float)Math.Sin((double)MathHelper.ToRadians(revolve_angle_x)) * dist + targetObject.Position.Z);
					break;

				case CameraType.Orbit:
					Vector3 orbitReference = Vector3.Zero;
					// The orbit starts as a point orbit_distance along +Z, is turned by the
					// rotation taken from RotationMatrix, and is then moved to the object; with an
					// identity rotation the camera sits at object + (0, 0, orbit_distance).
					Quaternion quat = Quaternion.CreateFromRotationMatrix(rotation_matrix);

					orbitReference.X = 0; orbitReference.Y = 0; orbitReference.Z = orbit_distance;
					position = orbitReference;
					
					position = Vector3.Transform(position, Matrix.CreateFromQuaternion(quat) 
						* Matrix.CreateTranslation(targetObject.Position));
					
					// The up vector turns with the same rotation, so the view rolls with the orbit
					// instead of staying world-up.
					vectorUp = Vector3.Up;
					vectorUp = Vector3.Transform(vectorUp,Matrix.CreateFromQuaternion(quat));

					target = targetObject.Position;
					break;
			}

			// camera - if motion blending is on then lerp between the position and
			// blend positions, going no further than the position
			if (motion_blend)
				positionBlend = Vector3.Lerp(positionBlend, position, MathHelper.Min(timeDiff / (motion_blend_amount), 1.0f));
			else
				positionBlend = position;

			// The view uses the eased position but the unblended target, so while easing the
			// camera catches up in place yet already aims at the new target.
			view = Matrix.CreateLookAt(positionBlend, target, vectorUp);
			
			// Orbit sets no clip planes or field of view, so it keeps those from the previous type
			// or preset.
			projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio,nearClip,farClip);
		}
		Quaternion quaternion;

		/// <summary>
		/// Appends a preset without checking the name; it does not affect the view until Set
		/// selects it.
		/// </summary>
		public void Add(string name, Vector3 position, Vector3 target, float view_angle, float clip_near, float clip_far)
		{
			CameraParams c;
			c.Name = name; c.Position = position; c.Target = target; c.ViewAngle = view_angle;
			c.NearClip = clip_near; c.FarClip = clip_far;

			listCamera.Add(c);
		}

		/// <summary>
		/// Searches by exact name; with no match it returns false and leaves the camera unchanged.
		/// A match is copied both into currentParams and into the working fields, so it shows even
		/// for FirstPerson, ThirdPerson and Orbit until their next Update overwrites position and
		/// target.
		/// </summary>
		public bool Set(string name)
		{
			bool done = false;
			for (int i = 0; i < listCamera.Count; i++)
			{
				if (listCamera[i].Name == name){
					done = true; currentParams = listCamera[i]; break;
				}
			}

			if (!done) return false;

			// set the camera's position, target, aspect ratio etc from those set in the scene file
			position = currentParams.Position;
			target = currentParams.Target;
			fieldOfView = currentParams.ViewAngle;
			nearClip = currentParams.NearClip;
			farClip = currentParams.FarClip;
			return true;
		}

		#endregion
		}
	}
