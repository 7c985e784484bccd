/*
 * Builds the quad mesh for a sliced, animated character or object model and sets up its material.
 * InitInstance must run first: it loads three materials into a static instance, and
 * CreateRendererObject and the lazy MeshRenderer setup choose among them. The CreateGeometry
 * overloads collect colors from a model component and pass them to the full overload. That
 * overload walks the current instance's sorted slices, drops those outside the chosen bone filter,
 * and writes four vertices and six indices per kept slice into the RendererObject's mesh buffers.
 * It then uploads the mesh, resolves the texture, and sets the converted slot colors and the tint
 * on the material.
 */
using UnityEngine;
using GLib;
using Solrelix;
using System;

public class AnimatedModelRenderer
{
	/// <summary>
	/// Set by InitInstance or by the first Init call. The static helpers dereference it, so they
	/// fail before initialization.
	/// </summary>
	public static AnimatedModelRenderer sm_instance;

	/// <summary>
	/// m_material serves CHARACTER objects and is the non-portrait default when a MeshRenderer is
	/// added. m_materialObjects serves every other non-portrait type.
	/// </summary>
	Material m_material;
	Material m_materialPortrait;
	Material m_materialObjects;

	const float	zOrder = 0f;

	public AnimatedModelRenderer()
	{
	}
		
	public static void InitInstance()
	{
		sm_instance = new AnimatedModelRenderer();
		// sm_instance is already assigned here, so the null check inside Init leaves it unchanged
		// on this path.
		sm_instance.Init();
	}

	public static AnimatedModelRenderer Instance	{ get { return sm_instance; } }

	public void Init()
	{
		m_material = Resources.Load("Materials/character_animated", typeof(Material)) as Material;
		m_materialPortrait = Resources.Load("Materials/character_portrait", typeof(Material)) as Material;
		m_materialObjects = Resources.Load("Materials/objects", typeof(Material)) as Material;

		// Lets a directly constructed instance become the shared one, but only when none exists
		// yet.
		if (sm_instance == null)
		{
			sm_instance = this;
		}
	}
		
	/// <summary>
	/// PORTRAIT gets the portrait material, CHARACTER the animated one, and any other type the
	/// objects material. The flag after the slice count is true only for OBJECT, and every object
	/// is sized for MAX_SLICES quads.
	/// </summary>
	public static RendererObject CreateRendererObject(AnimatedModelType type, string name, Texture texture, GameObject parent = null, Texture2D lightMap2D = null)
	{
		return new RendererObject(name, type == AnimatedModelType.PORTRAIT ? sm_instance.m_materialPortrait : (type == AnimatedModelType.CHARACTER ? sm_instance.m_material : sm_instance.m_materialObjects), texture, MAX_SLICES, false, type == AnimatedModelType.OBJECT, parent, lightMap2D);
	}

	/// <summary>
	/// Reads the component's current anim model instance and colors, then calls the full overload.
	/// With desaturatedClothes set, all five color slots, hair and skin included, get WHITE instead
	/// of the state colors. The component's m_colorsDirty is cleared in both cases.
	/// </summary>
	public void CreateGeometry(bool portrait, AnimModelComponent animModelComponent, RendererObject rendererObject, float scale, Vector3 colorTint, float opacity, bool mirrored, Texture2D lightMapTexture, Vector2 lightMapCoords, AnimatedModelRendererFilter filter, bool desaturatedClothes = false, bool headPropInBottomHalf = false)
	{
		GLib.AnimModelInstance animModelInstance = animModelComponent.GetCurrentAnimModelInstance();
		if (desaturatedClothes)
		{
			CreateGeometry(portrait, animModelInstance, rendererObject, scale, animModelComponent.GetScale(), WHITE, WHITE, WHITE, WHITE, WHITE, colorTint, opacity, mirrored, lightMapTexture, lightMapCoords, filter, headPropInBottomHalf);
		}
		else 
		{
			CreateGeometry(portrait, animModelInstance, rendererObject, scale, animModelComponent.GetScale(), animModelComponent.m_state.m_colorHair, animModelComponent.m_state.m_colorSkin, animModelComponent.m_state.m_clothes.m_colorClothesCoat, animModelComponent.m_state.m_clothes.m_colorClothesTop, animModelComponent.m_state.m_clothes.m_colorClothesPants, colorTint, opacity, mirrored, lightMapTexture, lightMapCoords, filter, headPropInBottomHalf);
		}
        animModelComponent.m_colorsDirty = false;
    }

	/// <summary>
	/// Passed in the HSV color slots, so it goes through the same ConvertHSVToRGB step as the state
	/// colors.
	/// </summary>
	static Vector3 WHITE = new Vector3(1.0f, 0.0f, 1.0f);

