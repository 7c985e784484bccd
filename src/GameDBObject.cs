/*
 * Holds the XML-loaded data for one placeable object type: textures per facing, placement and
 * attachment rules, use and character offsets, animations, light, sound and lensflare settings.
 * The serializer builds it through the parameterless constructor and fills the public properties.
 * OnPostLoad then fills in missing use offsets from the NW values and computes m_animated. The
 * query methods answer questions from that loaded data: tags, light, attachments and effective
 * scale.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System;
using GLib;
using Solrelix;

[XmlRoot]
public class GameDBObject : DatabaseEntry
{
	/// <summary>
	/// Not read from XML. Only OnPostLoad sets it, so it stays false until loading has finished.
	/// </summary>
	[XmlIgnore]
	public bool m_animated;

	/// <summary>
	/// XmlSerializer calls this constructor before it assigns elements, so any back texture ID
	/// missing from the XML keeps -1. The front IDs keep the int default of 0.
	/// </summary>
	public GameDBObject()
	{
		TextureIDBackNW = -1;
		TextureIDBackNE = -1;
		TextureIDBackSE = -1;
		TextureIDBackSW = -1;
	}

	[XmlElement]
	public string AbbreviationLocID { get; set; }
	[XmlElement]
	public string NameLocIDOverride { get; set; }

	[XmlElement]
	public string Texture { get; set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> TextureRef { get; set; }

	[XmlElement]
	public TextureAtlasLayout TextureAtlasLayout { get; set; }
	[XmlElement]
	public SpriteShape SpriteShape { get; set; }

	/// <summary>
	/// One texture ID per facing. The Back group is the only one the constructor presets.
	/// </summary>
	[XmlElement]
	public int TextureIDNW { get; set; }
	[XmlElement]
	public int TextureIDNE { get; set; }
	[XmlElement]
	public int TextureIDSE { get; set; }
	[XmlElement]
	public int TextureIDSW { get; set; }
	[XmlElement]
	public int TextureIDBackNW { get; set; }
	[XmlElement]
	public int TextureIDBackNE { get; set; }
	[XmlElement]
	public int TextureIDBackSE { get; set; }
	[XmlElement]
	public int TextureIDBackSW { get; set; }

	[XmlElement]
	public bool TexturesBackwards { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBAsset> CustomIconAssetRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAnimatedModel8DirController> GameDBAnimatedModel8DirControllerRef { get; set; }

	// the layer this object is supposed to be laid on
	[XmlElement]
	public ObjectPlacement Placement { get; set; }

	// if this is true, then the max distance to the wall of a placement spot will be ignored when determing validity
	[XmlElement]
	public virtual bool PlacedToEdge { get; set; }

	// if this is true, then the object may occupy a wallSpace on one side of the tile
	[XmlElement]
	public virtual bool AttachedToWall { get; set; }
	// typically held objects with size (2,2) must not overlap walls
	[XmlElement]
	public bool AllowedInCorners { get; set; }
	[XmlElement]
	public bool AttachedToCeiling { get; set; }
	[XmlElement]
	public bool NonBlocking { get; set; }
	[XmlElement]
	public bool NotInteractable { get; set; }

	// used for objects that may be attached onto other objects, like decorational stuff or cash registers
	[XmlElement]
	public float HeightOffset { get; set; }                    // this is the offset at which a held object is rendered

	/// <summary>
	/// When this is null, AcceptsAttachment rejects every object type. Otherwise its AllowedTags
	/// decide which object types may be held.
	/// </summary>
	[XmlElement]
	public GameDBAttachmentSlot AttachmentSlot { get; set; }  // this object can be held at the specified positions on this object

	[XmlArray("ConnectedSlots")]
	[XmlArrayItem("ConnectedSlot")]
	public GameDBConnectedSlot[] ConnectedSlots { get; set; }

	[XmlArray("RequiredObjectsInRoom")]
	[XmlArrayItem("RequiredObject")]
	public GameDBRequiredObject[] RequiredObjectsInRoom { get; set; }
	[XmlElement]
	public bool AttachedToObject { get; set; }
	[XmlElement]
	public bool PartOfCompositeObject { get; set; }
	[XmlElement]
	public bool AllowsObjectsOnWallsAbove { get; set; }
	[XmlElement]
	public bool BlockedAboveOtherObjects { get; set; }

	// there are different ways to access an object -> front, back (for beds) and a nearby tile (like with lab benches, where you can't see the objects from the front)

	[XmlArray("AccessPositions")]
	[XmlArrayItem("AccessPosition")]
	public virtual Vector2i[] AccessPositions { get; set; }
	[XmlElement]
	public bool AccessPositionsHaveToBeFree { get; set; }
	[XmlElement]
	public string UseDirection { get; set; }
	/// <summary>
	/// Only the NW pair needs to be authored. OnPostLoad rotates it into any other facing whose X
	/// and Y are both 0.
	/// </summary>
	[XmlElement]
	public float UseOffsetXNW { get; set; }
	[XmlElement]
	public float UseOffsetYNW { get; set; }
	[XmlElement]
	public float UseOffsetXNE { get; set; }
	[XmlElement]
	public float UseOffsetYNE { get; set; }
	[XmlElement]
	public float UseOffsetXSE { get; set; }
	[XmlElement]
	public float UseOffsetYSE { get; set; }
	[XmlElement]
	public float UseOffsetXSW { get; set; }
	[XmlElement]
	public float UseOffsetYSW { get; set; }

	/// <summary>
	/// These per-facing values are not derived in OnPostLoad, unlike the use offsets. Each keeps
	/// what the XML gives it, or 0 if it is absent.
	/// </summary>
	[XmlElement]
	public string AttachedCharacterDirection { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetXNW { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetYNW { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetXNE { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetYNE { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetXSE { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetYSE { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetXSW { get; set; }
	[XmlElement]
	public float AttachedCharacterOffsetYSW { get; set; }
	[XmlElement]
	public Direction AttachedToCharacterDirection { get; set; }
	[XmlElement]
	public float AttachedToCharacterOffsetX { get; set; }
	[XmlElement]
	public float AttachedToCharacterOffsetY { get; set; }

	[XmlArray("UseAnimationsStart")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseStartAnimations { get; set; }
	[XmlArray("UseAnimations")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseAnimations { get; set; }
	[XmlArray("UseAnimationsEnd")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseEndAnimations { get; set; }
	[XmlElement]
	public AnimationSetup AnimationSetupSitting { get; set; }
	[XmlElement]
	public string CallbackMessageName { get; set; }

	/// <summary>
	/// A missing Tags element leaves this null. HasTag and HasAnyTag treat null as having no tags.
	/// </summary>
	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; set; }

	/// <summary>
	/// Frame counts per facing. A facing with 0 or 1 frames does not count as animated when
	/// OnPostLoad computes m_animated.
	/// </summary>
	[XmlElement]
	public int AnimationFramesNW { get; set; }
	[XmlElement]
	public int AnimationFramesNE { get; set; }
	[XmlElement]
	public int AnimationFramesSE { get; set; }
	[XmlElement]
	public int AnimationFramesSW { get; set; }
	[XmlElement]
	public bool AnimationOnlyForceFrame { get; set; }
	[XmlElement]
	public bool RequiresMaintenance { get; set; }
	[XmlElement]
	public int Durability { get; set; }

	// a light's intensity level
	[XmlElement]
	public int LightLevelRed { get; set; }
	[XmlElement]
	public int LightLevelGreen { get; set; }
	[XmlElement]
	public int LightLevelBlue { get; set; }

	// how far the light will spread
	[XmlElement]
	public int LightRange { get; set; }
	// used for wall lights
	[XmlElement]
	public bool LightIsDirectional { get; set; }
	// this light turns off automatically when it's daylight
	[XmlElement]
	public bool LightAutomatic { get; set; }
	[XmlElement]
	public int Cost { get; set; }

	// sound events
	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseStartRef { get; set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseLoopRef { get; set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseEndRef { get; set; }

	// colors
	[XmlElement]
	public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; set; }

	// wall
	[XmlElement]
	public bool IsWall { get; set; }
	[XmlElement]
	public bool IsWallNW { get; set; }

	// only for holos
	[XmlElement]
	public bool NeverChunked { get; set; }

	// only for doors, blinds, and lights
	[XmlElement]
	public bool Sliding { get; set; }

	[XmlElement]
	public float Scale { get; set; }
	[XmlElement]
	public int MinWallDistance { get; set; }

	// displayed on the edge tiles of a room
	[XmlElement]
	public int LensflareIDNW { get; set; }
	[XmlElement]
	public int LensflareIDNE { get; set; }
	[XmlElement]
	public int LensflareIDSE { get; set; }
	[XmlElement]
	public int LensflareIDSW { get; set; }

	[XmlElement]
	public float LensflareHeightOffsetNW { get; set; }
	[XmlElement]
	public float LensflareHeightOffsetNE { get; set; }
	[XmlElement]
	public float LensflareHeightOffsetSE { get; set; }
	[XmlElement]
	public float LensflareHeightOffsetSW { get; set; }
	[XmlElement]
	public float LensflareXOffsetNW { get; set; }
	[XmlElement]
	public float LensflareXOffsetNE { get; set; }
	[XmlElement]
	public float LensflareXOffsetSE { get; set; }
	[XmlElement]
	public float LensflareXOffsetSW { get; set; }

	[XmlElement]
	public float BubbleHeightOffset { get; set; }

	[XmlElement]
	public float OffsetZNW { get; set; }
	[XmlElement]
	public float OffsetZNE { get; set; }
	[XmlElement]
	public float OffsetZSE { get; set; }
	[XmlElement]
	public float OffsetZSW { get; set; }

	[XmlElement]
	public float OffsetZFront { get; set; }
	[XmlElement]
	public bool AlwaysFront { get; set; }

	/// <summary>
	/// Array.IndexOf compares strings with ordinal, case-sensitive equality, so "Bed" does not
	/// match "bed".
	/// </summary>
	public bool HasTag( string tag )
	{
		if ( this.Tags == null ) {
			return false;
		}

		return System.Array.IndexOf( this.Tags, tag ) > -1;
	}

	/// <summary>
	/// Stops at the first tag found in Tags. Called with no arguments, params gives an empty array
	/// and the result is false.
	/// </summary>
	public bool HasAnyTag( params string[] tags )
	{
		if ( this.Tags == null ) {
			return false;
		}

		foreach ( var tag in tags ) {
			if ( System.Array.IndexOf( this.Tags, tag ) > -1 ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Any channel above 0 counts as a light. LightRange is not checked, so a light with range 0
	/// still returns true.
	/// </summary>
	public bool HasLight()
	{
		return LightLevelBlue > 0 || LightLevelGreen > 0 || LightLevelRed > 0;
	}

	/// <summary>
	/// Each of the NE, SE and SW use offsets is overwritten only when both of its components are 0
	/// and NW has a non-zero component. A facing meant to stay at (0,0) will therefore still
	/// receive a rotated NW value.
	/// </summary>
	protected override void OnPostLoad()
	{
		base.OnPostLoad();

		// NE is NW turned a quarter turn. For example, NW (1,2) gives NE (-2,1).
		if ( 0 == UseOffsetXNE && 0 == UseOffsetYNE ) {
			if ( 0 != UseOffsetXNW || 0 != UseOffsetYNW ) {
				UseOffsetXNE = -UseOffsetYNW;
				UseOffsetYNE = UseOffsetXNW;
			}
		}

		// SE is NW negated, so NW (1,2) gives SE (-1,-2).
		if ( 0 == UseOffsetXSE && 0 == UseOffsetYSE ) {
			if ( 0 != UseOffsetXNW || 0 != UseOffsetYNW ) {
				UseOffsetXSE = -UseOffsetXNW;
				UseOffsetYSE = -UseOffsetYNW;
			}
		}

		// SW is the opposite quarter turn, so NW (1,2) gives SW (2,-1).
		if ( 0 == UseOffsetXSW && 0 == UseOffsetYSW ) {
			if ( 0 != UseOffsetXNW || 0 != UseOffsetYNW ) {
				UseOffsetXSW = UseOffsetYNW;
				UseOffsetYSW = -UseOffsetXNW;
			}
		}

		m_animated = AnimationFramesNE >= 2 || AnimationFramesNW >= 2 || AnimationFramesSE >= 2 || AnimationFramesSW >= 2;
	}

	/// <summary>
	/// The result is true as soon as objectType carries any one of the slot's allowed tags. Tag
	/// matching uses HasTag, so it is case-sensitive.
	/// </summary>
	public bool AcceptsAttachment( GameDBObject objectType )
	{
		if ( null == AttachmentSlot ) {
			return false;
		}

		foreach ( var tag in AttachmentSlot.AllowedTags ) {
			if ( objectType.HasTag( tag ) ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A Scale of 0 or below yields 1.0. An absent element leaves 0, so unscaled objects need no
	/// entry, while 1.5 is returned as is.
	/// </summary>
	public float GetScale()
	{
		if ( Scale <= 0.0f ) {
			return 1.0f;
		}

		return Scale;
	}
}
