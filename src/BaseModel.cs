using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Particle3DSample;

namespace AvatarRailPanic
{
    public struct CollisionData
    {
        public const int MaxCollideMeshes = 64;
        public bool bCollisionDetected;              //Indicates whether collision is detected or not
        public Vector3 posBeforeCollide;             //Position of the object before the collision happened
        public Vector3 velBeforeCollide;           //Movement direction of the object before the collision happened
        public BaseModel LastobjCollide;              //The last colliding object
        public int[] LastobjCollideMeshIndex;         //The mesh of the last colliding object that caused the collision 
        public bool[] MeshCollide;                  //Specifies for each mesh of this model instance whether collision is occured or not

        /// <summary>
        /// Only the flag and the backed-up position and velocity are cleared, while the last
        /// colliding object and both arrays keep their contents.
        /// </summary>
        public void Reset()
        {
            bCollisionDetected = false;
            posBeforeCollide = Vector3.Zero;
            velBeforeCollide = Vector3.Zero;
        }
    }

    public class BaseModel
    {
        public Model _model;                        //The model
        protected Vector3 _position;                //Position
        public Vector3 _position_blend;            // for blending animation
        public Vector3 _velocity;                   //Velocity
        public Vector3 _velocity_rotation;              //Rotation Velocity
        protected string _contentPath;    
        protected string _assetName;      
        public float rotationX;                     //Rotation around the x-axis
        public float rotationY;                     //Rotation around the y-axis
        public float rotationZ;                     //Rotation around the z-axis
        protected float _scale;                     //Size
        private bool _animation;                  //Specifies whether the model is animated or not
        private BoundingBox[] _boundingbox;    
        private BoundingBox[] _boundingbox_absolute;    
        private BoundingSphere[] _boundingsphere; 
        private float _boundingSphereRadiusAdjust;
        private BoundingSphereRenderer _boundingSphereRenderer;
        private BoundingBoxRenderer _boundingCube;
        private BoundingFrustum _bfBoundingFrustum;
        protected bool _draw_bounding;              //If true, bounding sphere / bounding box will be drawn
        protected CollisionData _collisiondata;     //Contains all necessary information if this model collides with another object
        public bool visible;                        //Specifies whether this model instance is visible or not
        public bool active;                         //Specifies whether the instance of this model is active or not 
        protected BaseModel _dummy_object;              //for linking, some model is composed by several mesh files. At least one is the real model, others work as dummy, so it can be controlled by the main model.
        protected Vector3 _dummy_pos_offset;
        protected CollisionType _collision_type;          // to store collision type
        protected BaseMesh[] _mesh;
        protected GraphicsDevice _graphics_device; 
        public Matrix _rotation_matrix;
        public Quaternion _quaternion;
        public int _state;
        public float alpha;
        public TimeSpan timer;
        public Matrix[] transforms; // bone transform

        public string GetAssetName() { return _assetName; }
        //Default constructor
        public BaseModel() { }

        private BoundingSphere sphere;
        public ClassAnim Animation;            // for blending animation