	/// <summary>
	/// Paints all five slots with one HSV color. Unlike the other component overload, it leaves the
	/// component's m_colorsDirty unchanged and never groups the head prop with the lower half.
	/// </summary>
	public void CreateGeometry(bool portrait, AnimModelComponent animModelComponent, RendererObject rendererObject, float scale, Vector3 color, Vector3 colorTint, float opacity, bool mirrored, Texture2D lightMapTexture, Vector2 lightMapCoords, AnimatedModelRendererFilter filter)
	{
		GLib.AnimModelInstance animModelInstance = animModelComponent.GetCurrentAnimModelInstance();
		CreateGeometry(portrait, animModelInstance, rendererObject, scale, animModelComponent.GetScale(), color, color, color, color, color, colorTint, opacity, mirrored, lightMapTexture, lightMapCoords, filter, false);
	}

	/// <summary>
	/// Every renderer object here holds this many quads: vertex slots 0..127 and index slots
	/// 0..191. The unused tail is cleared at the end of CreateGeometry.
	/// </summary>
	const int MAX_SLICES = 32;

	/// <summary>
	/// Lower-body bone IDs used by NO_LEGS and LEGS_ONLY. The _WOUND list adds head_prop, so that
	/// slice counts as lower half when headPropInBottomHalf is set.
	/// </summary>
	readonly string[] BONES_BOTTOM = { "bottom", "left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot" };
	readonly string[] BONES_BOTTOM_WOUND = { "bottom", "left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot", "head_prop" };

    /// <summary>
    /// Lower-body set for the head-to-camera filters: it has no bottom bone, and the left hand and
    /// forearm count as lower half.
    /// </summary>
    readonly string[] BONES_BOTTOM_HEAD_TO_CAMERA = { "left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot", "left_hand", "left_forearm" };
    readonly string[] BONES_BOTTOM_HEAD_TO_CAMERA_WOUND = { "left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot", "left_hand", "left_forearm", "head_prop" };

