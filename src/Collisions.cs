/*
 * Tests pairs of game models for contact mesh by mesh, setting each mesh's bounding sphere or box
 * from one model against every mesh of the other; some methods also push the first model back or
 * change its velocity. Most pairwise methods follow one path: clear both CollisionDetected flags
 * and the LastobjCollideMeshIndex entries, loop over mesh pairs, and on each hit record the
 * partner model and mesh index on both models. They then call CollisionDataBackup on both and
 * return whether anything hit. The bounding arrays are read by mesh number, so each must hold at
 * least as many entries as its model has meshes. Ray tests against a triangle or a model's mesh
 * spheres are also offered.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarRailPanic
{
    /// <summary>
    /// Has no fields of its own, so every result is written onto the BaseModel arguments and one
    /// instance can serve any number of model pairs.
    /// </summary>
    class Collisions
    {
        /// <summary>
        /// Sphere-against-sphere test over every mesh pair, with a bounce applied to c1 only; c2's
        /// position and velocity are never changed.
        /// </summary>
        public bool CheckAndResponse(BaseModel c1, BaseModel c2)
        {
            Model model1;
            Model model2;
            model1 = c1.GetModel();
            model2 = c2.GetModel();

            BoundingSphere? c1BoundingSphere;
            BoundingSphere? c2BoundingSphere;
            BoundingSphere[] c1BoundingSphereArr;
            BoundingSphere[] c2BoundingSphereArr;

            c1BoundingSphereArr = c1.GetBoundingSphere();
            c2BoundingSphereArr = c2.GetBoundingSphere();

            c1.CollisionDetected = false;
            c2.CollisionDetected = false;

            // Holds the hit count minus one and is also the slot written in CollisionMeshIndex, so
            // the k-th hit pair lands in slot k on both models. For example, if c1 mesh 0 touches
            // c2 mesh 2 and then c1 mesh 1 touches c2 mesh 0, c1.CollisionMeshIndex starts [2, 0]
            // and c2.CollisionMeshIndex starts [0, 1]. If it stays at -1, nothing hit.
            int lastmeshnumber = -1;
            // Marks every entry as empty with -1 before the scan.
            for (int i = 0; i < c1.CollisionData.LastobjCollideMeshIndex.Length; i++) { c1.CollisionData.LastobjCollideMeshIndex[i] = -1; }
            for (int i = 0; i < c2.CollisionData.LastobjCollideMeshIndex.Length; i++) { c2.CollisionData.LastobjCollideMeshIndex[i] = -1; }

            for (int i = 0; i < model1.Meshes.Count; i++)
            {
                c1BoundingSphere = c1BoundingSphereArr[i];

                for (int j = 0; j < model2.Meshes.Count; j++)
                {
                    c2BoundingSphere = c2BoundingSphereArr[j];
                    if (c1BoundingSphere.Value.Intersects(c2BoundingSphere.Value))
                    {
                        
                        // The bounce moves c1 back by one velocity step and sends it the opposite
                        // way: at position (5,0,5) with velocity (1,0,-2), c1 ends at (4,0,7)
                        // moving at (-1,0,2).
                        c1.Position -= c1.Velocity;
                        c1.Velocity = -c1.Velocity;
                        
                        lastmeshnumber++;
                        c1.CollisionDetected = true;
                        c2.CollisionDetected = true;
                        // Each model is given the other as its partner, so either side can look up
                        // what it touched.
                        c1.CollisionObject = c2;
                        c1.CollisionMeshIndex[lastmeshnumber] = j;
                        c2.CollisionObject = c1;
                        c2.CollisionMeshIndex[lastmeshnumber] = i;
                    }
                }
            }

            // Runs on both models whether or not any pair hit.
            c1.CollisionDataBackup();
            c2.CollisionDataBackup();

            // True when at least one mesh pair intersected.
            if (lastmeshnumber >= 0) { return true; }
            return false;
        }

        /// <summary>
        /// Sets each of c1's mesh spheres against each of c2's mesh boxes, applying the same
        /// step-back-and-reverse response to c1 as CheckAndResponse.
        /// </summary>
        public bool CheckAndResponseFloorBS_BB(BaseModel c1, BaseModel c2)
        {
            Model model1;
            Model model2;
            model1 = c1.GetModel();
            model2 = c2.GetModel();

            BoundingSphere[] c1BoundingSphereArr;
            BoundingBox[] c2BoundingBoxArr;

            c1BoundingSphereArr = c1.GetBoundingSphere();
            c2BoundingBoxArr = c2.GetBoundingBox();

            c1.CollisionDetected = false;
            c2.CollisionDetected = false;

            BoundingSphere c1BoundingSphere;
            BoundingBox c2BoundingBox;

            int lastmeshnumber = -1;
            for (int i = 0; i < c1.CollisionData.LastobjCollideMeshIndex.Length; i++) { c1.CollisionData.LastobjCollideMeshIndex[i] = -1; }
            for (int i = 0; i < c2.CollisionData.LastobjCollideMeshIndex.Length; i++) { c2.CollisionData.LastobjCollideMeshIndex[i] = -1; }

            for (int i = 0; i < model1.Meshes.Count; i++)
            {
                c1BoundingSphere = c1BoundingSphereArr[i];

                for (int j = 0; j < model2.Meshes.Count; j++)
                {
                    c2BoundingBox = c2BoundingBoxArr[j];
                    if (c1BoundingSphere.Intersects(c2BoundingBox))
                    {
                        Vector3 tmpPosition;
                        Vector3 tmpVelocity;
                        bool bCollideBottom = false;

                        // The changes are made on local copies and written back to c1 in one
                        // assignment each.
                        tmpPosition = c1.Position;
                        tmpVelocity = c1.Velocity;
                        if (c2BoundingBox.Max.Y > c1BoundingSphere.Center.Y)
                        {
                            bCollideBottom = true;
                        }

                        bCollideBottom = true;
                        // With c1 at (2,3,4) and velocity (0,-1,0), a hit leaves it at (2,4,4)
                        // moving at (0,1,0).
                        if (bCollideBottom) tmpPosition.X -= c1.Velocity.X;
                        tmpPosition.Y -= c1.Velocity.Y;
                        tmpPosition.Z -= c1.Velocity.Z;
                        
                        if (bCollideBottom) tmpVelocity.X = -tmpVelocity.X;
                        tmpVelocity.Y = -tmpVelocity.Y;
                        tmpVelocity.Z = -tmpVelocity.Z;

                        c1.Position = tmpPosition;
                        c1.Velocity = tmpVelocity;
                        lastmeshnumber++;
                        c1.CollisionDetected = true;
                        c2.CollisionDetected = true;
                        c1.CollisionObject = c2;
                        c1.CollisionMeshIndex[lastmeshnumber] = j;
                        c2.CollisionObject = c1;
                        c2.CollisionMeshIndex[lastmeshnumber] = i;
                    }
                }
            }

            c1.CollisionDataBackup();
            c2.CollisionDataBackup();

            if (lastmeshnumber >= 0) { return true; }
            return false;
        }

        /// <summary>
        /// Box-against-box test made one step ahead: c1's boxes are moved by its velocity before
        /// testing. A hit only stops c1's X motion.
        /// </summary>
        public bool CheckAndResponseFloor(BaseModel c1, BaseModel c2)
        {
            Model model1;
            Model model2;
            model1 = c1.GetModel();
            model2 = c2.GetModel();

            BoundingBox[] c1BoundingBoxArr;
            BoundingBox[] c2BoundingBoxArr;

            c1BoundingBoxArr = c1.GetBoundingBox();
            c2BoundingBoxArr = c2.GetBoundingBox();

            c1.CollisionDetected = false;
            c2.CollisionDetected = false;

            BoundingBox c1BoundingBox;
            BoundingBox c2BoundingBox;

            int lastmeshnumber = -1;
            for (int i = 0; i < c1.CollisionData.LastobjCollideMeshIndex.Length; i++) { c1.CollisionData.LastobjCollideMeshIndex[i] = -1; }
            for (int i = 0; i < c2.CollisionData.LastobjCollideMeshIndex.Length; i++) { c2.CollisionData.LastobjCollideMeshIndex[i] = -1; }
            
            for (int i = 0; i < model1.Meshes.Count; i++)
            {
                c1BoundingBox = c1BoundingBoxArr[i];
                // BoundingBox is a struct, so this shift changes only the local copy, not c1's
                // stored box. A box from (0,0,0) to (1,1,1) with velocity (0.5,0,0) is tested as
                // (0.5,0,0) to (1.5,1,1).
                c1BoundingBox.Max = c1BoundingBox.Max + c1.Velocity;
                c1BoundingBox.Min = c1BoundingBox.Min + c1.Velocity;
                
                for (int j = 0; j < model2.Meshes.Count; j++)
                {
                    c2BoundingBox = c2BoundingBoxArr[j];
                    if (c1BoundingBox.Intersects(c2BoundingBox))
                    {
                        lastmeshnumber++;
                        c1.CollisionDetected = true;
                        c2.CollisionDetected = true;
                        c1.CollisionObject = c2;
                        c1.CollisionMeshIndex[lastmeshnumber] = j;
                        c2.CollisionObject = c1;
                        c2.CollisionMeshIndex[lastmeshnumber] = i;

                        // Keeps Y and Z and zeroes X, so (2,-1,3) becomes (0,-1,3). Later meshes
                        // of c1 in this same call are shifted by the velocity with X already
                        // cleared.
                        Vector3 tmpVelocity = new Vector3(0, c1.Velocity.Y, c1.Velocity.Z);
                        c1.Velocity  = tmpVelocity;
                    }
                }
            }

            c1.CollisionDataBackup();
            c2.CollisionDataBackup();

            if (lastmeshnumber >= 0) { return true; }
            return false;
        }

        /// <summary>
        /// Reports whether the sphere touches any of c2's mesh boxes and stops at the first one
        /// found. On a hit it records nothing on c2; it only clears c2's CollisionDetected flag.
        /// </summary>
        public bool CheckFloor(BoundingSphere c1BoundingSphere, BaseModel c2)
        {
            Model model2;
            model2 = c2.GetModel();

            BoundingBox[] c2BoundingBoxArr;
            c2BoundingBoxArr = c2.GetBoundingBox();

            c2.CollisionDetected = false;

            BoundingBox c2BoundingBox;
            
            for (int j = 0; j < model2.Meshes.Count; j++)
            {
                c2BoundingBox = c2BoundingBoxArr[j];
                if (c1BoundingSphere.Intersects(c2BoundingBox))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as the sphere overload, but tests an axis-aligned box against c2's mesh boxes.
        /// </summary>
        public bool CheckFloor(BoundingBox c1BoundingBox, BaseModel c2)
        {
            Model model2;
            model2 = c2.GetModel();
            
            BoundingBox[] c2BoundingBoxArr;
            c2BoundingBoxArr = c2.GetBoundingBox();

            c2.CollisionDetected = false;

            BoundingBox c2BoundingBox;
            
            for (int j = 0; j < model2.Meshes.Count; j++)
            {
                c2BoundingBox = c2BoundingBoxArr[j];
                if (c1BoundingBox.Intersects(c2BoundingBox))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same one-step-ahead box test as CheckAndResponseFloor, but stops at the first
        /// hit pair, always writes it to slot 0, and leaves c1's velocity unchanged.
        /// </summary>
        public bool CheckFloor(BaseModel c1, BaseModel c2)
        {
            Model model1;
            Model model2;
            model1 = c1.GetModel();
            model2 = c2.GetModel();

            BoundingBox[] c1BoundingBoxArr;
            BoundingBox[] c2BoundingBoxArr;

            c1BoundingBoxArr = c1.GetBoundingBox();
            c2BoundingBoxArr = c2.GetBoundingBox();

            c1.CollisionDetected = false;
            c2.CollisionDetected = false;

            BoundingBox c1BoundingBox;
            BoundingBox c2BoundingBox;

            for (int i = 0; i < model1.Meshes.Count; i++)
            {
                c1BoundingBox = c1BoundingBoxArr[i];
                c1BoundingBox.Max = c1BoundingBox.Max + c1.Velocity;
                c1BoundingBox.Min = c1BoundingBox.Min + c1.Velocity;

                for (int j = 0; j < model2.Meshes.Count; j++)
                {
                    c2BoundingBox = c2BoundingBoxArr[j];
                    if (c1BoundingBox.Intersects(c2BoundingBox))
                    {
                        c1.CollisionDetected = true;
                        c2.CollisionDetected = true;
                        c1.CollisionObject = c2;
                        c1.CollisionMeshIndex[0] = j;
                        c2.CollisionObject = c1;
                        c2.CollisionMeshIndex[0] = i;
                        // This return comes before the CollisionDataBackup calls below, so those
                        // calls run only when no pair hit.
                        return true;
                    }
                }
            }

            c1.CollisionDataBackup();
            c2.CollisionDataBackup();

            return false;
        }

        /// <summary>
        /// 衝突判定
        /// </summary>
        /// <param name="c1"></param>衝突判定するモデル
        /// <param name="c2"></param>衝突判定するモデル
        /// <returns></returns>衝突した場合はtrue しない場合はfalse
        public bool Check_BS_BS(BaseModel c1, BaseModel c2)
        {

            // Exits before any flag is reset, so an inactive model keeps whatever collision
            // results the previous call left on both models.
            if (!c1.active) return false;
            if (!c2.active) return false;
            
            bool bNowCheckOneLoop = false;

            Model model1;
            Model model2;
            model1 = c1.GetModel();
            model2 = c2.GetModel();

            BoundingSphere[] c1BoundingSphereArr;
            BoundingSphere[] c2BoundingSphereArr;
            
            c1BoundingSphereArr = c1.GetBoundingSphere();
            c2BoundingSphereArr = c2.GetBoundingSphere();

            c1.CollisionDetected = false;
            c2.CollisionDetected = false;

            BoundingSphere c1BoundingSphere;
            BoundingSphere c2BoundingSphere;

            int lastmeshnumber = -1;
            for (int i = 0; i < c2.CollisionData.LastobjCollideMeshIndex.Length; i++) { c1.CollisionData.LastobjCollideMeshIndex[i] = -1; }
            for (int i = 0; i < c2.CollisionData.LastobjCollideMeshIndex.Length; i++) { c2.CollisionData.LastobjCollideMeshIndex[i] = -1; }
            // After the scan, each MeshCollide entry that is true marks a mesh that touched
            // something during this call.
            for (int i = 0; i < c1.CollisionData.MeshCollide.Length; i++) { c1.CollisionData.MeshCollide[i] = false; }
            for (int i = 0; i < c2.CollisionData.MeshCollide.Length; i++) { c2.CollisionData.MeshCollide[i] = false; }
            
            for (int i = 0; i < model1.Meshes.Count; i++)
            {
                // Meshes that are switched off are skipped on both sides, so they can neither hit
                // nor be hit.
                if (c1.GetMeshActive(i))
                {
                    c1BoundingSphere = c1BoundingSphereArr[i];

                    for (int j = 0; j < model2.Meshes.Count; j++)
                    {
                        if (c2.GetMeshActive(j))
                        {
                            c2BoundingSphere = c2BoundingSphereArr[j];
                            if (c1BoundingSphere.Intersects(c2BoundingSphere))
                            {

                                
                                lastmeshnumber++;
                                c1.CollisionDetected = true;
                                c2.CollisionDetected = true;
                                c1.CollisionObject = c2;
                                c1.CollisionMeshIndex[lastmeshnumber] = j;
                                c2.CollisionObject = c1;
                                c2.CollisionMeshIndex[lastmeshnumber] = i;
                                // For example, if c1 mesh 1 touches c2 meshes 0 and 3, then
                                // c1.MeshCollide[1], c2.MeshCollide[0] and c2.MeshCollide[3]
                                // become true, and the count reaches 1.
                                c1.CollisionData.MeshCollide[i] = true;
                                c2.CollisionData.MeshCollide[j] = true;

                                if (bNowCheckOneLoop)
                                {
                                    c1.CollisionDataBackup();
                                    c2.CollisionDataBackup();
                                    return true;
                                }
                            }
                        }
                    }

                }
            }

            c1.CollisionDataBackup();
            c2.CollisionDataBackup();

            if (lastmeshnumber >= 0) { return true; }
            return false;
        }



        /// <summary>
        /// Checks whether a ray intersects a triangle.
        /// </summary>
        /// <param name="ray">The ray to test.</param>
        /// <param name="vertex1">The first vertex of the triangle to test.</param>
        /// <param name="vertex2">The second vertex of the triangle to test.</param>
        /// <param name="vertex3">The third vertex of the triangle to test.</param>
        /// <param name="result">The distance along the ray to the intersection, or null if there is none.</param>
        public void RayIntersectsTriangle(ref Ray ray,
                                          ref Vector3 vertex1,
                                          ref Vector3 vertex2,
                                          ref Vector3 vertex3,
                                          out float? result)
        {
            // Find vectors for two edges sharing vertex/point 1
            Vector3 edge1, edge2;
            // Both edges start at vertex1, so the hit point can be written as vertex1 + u*edge1 +
            // v*edge2.
            Vector3.Subtract(ref vertex2, ref vertex1, out edge1);
            Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

            // Calculating determinant - also used to calculate U parameter
            Vector3 pvec;
            Vector3.Cross(ref ray.Direction, ref edge2, out pvec);

            // If determinant is near zero, ray lies in plane of triangle
            float det;
            // Only a near-zero det is rejected below; a negative det is accepted, so triangles are
            // hit from either side whatever their winding.
            Vector3.Dot(ref edge1, ref pvec, out det);


            // C# equivalent of fabs(det) > float.Epsilon
            // this means it is close to zero
            // A det inside (-Epsilon, Epsilon) means the ray is parallel to the triangle's plane,
            // so there is no single hit point, and dividing by det below would blow up.
            if (det > -float.Epsilon && det < float.Epsilon)
            {
                result = null;
                return;
            }

            // Calculate distance from vertex/point 1 to ray origin
            float inv_det = 1.0f / det;

            Vector3 tvec;
            Vector3.Subtract(ref ray.Position, ref vertex1, out tvec);

            // Calculate U parameter and test bound
            float u;
            // u is the weight of edge1 at the point where the ray meets the triangle's plane; a
            // value outside 0..1 lies beyond that edge's span.
            Vector3.Dot(ref tvec, ref pvec, out u);
            u *= inv_det;

            if (u < 0.0f || u > 1.0f)
            {
                result = null;
                return;
            }

            // Prepare to test V parameter
            Vector3 qvec;
            Vector3.Cross(ref tvec, ref edge1, out qvec);

            // Calculate V
            float v;
            Vector3.Dot(ref ray.Direction, ref qvec, out v);
            v *= inv_det;

            // v is the weight of edge2; u + v above 1 puts the point past the edge from vertex2 to
            // vertex3.
            if (v < 0.0f || u + v > 1.0f)
            {
                result = null;
                return;
            }

            // Calculate t, ray intersects triangle
            float t;
            Vector3.Dot(ref edge2, ref qvec, out t);
            t *= inv_det;

            // A negative t means the triangle's plane is behind the ray's origin.
            if (t < 0.0f)
            {
                result = null;
                return;
            }

            // t is measured in multiples of ray.Direction, so it equals a true distance only when
            // Direction has length 1. For a ray from (0,0,-1) along (0,0,1) against
            // (0,0,0),(1,0,0),(0,1,0): det is -1, u and v are 0, and t is 1, a hit at vertex1.
            result = t;
        }

        private struct VertexPositionNormal
        {
            public Vector3 Position;
        }

        /// <summary>
        /// Returns the hit distance for the first mesh sphere in mesh order that the ray meets,
        /// which need not be the nearest one. It returns null when no sphere is hit, and it does
        /// not skip inactive meshes.
        /// </summary>
        public float? RayIntersectsModel(Ray ray, BaseModel model)
        {
            float? result;
            for (int i = 0; i < model.GetModel().Meshes.Count; i++)
            {
                // Ray.Intersects gives null when the ray misses the sphere.
                result = ray.Intersects(model.GetBoundingSphere(i));
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// True if bs touches any active mesh sphere of the model.
        /// </summary>
        public bool Intersect_BS_BS(BaseModel model, BoundingSphere bs)
        {
            // An inactive model never reports contact.
            if (!model.active) return false;

            for (int i = 0; i < model.GetModel().Meshes.Count; i++)
            {
                if (model.GetMeshActive(i))
                {
                    if (model.GetBoundingSphere(i).Intersects(bs))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