        //Constructor
        public BaseModel(Game game, ContentManager contentManager, string assetName, BoundingSphereRenderer bs, BoundingBoxRenderer bc, string none_param)
        {
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            _graphics_device = graphicsService.GraphicsDevice;

            _contentPath = @"Models\";
            _assetName = assetName;
            _model = contentManager.Load<Model>(_contentPath + assetName);

            //Initialize default data
            _velocity = Vector3.Zero;
            _velocity_rotation = Vector3.Zero;
            _draw_bounding = false;
            _collisiondata.Reset();
            visible = true;
            _dummy_object = null;
            _collision_type = CollisionType.BoundingSphere;
            _scale = 1f;
            rotationX = rotationY = rotationZ = 0f;
            active = true;
            _rotation_matrix = Matrix.Identity;
            _quaternion = Quaternion.Identity;
            alpha = 1f;
            timer = TimeSpan.Zero;
     
            // A non-null Tag on the loaded model is the only signal taken to mean the model
            // carries animation data, so any content processor that fills Tag turns animation on.
            if (_model.Tag == null)
                _animation = false;
            else _animation = true;

            if (_animation)
            {
                //Initialize animation
                Animation = new ClassAnim(game, _model);
            }

            int i;

            _boundingbox = new BoundingBox[_model.Meshes.Count];
            _boundingbox_absolute = new BoundingBox[_model.Meshes.Count];
            // The box arrays must exist before this call, because it fills both the relative and
            // the absolute box for every mesh.
            CreateBoundingBoxFromModel();

            _boundingsphere = new BoundingSphere[_model.Meshes.Count];
            _boundingSphereRadiusAdjust = 1.0f;
            _boundingSphereRenderer = bs;
            _boundingCube = bc;

            //Initialize Mesh configuration data for each mesh
            _mesh = new BaseMesh[_model.Meshes.Count];
            // BaseMesh is filled field by field in place, which only works because the array
            // elements are value types and not null references.
            for (i = 0; i < _model.Meshes.Count; i++)
            {
                _mesh[i].Velocity = new Vector3(0f, 0f, 0f);
                _mesh[i].Position = new Vector3(0f, 0f, 0f);
                _mesh[i].Active = true;
                _mesh[i].Visible = true;
                _mesh[i].Name = _model.Meshes[i].Name;
                _mesh[i].Scale = 1f;
                _mesh[i].Rotation = Vector3.Zero;
                _mesh[i].RotationVelocity = Vector3.Zero;
                _mesh[i].Alpha = 1f;
                _mesh[i].Transform = Matrix.Identity;     
            }

            // The collision mesh index list has a fixed length of MaxCollideMeshes, independent of
            // this model's mesh count, and -1 marks an unused slot.
            _collisiondata.LastobjCollideMeshIndex = new int[CollisionData.MaxCollideMeshes];
            for (i = 0; i < _collisiondata.LastobjCollideMeshIndex.Length; i++)
            {
                //Initialize all collidimg meshs with -1 (invalid)
                _collisiondata.LastobjCollideMeshIndex[i] = -1; 
            }

            //Initialize all mesh to have no collision
            _collisiondata.MeshCollide = new bool[_model.Meshes.Count];

            // create bone transform
            transforms = new Matrix[_model.Bones.Count];
            // Bone transforms are copied once here from the rest pose, and Draw and DrawMesh reuse
            // them every frame.
            _model.CopyAbsoluteBoneTransformsTo(transforms);
        }

 
        /// <summary>
        /// After disposal, the model, mesh and bounds arrays are null, and any further Update or
        /// Draw throws NullReferenceException.
        /// </summary>
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _model = null;
                _mesh = null;
                _assetName = null;
                _boundingsphere = null;
                _boundingbox = null;
                _collisiondata.LastobjCollideMeshIndex = null;
                _collisiondata.MeshCollide = null;
                transforms = null;
            }
        }



        private void Load(ContentManager contentManager, string assetName)
        {
            _model = contentManager.Load<Model>(_contentPath + assetName);
        }

        ////////////////////////////
        public Vector3 Position { get { return _position; } set { _position = value; } }
        public Vector3 Velocity { get { return _velocity; } set { _velocity = value; } }
        public Matrix RotationMatrix { get { return _rotation_matrix; } set { _rotation_matrix = value; } }

        public bool DrawBounding { get { return _draw_bounding; } set { _draw_bounding = value; } }
        public float Scale { get { return _scale; } set { _scale = value; } }
        public CollisionType CollisionType { get { return _collision_type; } set { _collision_type = value; } }

        public bool Animated() { return _animation; }

        //Returns the model
        public Model GetModel() { return _model; }
        public BaseMesh[] Meshes { get { return _mesh; } set { _mesh = value; } }

        //Returns the bounding spheres of all meshes
        public BoundingSphere[] GetBoundingSphere() { return _boundingsphere; }
        //Returns the bounding boxes of all meshes
        public BoundingBox[] GetBoundingBox() { return _boundingbox; }
        //Returns the bounding sphere of the specified mesh
        public BoundingSphere GetBoundingSphere(int index) { return _boundingsphere[index]; }
        //Returns the bounding box of the specified mesh
        public BoundingBox GetBoundingBox(int index) { return _boundingbox[index]; }

        protected void ModifyBoundingBox(int index, BoundingBox bb) { _boundingbox_absolute[index] = bb; }

        public bool Active { get { return active; } set { active = value; } }
        public int State { get { return _state; } set { _state = value; } }
        /// <summary>
        /// CollisionData is a struct, so the getter returns a copy, and changing its plain fields
        /// does not affect this model. Its arrays are still shared with the model.
        /// </summary>
        public CollisionData CollisionData { get { return _collisiondata; } set { _collisiondata = value; } }
        public bool CollisionDetected { get { return _collisiondata.bCollisionDetected; } set { _collisiondata.bCollisionDetected = value; } }
        public BaseModel CollisionObject { get { return _collisiondata.LastobjCollide; } set { _collisiondata.LastobjCollide = value; } }
        public Vector3 CollisionBackupPosition { get { return _collisiondata.posBeforeCollide; } set { _collisiondata.posBeforeCollide = value; } }
        public Vector3 CollisionBackupVelocity { get { return _collisiondata.velBeforeCollide; } set { _collisiondata.velBeforeCollide = value; } }
        public int[] CollisionMeshIndex { get { return _collisiondata.LastobjCollideMeshIndex; } set { _collisiondata.LastobjCollideMeshIndex = value; } }

        //Backup the current position and velocity 
        public void CollisionDataBackup() { _collisiondata.posBeforeCollide =  _position; _collisiondata.velBeforeCollide = _velocity; }

        //returns the visibility status of this model instance
        public bool Visible { get { return visible; } set { visible = value; } }

        /// <summary>
        /// The search is linear and returns the first mesh with a matching name, or -1 when none
        /// matches.
        /// </summary>
        public int GetMeshIndex(string mesh_name)
        {
            for (int i = 0; i < _model.Meshes.Count; i++)
            {
                if (_model.Meshes[i].Name == mesh_name) return i;
            }
            return (-1);
        }

        //Sets Velocity on a specific mesh for this model instance
        public void SetMeshVelocity(string mesh_name, Vector3 vel)
        {
            // An unknown name gives -1, and indexing with it throws IndexOutOfRangeException.
            int idx = GetMeshIndex(mesh_name);
            _mesh[idx].Velocity = vel;
        }

        //Sets velocity of the specified mesh for this model instance
        public void SetMeshVelocity(int mesh_index, Vector3 vel) { _mesh[mesh_index].Velocity = vel; }

        //Returns the velocity of the specified mesh
        public Vector3 GetMeshVelocity(int mesh_index) { return _mesh[mesh_index].Velocity; }

        //Returns the position of the specified mesh
        public Vector3 GetMeshPosition(int mesh_index) { return _mesh[mesh_index].Position; }

        //Returns the name of the specified mesh
        public string GetMeshName(int mesh_index) { return _mesh[mesh_index].Name; }

        //Sets the visibility of a mesh which is in the model of this model instance
        public void SetMeshVisible(string mesh_name, bool visible)
        {
            // An unknown name gives -1, and indexing with it throws IndexOutOfRangeException.
            int idx = GetMeshIndex(mesh_name);
            _mesh[idx].Visible = visible;
        }

        //Sets the visibility of the specified mesh
        public void SetMeshVisible(int mesh_index, bool visible) { _mesh[mesh_index].Visible = visible; }

        //Returns the visibility of the specified mesh
        public bool GetMeshVisible(int mesh_index) { return _mesh[mesh_index].Visible; }

        //Sets the activity of the specified mesh
        public void SetMeshActive(int mesh_index, bool visible) { _mesh[mesh_index].Active = visible; }

        //Returns the activity of the specified mesh
        public bool GetMeshActive(int mesh_index) { return _mesh[mesh_index].Active; }

        //Returns the absolute position in world of the specified bone
        public Vector3 GetAbsoluteBonePosition(string bone_name)
        {
            if (!_animation) { return Vector3.Zero; }

            return Vector3.Zero;
            
        }

        //Returns the absolute position in world of the specified mesh
        public Vector3 GetAbsoluteMeshPosition(string mesh_name)
        {
            if (!_animation) { return Vector3.Zero; }

            return Vector3.Zero;
        }


        //Sets the BasicEffect property to the model that has been loaded by this instance
        public void SetMaterialBasicEffect(ContentManager contentManager, GraphicsDevice graphicsDevice)
        {
            foreach (ModelMesh mesh in _model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = new BasicEffect(graphicsDevice);
                }
            }             
        }

        //Gets/sets the BoundingSphereRadiusAdjust parameter that is used to adjust the bounding sphere.
        public float BoundingSphereRadiusAdjust
        { 
            get { return _boundingSphereRadiusAdjust; }
            // The value is clamped to the range 0.1 to 1000, so 0 becomes 0.1 and 5000 becomes
            // 1000.
            set 
            {
                _boundingSphereRadiusAdjust = value;
                _boundingSphereRadiusAdjust = MathHelper.Clamp(_boundingSphereRadiusAdjust, 0.1f, 1000.0f);
            }
        }

 
        //overall update
        public void Update()
        {
            // The offset grows by Velocity once per call, so the speed is in units per Update call
            // and does not depend on elapsed time.
            for (int i = 0; i < _model.Meshes.Count; i++)
            {
                //Check whether we need to move the mesh or not
                if ((_mesh[i].Visible == true) && (_mesh[i].Velocity.Length() > 0.0f))
                {
                    //Move the mesh
                    _mesh[i].Position += _mesh[i].Velocity;
                }
            }
        }

        // chage Bounding to absolute positioning
        public void UpdateBounding(ref Matrix w, int mesh_index)
        {           
            // When CollisionType is None, the stored sphere keeps its last value and is not
            // refreshed.
            if (this.CollisionType == CollisionType.None) return;
            // The sphere is still updated for a mesh that is either active or visible. Only a mesh
            // that is both inactive and invisible is skipped.
            if (!_mesh[mesh_index].Active && !_mesh[mesh_index].Visible) return;

            // The shared sphere field is overwritten on every call, and the result is copied into
            // the per-mesh array below.
            sphere.Center = Vector3.Transform(_model.Meshes[mesh_index].BoundingSphere.Center, w);

            float radius;
            // The radius is measured by transforming a point on the sphere's surface along X, so
            // the world scale is included. For example, local radius 2 at scale 3 gives 6, and
            // with an adjust of 0.5 the result is 3. With scaling that differs per axis, only the
            // X direction counts.
            Vector3 a = Vector3.Transform(_model.Meshes[mesh_index].BoundingSphere.Center + Vector3.UnitX * _model.Meshes[mesh_index].BoundingSphere.Radius, w);
            radius = (a - sphere.Center).Length();
            sphere.Radius = radius * _boundingSphereRadiusAdjust;
            _boundingsphere[mesh_index] = sphere;
        }

        // Positive & Negative values for Bounding Box Min & Max
        private void CreateBoundingBoxFromModel()
        {
            // The parts' vertices are in mesh-local space, so the parent bone transform is needed
            // to place the box in model space.
            Matrix[] boneTransforms = new Matrix[_model.Bones.Count];            
            _model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            for (int j = 0; j < _model.Meshes.Count; j++)
            {                
                // The names are reversed on purpose: v_min starts at the lowest float and collects
                // the largest coordinate, and v_max collects the smallest. The swap is undone when
                // the box is built below.
                Vector3 v_min = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                Vector3 v_max = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                ModelMesh mesh = _model.Meshes[j];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // The byte array covers exactly NumVertices vertices of this part's stride,
                    // read from the part's first vertex in the vertex buffer.
                    int vertexStride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    int numberOfVertices = part.NumVertices;
                    byte[] vertexData = new byte[vertexStride * numberOfVertices];

                    // A part with no vertices is skipped. If no part has any vertices, the box
                    // keeps the extreme float start values.
                    if (vertexData.Length > 0)
                    {
                        part.VertexBuffer.GetData(part.VertexOffset * vertexStride, vertexData, 0, vertexData.Length, 1);

                        for (int k = 0; k < vertexData.Length; k += vertexStride)
                        {  // Positive & Negative                              
                            // This assumes the position is three floats at offset 0 of each
                            // vertex. Any other vertex layout gives meaningless bounds.
                            float x = BitConverter.ToSingle(vertexData, k);
                            float y = BitConverter.ToSingle(vertexData, k + sizeof(float));
                            float z = BitConverter.ToSingle(vertexData, k + sizeof(float) * 2);
                            if (x < v_max.X) v_max.X = x;
                            if (x > v_min.X) v_min.X = x;
                            if (y < v_max.Y) v_max.Y = y;
                            if (y > v_min.Y) v_min.Y = y;
                            if (z < v_max.Z) v_max.Z = z;
                            if (z > v_min.Z) v_min.Z = z;
                        }
                    }
                }

                Matrix meshTransform = boneTransforms[mesh.ParentBone.Index];
                BoundingBox bb = new BoundingBox(v_max, v_min);
                // Min and Max are taken back from the swapped variables here, so bb.Min comes from
                // the smallest coordinates and bb.Max from the largest.
                bb.Max = Vector3.Transform(v_min, meshTransform);
                bb.Min = Vector3.Transform(v_max, meshTransform);
                _boundingbox[ j] = bb;
                // The absolute box starts equal to the relative one, and only ModifyBoundingBox
                // changes it later.
                _boundingbox_absolute[ j] = bb;
            }
        }

        /// <summary>
        /// Only the reference and the offset are stored here, and nothing in this class applies
        /// them.
        /// </summary>
        public void LinkToDummy(BaseModel dummy_object, Vector3 dummy_pos_offset)
        {
            _dummy_object = dummy_object;
            _dummy_pos_offset = dummy_pos_offset;
        }


        //*********************************
        //   DRAW FUNCTIONS              
        //*********************************

        public virtual void Draw( float aspectratio, Matrix view, Matrix projection)
        {
            Matrix w;
            for (int i = 0; i < _model.Meshes.Count; i++)
            {
                // update world matrix
                w = (transforms[_model.Meshes[i].ParentBone.Index] * _rotation_matrix) *
                             Matrix.CreateScale(_scale) * Matrix.CreateTranslation(_position);

                //Check whether the mesh has moved or not
                if (_mesh[i].Position.Length() > 0.0f)
                {
                    //Move the mesh
                    w *= Matrix.CreateTranslation(_mesh[i].Position);
                }

                // The bounds are refreshed even when the model is hidden, so collision spheres
                // keep following the model.
                UpdateBounding(ref w, i);

                if (visible == true)
                {
                    //Define new updated effect
                    foreach (Effect currentEffect in _model.Meshes[i].Effects)
                    {
                        // Only BasicEffect instances get the matrices and alpha, and any other
                        // effect type keeps its previous settings.
                        if (currentEffect is BasicEffect)
                        {
                            BasicEffect effect = (BasicEffect)currentEffect;
                            effect.View = view;
                            effect.Projection = projection;
                            effect.World = w;
                            // The model-wide alpha is written into the shared effect objects, so
                            // it stays on them for later draws.
                            effect.Alpha = alpha;
                        }
                    }

                    //Draw the mesh
                    if (_mesh[i].Visible) _model.Meshes[i].Draw();
                }
            }
        }

        public void DrawBoundingBoxBoundingSphere(ModelMesh mesh, Matrix view, Matrix projection, int i)
        {
            // Drawing needs DrawBounding to be on, the model to be visible, and mesh i to be
            // active.
            if (!_draw_bounding) return;
            if (!Visible) return;
            if (!_mesh[i].Active) return;

            // This local sphere hides the field of the same name, so the stored collision sphere
            // is not overwritten here.
            BoundingSphere sphere;
          
            Color color = Color.Red;
            if (this.CollisionType == CollisionType.BoundingSphere)
            {
                _boundingSphereRenderer.Draw(_boundingsphere[i], color, view, projection);
            }

            if (this.CollisionType == CollisionType.BoundingBox)
            {
                // display max and min
                sphere.Center = _boundingbox[i].Max;
                // For a box, small fixed-radius spheres mark the Max corner in gold and the Min
                // corner in green before the box itself is drawn.
                sphere.Radius = 5.0f;
                color = Color.Gold;
                _boundingSphereRenderer.Draw(sphere, color, view, projection);

                sphere.Center = _boundingbox[i].Min;
                sphere.Radius = 5.0f;
                color = Color.Green;
                _boundingSphereRenderer.Draw(sphere, color, view, projection);       

                _boundingCube.View = view;
                _boundingCube.Projection = projection;

                _boundingCube.Set(_boundingbox[i]);
                _boundingCube.Draw();
            }
        }

        // overloading draw mesh
        public void DrawMesh(float aspectratio, Matrix view, Matrix projection, int mesh_index, Vector3 emissive_color, float alpha)
        {
            // Unlike Draw, this overload returns before updating bounds when the mesh is hidden,
            // and it ignores the model's visible flag.
            if (!_mesh[mesh_index].Visible) return ;
            ModelMesh mesh = _model.Meshes[mesh_index];
            // update world matrix
            Matrix w = (transforms[mesh.ParentBone.Index] * _rotation_matrix) *
                              Matrix.CreateScale(_scale) * Matrix.CreateTranslation(_position);

            //Check whether the mesh has moved or not
            if (_mesh[mesh_index].Position.Length() > 0.0f)
            {
                //Move the mesh
                w *= Matrix.CreateTranslation(_mesh[mesh_index].Position);
            }

            UpdateBounding(ref w, mesh_index);

            //Define new updated effect
            foreach (Effect currentEffect in mesh.Effects)
            {
                if (currentEffect is BasicEffect)
                {
                    BasicEffect effect = (BasicEffect)currentEffect;
                    effect.View = view;
                    effect.Projection = projection;
                    effect.World = w;
                    // The alpha parameter hides the alpha field, so this call uses the value
                    // passed in and not the model-wide one.
                    effect.Alpha = alpha;
                    // The emissive color stays on the shared effect, so a later Draw without this
                    // overload keeps showing it.
                    effect.EmissiveColor = emissive_color;
                }
            }

            //Draw the mesh
            mesh.Draw();
        }

        // Animation state used for blending
        public class ClassAnim
        {
            public string currAnimationName;
            public string prevAnimationName;
            public float blendFactor;
            public int blendState;
            public bool blending;
            public float blendFactorInc;

            public ClassAnim(Game game, Model model)
            {
                currAnimationName = "curr";
                prevAnimationName = "prev";
                blendFactor = 0f;
                blendFactorInc = 0.05f;
                // blendFactor starts at 0 and rises by blendFactorInc, so it takes 20 steps of
                // 0.05 to reach 1.
                blendState = 2;
                blending = false;
            }

            public void AddController(Game game, string name) { }

            public void RunController(string name) { }

            public void RunController(string name, float speed_factor) { }
        }
    }

}