    /// <summary>
    /// Emits one quad per kept slice in m_sortedSliceGeometries order. meshCounter counts only
    /// slices that pass the filter, so kept quads are packed with no gaps.
    /// </summary>
    public void CreateGeometry(bool portrait, AnimModelInstance animModelInstance, RendererObject rendererObject, float scale, float modelScale, Vector3 colorHairHSV, Vector3 colorSkinHSV, Vector3 colorClothesCoatHSV, Vector3 colorClothesTopHSV, Vector3 colorClothesPantsHSV, Vector3 colorTint, float opacity, bool mirrored, Texture2D lightMapTexture, Vector2 lightMapCoordsObject, AnimatedModelRendererFilter filter, bool headPropInBottomHalf)
	{
		MeshData meshData = rendererObject.m_meshData;
		// A mesh smaller than MAX_SLICES is replaced by a new full-size RendererObject, held only
		// in this call's local variable.
		if (rendererObject.m_meshData.m_capacity < MAX_SLICES)
		{
			Debug.LogWarning("Added mesh for " + rendererObject.m_gameObject.name);
			rendererObject = new RendererObject("name", portrait ? "Materials/character_portrait" : "Materials/character_animated", null, MAX_SLICES, false, true);
			meshData = rendererObject.m_meshData;
		}

		int meshCounter = 0;

		// Example: scale 2 with a model scale of 0.5 places vertices at 1x the slice coordinates.
		scale *= modelScale;

		foreach (AnimModelSliceGeometry sliceGeometry in animModelInstance.m_sortedSliceGeometries)
		{
			// A slice whose own m_scaleX is below -0.5 toggles the requested mirroring. mir only
			// selects the triangle winding; vertex x is negated by mirrored alone.
			bool mir = mirrored;
			if(sliceGeometry.m_scaleX < -0.5f)
			{
				mir = !mirrored;
			}

			// The NO_ filters skip slices whose parent bone is in the list, and the LEGS_ONLY
			// filters skip slices whose bone is not.
			if(filter == AnimatedModelRendererFilter.NO_LEGS)
            {
				string[] bonesToFilter = headPropInBottomHalf ? BONES_BOTTOM_WOUND : BONES_BOTTOM;
				if (Array.IndexOf(bonesToFilter, sliceGeometry.m_slice.m_parentBoneID) > -1) continue;
            }
			else if(filter == AnimatedModelRendererFilter.LEGS_ONLY)
            {
				string[] bonesToKeep = headPropInBottomHalf ? BONES_BOTTOM_WOUND : BONES_BOTTOM;
				if (Array.IndexOf(bonesToKeep, sliceGeometry.m_slice.m_parentBoneID) == -1) continue;
			}
            else if(filter == AnimatedModelRendererFilter.LEGS_ONLY_HEAD_TO_CAMERA)
            {
                string[] bonesToKeep = headPropInBottomHalf ? BONES_BOTTOM_HEAD_TO_CAMERA_WOUND : BONES_BOTTOM_HEAD_TO_CAMERA;
				if (Array.IndexOf(bonesToKeep, sliceGeometry.m_slice.m_parentBoneID) == -1) continue;
			}
            else if(filter == AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA)
            {
                string[] bonesToFilter = headPropInBottomHalf ? BONES_BOTTOM_HEAD_TO_CAMERA_WOUND : BONES_BOTTOM_HEAD_TO_CAMERA;
                if (Array.IndexOf(bonesToFilter, sliceGeometry.m_slice.m_parentBoneID) > -1) continue;
            }

            // Texture Coords
            meshData.m_texCoords[(meshCounter * 4)] = new Vector3(sliceGeometry.m_texCoordsTopLeft.m_x,sliceGeometry.m_texCoordsTopLeft.m_y, 0.0f);
			meshData.m_texCoords[(meshCounter * 4) + 1] = new Vector3(sliceGeometry.m_texCoordsBottomRight.m_x,sliceGeometry.m_texCoordsTopLeft.m_y, 0.0f);
			meshData.m_texCoords[(meshCounter * 4) + 2] = new Vector3(sliceGeometry.m_texCoordsTopLeft.m_x,  sliceGeometry.m_texCoordsBottomRight.m_y, 0.0f);
			meshData.m_texCoords[(meshCounter * 4) + 3] = new Vector3(sliceGeometry.m_texCoordsBottomRight.m_x,sliceGeometry.m_texCoordsBottomRight.m_y, 0.0f);

			// Lightmap Texture Coords
			for (int i = 0; i < 4; ++i)
			{
				// Every vertex of every slice gets the same object-level lightmap coordinate.
				meshData.m_texCoordsLightmap[(meshCounter * 4) + i] = lightMapCoordsObject;
			}

			// Vertex colors are optional and are written only when the array exists and holds this
			// slice's four entries. The raw hair HSV values are stored with alpha 0.5.
			if (meshData.m_vertexColors != null && meshData.m_vertexColors.Length >= (meshCounter * 4) + 4)
			{
				// Color stuff
				for (int i = 0; i < 4; ++i)
				{
					meshData.m_vertexColors[(meshCounter * 4) + i] = new Color(colorHairHSV.x, colorHairHSV.y, colorHairHSV.z, 0.5f);
				}
            }

            if (mirrored == false)
			{
				// Quad vertices sit at 4 * meshCounter in the order top-left, top-right,
				// bottom-left, bottom-right, matching the texture coordinates above. Negating x
				// mirrors the model around its origin.
				meshData.m_vertices[meshCounter * 4] = new Vector3(sliceGeometry.m_topLeft.m_x, sliceGeometry.m_topLeft.m_y, 0.0f) * scale;
				meshData.m_vertices[meshCounter * 4 + 1] = new Vector3(sliceGeometry.m_topRight.m_x, sliceGeometry.m_topRight.m_y, 0.0f) * scale;
				meshData.m_vertices[meshCounter * 4 + 2] = new Vector3(sliceGeometry.m_bottomLeft.m_x, sliceGeometry.m_bottomLeft.m_y, 0.0f) * scale;
				meshData.m_vertices[meshCounter * 4 + 3] = new Vector3(sliceGeometry.m_bottomRight.m_x, sliceGeometry.m_bottomRight.m_y, 0.0f) * scale;
			}
			else 
			{
				meshData.m_vertices[meshCounter * 4] = new Vector3(-sliceGeometry.m_topLeft.m_x, sliceGeometry.m_topLeft.m_y, 0.0f) * scale;
				meshData.m_vertices[meshCounter * 4 + 1] = new Vector3(-sliceGeometry.m_topRight.m_x, sliceGeometry.m_topRight.m_y, 0.0f) * scale;
				meshData.m_vertices[meshCounter * 4 + 2] = new Vector3(-sliceGeometry.m_bottomLeft.m_x, sliceGeometry.m_bottomLeft.m_y, 0.0f) * scale;
				meshData.m_vertices[meshCounter * 4 + 3] = new Vector3(-sliceGeometry.m_bottomRight.m_x, sliceGeometry.m_bottomRight.m_y, 0.0f) * scale;
			}

			if (mir == false)
            {
                // Two triangles, (0,1,2) and (2,1,3), relative to the quad. For example,
                // meshCounter 2 fills indices 12..17 with 8,9,10,10,9,11. The mirrored branch
                // swaps vertices 1 and 2 to reverse the winding.
                meshData.m_indices[meshCounter * 6] = (meshCounter * 4);
                meshData.m_indices[meshCounter * 6 + 1] = (meshCounter * 4) + 1;
                meshData.m_indices[meshCounter * 6 + 2] = (meshCounter * 4) + 2;
                meshData.m_indices[meshCounter * 6 + 3] = (meshCounter * 4) + 2;
                meshData.m_indices[meshCounter * 6 + 4] = (meshCounter * 4) + 1;
                meshData.m_indices[meshCounter * 6 + 5] = (meshCounter * 4) + 3;
            }
			else 
			{
				meshData.m_indices[meshCounter * 6] = (meshCounter * 4);
				meshData.m_indices[meshCounter * 6 + 1] = (meshCounter * 4) + 2;
				meshData.m_indices[meshCounter * 6 + 2] = (meshCounter * 4) + 1;
				meshData.m_indices[meshCounter * 6 + 3] = (meshCounter * 4) + 1;
				meshData.m_indices[meshCounter * 6 + 4] = (meshCounter * 4) + 2;
				meshData.m_indices[meshCounter * 6 + 5] = (meshCounter * 4) + 3;
			}

            ++meshCounter;
		}
		
		// Slots after the last kept slice get all-zero indices, collapsing them into degenerate
		// triangles. This way, quads left over from a frame with more slices are not drawn.
		for (int i = meshCounter; i < MAX_SLICES; ++i)
		{
			meshData.m_indices[i * 6] = 0;
			meshData.m_indices[i * 6 + 1] = 0;
			meshData.m_indices[i * 6 + 2] = 0;
			meshData.m_indices[i * 6 + 3] = 0;
			meshData.m_indices[i * 6 + 4] = 0;
			meshData.m_indices[i * 6 + 5] = 0;
		}

		// The mesh is uploaded before the material setup below.
		rendererObject.UpdateMesh();
		
		// Progressively set up assets as they become needed
		if (rendererObject.m_gameObject.GetComponent<MeshRenderer>() == null)
		{ 
			// Added only when no MeshRenderer is present. A portrait gets the portrait material
			// and anything else the character material.
			rendererObject.m_gameObject.AddComponent<MeshRenderer>().material = portrait ? sm_instance.m_materialPortrait : sm_instance.m_material;
		}

		Texture texture;
		// An override registered for the model's texture filename takes priority and is loaded by
		// its DatabaseID. Otherwise the file is looked up under AnimatedModels/Textures/, then
		// under Textures/.
		if (StreamingAssetManager.GetInstance().m_animModelTextureOverrides.ContainsKey(animModelInstance.m_animModel.m_textureFilename))
		{
			texture = StreamingAssetManager.GetInstance().GetTextureAsset(StreamingAssetManager.GetInstance().m_animModelTextureOverrides[animModelInstance.m_animModel.m_textureFilename].DatabaseID.ToString());
		}
		else 
		{
			texture = StreamingAssetManager.GetInstance().GetAnimatedModelTexture("AnimatedModels/Textures/" + animModelInstance.m_animModel.m_textureFilename);
			
			if ( texture == null )
			{
				texture = StreamingAssetManager.GetInstance().GetAnimatedModelTexture("Textures/" + animModelInstance.m_animModel.m_textureFilename);
			}
		}
		// Reading Renderer.material gives this renderer its own material instance. The texture and
		// colors set below therefore change only this object.
		rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.mainTexture = texture;

        rendererObject.m_gameObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMapTexture);

