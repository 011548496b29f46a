/*
 * Sets shading parameters on a model's effects and draws its meshes. Draw first does an opaque
 * pass over meshes whose alpha is exactly 1. Only if some mesh had a different alpha does it run a
 * second pass with alpha blending and read-only depth for meshes below 1. DrawMesh does the same
 * setup for one mesh and leaves device state alone. Both build each mesh's world matrix from the
 * model's bone transform, rotation, scale, position and per-mesh offset, refresh its bounds, and
 * return the last matrix built through the out parameter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarRailPanic;


// NormalMapEffect
//
class NormalMap
{
	// Draw
	//
	public static void Draw(BaseModel model, NormalMapEffectParam param, out Matrix world, GraphicsDevice graphics_device, BoundingSphereRenderer bounding_sphere_renderer)
	{
		// Stays Identity if no mesh effect is set up; otherwise it ends as the matrix of the last
		// effect processed.
		world = Matrix.Identity;
		bool alpha = false;

		// Loops over the XNA model's meshes but reads alpha from model.Meshes, so the two lists
		// must match index for index.
		for (int i = 0; i < model.GetModel().Meshes.Count; i++)
		{
			if (model.Meshes[i].Alpha == 1.0f)
			{
				for (int j = 0; j < model.GetModel().Meshes[i].Effects.Count; j++)
				{
					// In row-vector order the bone transform applies first, then rotation, scale
					// and translation. The result is the same for every effect of the mesh but is
					// rebuilt each time.
					world = model.transforms[model.GetModel().Meshes[i].ParentBone.Index]
														* model._rotation_matrix
														* Matrix.CreateScale(model.Scale)
														* Matrix.CreateTranslation(model.Position);

					Vector3 offset = model.GetMeshPosition(i);
					if (offset.Length() > 0)
					{
						// A moved mesh gets its own offset, applied after the model translation
						// and so in world space.
						world = world * Matrix.CreateTranslation(offset);
					}

					// Bounds and effect parameters are updated even when the mesh is hidden below,
					// so a hidden mesh still has current bounds.
					model.UpdateBounding(ref world, i);

					// Each effect is expected to define all nine of these named parameters.
					model.GetModel().Meshes[i].Effects[j].Parameters["World"].SetValue(world);
					model.GetModel().Meshes[i].Effects[j].Parameters["View"].SetValue(param.view);
					model.GetModel().Meshes[i].Effects[j].Parameters["Projection"].SetValue(param.projection);
					model.GetModel().Meshes[i].Effects[j].Parameters["LightPosition"].SetValue(param.lightPosition);
					model.GetModel().Meshes[i].Effects[j].Parameters["LightColor"].SetValue(param.lightColor);
					model.GetModel().Meshes[i].Effects[j].Parameters["AmbientLightColor"].SetValue(param.ambientLightColor);
					model.GetModel().Meshes[i].Effects[j].Parameters["Shininess"].SetValue(param.shininess);
					model.GetModel().Meshes[i].Effects[j].Parameters["SpecularPower"].SetValue(param.specularPower);
					// Opaque meshes take the shared OutAlpha from param.
					model.GetModel().Meshes[i].Effects[j].Parameters["OutAlpha"].SetValue(param.outAlpha);
				}

				if (model.visible && model.GetMeshVisible(i))
				{
					model.GetModel().Meshes[i].Draw();
				}
			}
			else alpha = true;
		}

		// With no translucent mesh, the device states are left as they were.
		if (alpha == false) return;
		// DepthRead tests against the depth written by the opaque pass without writing any, so
		// translucent meshes are hidden behind opaque ones but not behind each other; that is why
		// the opaque pass comes first.
		graphics_device.DepthStencilState = DepthStencilState.DepthRead;
		graphics_device.BlendState = BlendState.AlphaBlend;
		for (int i = 0; i < model.GetModel().Meshes.Count; i++)
		{
			if (model.Meshes[i].Alpha < 1.0f)
			{
				for (int j = 0; j < model.GetModel().Meshes[i].Effects.Count; j++)
				{
					world = model.transforms[model.GetModel().Meshes[i].ParentBone.Index]
														* model._rotation_matrix
														* Matrix.CreateScale(model.Scale)
														* Matrix.CreateTranslation(model.Position);

					Vector3 offset = model.GetMeshPosition(i);
					if (offset.Length() > 0)
					{
						world = world * Matrix.CreateTranslation(offset);
					}

					model.UpdateBounding(ref world, i);

					model.GetModel().Meshes[i].Effects[j].Parameters["World"].SetValue(world);
					model.GetModel().Meshes[i].Effects[j].Parameters["View"].SetValue(param.view);
					model.GetModel().Meshes[i].Effects[j].Parameters["Projection"].SetValue(param.projection);
					model.GetModel().Meshes[i].Effects[j].Parameters["LightPosition"].SetValue(param.lightPosition);
					model.GetModel().Meshes[i].Effects[j].Parameters["LightColor"].SetValue(param.lightColor);
					model.GetModel().Meshes[i].Effects[j].Parameters["AmbientLightColor"].SetValue(param.ambientLightColor);
					model.GetModel().Meshes[i].Effects[j].Parameters["Shininess"].SetValue(param.shininess);
					model.GetModel().Meshes[i].Effects[j].Parameters["SpecularPower"].SetValue(param.specularPower);
					// Here OutAlpha comes from the mesh's own alpha rather than from param.
					model.GetModel().Meshes[i].Effects[j].Parameters["OutAlpha"].SetValue(model.Meshes[i].Alpha);
				}

				if (model.visible && model.GetMeshVisible(i))
				{
					model.GetModel().Meshes[i].Draw();
				}
			}
		}
		// Restores default depth testing and writing for later draws.
		graphics_device.DepthStencilState = DepthStencilState.Default;
	}

	// DrawMesh
	//
	public static void DrawMesh(BaseModel model, int mesh_index, NormalMapEffectParam param, out Matrix world, BoundingSphereRenderer bounding_sphere_renderer)
	{
		world = Matrix.Identity;
		// mesh_index must lie within the model's mesh range. The mesh gets param.outAlpha whatever
		// its own alpha is, and no device state is changed.
		ModelMesh mesh = model.GetModel().Meshes[mesh_index];
		for (int j = 0; j < mesh.Effects.Count; j++)
		{
			world = model.transforms[mesh.ParentBone.Index]
												* model._rotation_matrix
												* Matrix.CreateScale(model.Scale)
												* Matrix.CreateTranslation(model.Position);

			Vector3 offset = model.GetMeshPosition(mesh_index);
			if (offset.Length() > 0)
			{
				world = world * Matrix.CreateTranslation(offset);
			}

			model.UpdateBounding(ref world, mesh_index);

			mesh.Effects[j].Parameters["World"].SetValue(world);
			mesh.Effects[j].Parameters["View"].SetValue(param.view);
			mesh.Effects[j].Parameters["Projection"].SetValue(param.projection);
			mesh.Effects[j].Parameters["LightPosition"].SetValue(param.lightPosition);
			mesh.Effects[j].Parameters["LightColor"].SetValue(param.lightColor);
			mesh.Effects[j].Parameters["AmbientLightColor"].SetValue(param.ambientLightColor);
			mesh.Effects[j].Parameters["Shininess"].SetValue(param.shininess);
			mesh.Effects[j].Parameters["SpecularPower"].SetValue(param.specularPower);
			mesh.Effects[j].Parameters["OutAlpha"].SetValue(param.outAlpha);
		}

		if (model.visible && model.GetMeshVisible(mesh_index))
		{
			mesh.Draw();
		}
	}
}