        // Slot colors arrive as HSV and are converted here. Pants, top, coat, skin and hair map to
        // _ColorA through _ColorE, in that order.
        Vector3 rgbClothesPants = MathUtils.ConvertHSVToRGB(colorClothesPantsHSV);
        Vector3 rgbClothesTop = MathUtils.ConvertHSVToRGB(colorClothesTopHSV);
        Vector3 rgbClothesCoat = MathUtils.ConvertHSVToRGB(colorClothesCoatHSV);
        Vector3 rgbSkin = MathUtils.ConvertHSVToRGB(colorSkinHSV);
		Vector3 rgbHair = MathUtils.ConvertHSVToRGB(colorHairHSV);

        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorA", new Color(rgbClothesPants.x, rgbClothesPants.y, rgbClothesPants.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorB", new Color(rgbClothesTop.x, rgbClothesTop.y, rgbClothesTop.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorC", new Color(rgbClothesCoat.x, rgbClothesCoat.y, rgbClothesCoat.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorD", new Color(rgbSkin.x, rgbSkin.y, rgbSkin.z, 1.0f));
		rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorE", new Color(rgbHair.x, rgbHair.y, rgbHair.z, 1.0f));
        // Clears the renderer object's own flag; the component's flag is cleared by the first
        // component overload.
        rendererObject.m_colorsDirty = false;

        // opacity is carried in the alpha channel of the tint.
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorTint", new Color(colorTint.x, colorTint.y, colorTint.z, opacity));
	}
}

/// <summary>
/// Pairs the bubble and portrait renderer objects of one portrait, with no behavior of its own.
/// </summary>
public class PortraitBubble
{
	public RendererObject m_bubble;
	public RendererObject m_portrait;
}
