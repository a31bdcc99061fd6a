/*
 * Holds an entity's position, its Z and Y rotation angles and its scale, and writes them onto
 * Target's Unity transform when ApplyTransform runs. The setters mark angle and scale dirty, so
 * rotation and scale are written only after a change, while position is written on every call. On
 * local-position applies, PosZ is recomputed from the entity's layer. serialize and unSerialize
 * store scale and angles relative to a base TransformData for each name, kept in a static registry
 * that LoadTransformData and SaveTransformData read from and write to a text file.
 * TransformData.DepthComparer orders entities by SortOrder.
 */
using System.Collections.Generic;
using Application;
using Game;
using Gameplay;
using UnityEngine;
using EditorEvents;
using ni.game.based;
using ni.utils.math;
using ni.serialization;
using ni.utils.str;

namespace Behaviours
{
	public class TransformComponent : ComponentKey
	{
		/// <summary>
		/// Read once at class initialization; DepthComparer passes it to GameEntity.a to fetch each
		/// entity's TransformComponent.
		/// </summary>
		public static readonly int TransformComponentTypeId = TypeRegistry.A(typeof(TransformComponent)).A();

		/// <summary>
		/// Rotation about Z in degrees, the unit Quaternion.Euler expects; it is changed through
		/// SetAngle so that angleDirty follows the change.
		/// </summary>
		private float angle;

		/// <summary>
		/// ApplyTransform rewrites the rotation only when angleDirty or xzAngleDirty is set, and
		/// the scale only when scaleDirty is set, then clears the flags it acted on.
		/// </summary>
		private bool angleDirty;

		/// <summary>
		/// Rotation about Y in degrees; it becomes the middle argument of Quaternion.Euler.
		/// </summary>
		private float xzAngle;

		private bool xzAngleDirty;

		/// <summary>
		/// The X and Y scale factors; GetScale always writes the Z scale as 1.
		/// </summary>
		private float scaleX = 1f;

		private float scaleY = 1f;

		private bool scaleDirty;

		/// <summary>
		/// One shared comparer; it holds no state, so every caller can sort with the same instance.
		/// </summary>
		public readonly static TransformData.DepthComparer DepthSorter = new TransformData.DepthComparer();

		/// <summary>
		/// Position before positionOffset is added; local-position applies overwrite PosZ from the
		/// layer, so a PosZ set directly may be replaced.
		/// </summary>
		public float PosX;

		public float PosY;

		public float PosZ;

		/// <summary>
		/// Depth step per layer, fixed at class initialization; for example, if GetLayersNumber
		/// returns 10 it is 10, and if it returns 4 it is 25.
		/// </summary>
		public static readonly float PixelsPerUnit = 100f / Configuration.GetLayersNumber();

		public bool IsEnabled = true;

		/// <summary>
		/// Picks the ApplyTransform branch: true writes localPosition and recomputes PosZ from the
		/// layer, while false writes the world position and leaves PosZ alone.
		/// </summary>
		public bool UseLocalPosition = true;

		/// <summary>
		/// The object whose transform ApplyTransform writes; while it is null, ApplyTransform
		/// returns at once.
		/// </summary>
		private ni.game.based.BaseObject target;

		/// <summary>
		/// The unoffset position from the last ApplyTransform; lastX and lastY decide whether the
		/// output is rounded, and all three become PreviousPosition on the next apply.
		/// </summary>
		private float lastX;

		private float lastY;

		private float lastZ;

		private Vector3 previousPosition = Vector3.zero;

		/// <summary>
		/// Static map from object name to base scale and angles, shared by every component;
		/// serialize and unSerialize store their values relative to these entries.
		/// </summary>
		private static readonly Dictionary<Str, TransformData> transformDataRegistry = new Dictionary<Str, TransformData>();

		/// <summary>
		/// Read by LoadTransformData, while SaveTransformData writes to the literal
		/// Assets/Resources/Common/Config path.
		/// </summary>
		private static readonly Str TransformDataRegistryPath = Str.create("Config/transformDataRegistry");

		/// <summary>
		/// Starts at -1; it is used by DepthComparer and by the decor depth formula in
		/// ApplyTransform.
		/// </summary>
		private int sortOrder = -1;

		private Vector3 positionOffset;

		/// <summary>
		/// When false, ApplyTransform keeps the transform's current X and Y and writes only Z.
		/// </summary>
		public bool dynamicPositionXY = true;

		public bool addRotationDelta;

		private float rotationDeltaZ;

		public int SortOrder
		{
			get
			{
				return sortOrder;
			}
			set
			{
				sortOrder = value;
			}
		}

		public ni.game.based.BaseObject Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}

		/// <summary>
		/// The position setters mark nothing dirty, because ApplyTransform writes the position on
		/// every call.
		/// </summary>
		public void SetPosition(Vector3 position)
		{
			PosX = position.x;
			PosY = position.y;
			PosZ = position.z;
		}

		public void SetPositionXY(float x, float y)
		{
			PosX = x;
			PosY = y;
		}

		public void SetPositionXYZ(float x, float y, float z)
		{
			PosX = x;
			PosY = y;
			PosZ = z;
		}

		/// <summary>
		/// Puts the fields back to their initializer values and sets all three dirty flags, so the
		/// next ApplyTransform rewrites rotation and scale even at their defaults. lastX, lastY and
		/// lastZ are kept as they are.
		/// </summary>
		public override void A()
		{
			angle = 0f;
			angleDirty = true;
			xzAngle = 0f;
			xzAngleDirty = true;
			scaleX = 1f;
			scaleY = 1f;
			scaleDirty = true;
			PosX = 0f;
			PosY = 0f;
			PosZ = 0f;
			IsEnabled = true;
			UseLocalPosition = true;
			Target = null;
			previousPosition = Vector3.zero;
			SortOrder = -1;
			positionOffset = Vector3.zero;
			dynamicPositionXY = true;
			addRotationDelta = false;
			rotationDeltaZ = 0f;
		}

		/// <summary>
		/// The unoffset position as of the ApplyTransform before the most recent one.
		/// </summary>
		public Vector3 PreviousPosition
		{
			get
			{
				return previousPosition;
			}
		}

		public void SetAngle(float value)
		{
			angle = value;
			angleDirty = true;
		}

		public void SetXzAngle(float value)
		{
			xzAngle = value;
			xzAngleDirty = true;
		}

		public float GetAngle()
		{
			return angle;
		}

		public float GetXzAngle()
		{
			return xzAngle;
		}

		public void SetScale(float x, float y)
		{
			scaleX = x;
			scaleY = y;
			scaleDirty = true;
		}

		public void SetScaleX(float value)
		{
			scaleX = value;
			scaleDirty = true;
		}

		public void SetScaleY(float value)
		{
			scaleY = value;
			scaleDirty = true;
		}

		public float GetScaleX()
		{
			return scaleX;
		}

		public float GetScaleY()
		{
			return scaleY;
		}

		// The other names callers use for the members above.
		public float posY { get { return PosY; } set { PosY = value; } }
		public float dqp { get { return PosY; } set { PosY = value; } }
		public float z { get { return PosZ; } set { PosZ = value; } }
		public void setPos(float x, float y) { SetPositionXY(x, y); }
		public void setPos(float x, float y, float z) { SetPositionXYZ(x, y, z); }
		public void setPosition(Vector3 position) { SetPosition(position); }
		public void setPosition(float x, float y, float z) { SetPositionXYZ(x, y, z); }
		public void setRotation(float value) { SetAngle(value); }
		public void setScale(float x, float y) { SetScale(x, y); }
		public void setScaleXY(float x, float y) { SetScale(x, y); }
		public void setObjectScaleX(float value) { SetScaleX(value); }
		public void B(float value) { SetScaleX(value); }
		public void b(float value) { SetScaleY(value); }
		public float getScaleX() { return GetScaleX(); }
		public float getScaleY() { return GetScaleY(); }
		public void update() { ApplyTransform(); }
		public void J() { ApplyTransform(); }
		public void move(Vector3 position) { SetPosition(position); }
		public void A(Vector3 position) { SetPosition(position); }
		public void setLocalPosition(Vector3 position) { SetPosition(position); }
		public void setLocalPosition(float x, float y, float z) { SetPositionXYZ(x, y, z); }
		public float localX { get { return PosX; } set { PosX = value; } }
		public float localY { get { return PosY; } set { PosY = value; } }
		public float localZ { get { return PosZ; } set { PosZ = value; } }
		public float localPositionX { get { return PosX; } set { PosX = value; } }
		public void a(float x, float y) { SetScale(x, y); }
		public void A(float value) { SetAngle(value); }
		public void a(float value) { SetXzAngle(value); }
		public void setTextureRotation(float value) { SetXzAngle(value); }
		public bool dqu { get { return IsEnabled; } set { IsEnabled = value; } }
		public bool updateable { get { return IsEnabled; } set { IsEnabled = value; } }
		public bool hasLocalModifications { get { return UseLocalPosition; } set { UseLocalPosition = value; } }
		public bool myAABBIsDirty { get { return scaleDirty; } set { scaleDirty = value; } }

		// An offset added to the position when it is applied (also set as bottomOffset for X), and a Z angle
		// added to the rotation while addRotationDelta is set.
		public float localPositionOffsetX { get { return positionOffset.x; } set { positionOffset.x = value; } }
		public float localPositionOffsetY { get { return positionOffset.y; } set { positionOffset.y = value; } }
		public float bottomOffset { get { return positionOffset.x; } set { positionOffset.x = value; } }
		public void setOffset(Vector3 offset) { positionOffset = offset; }
		/// <summary>
		/// Marks angleDirty so the next ApplyTransform rewrites the rotation; the delta is added
		/// only while addRotationDelta is true.
		/// </summary>
		public void setLocalRotationDeltaZ(float value) { rotationDeltaZ = value; angleDirty = true; }

		public bool IsScaleDirty()
		{
			return scaleDirty;
		}

		public Vector3 GetScale()
		{
			return new Vector3(scaleX, scaleY, 1f);
		}

		/// <summary>
		/// Drops any pending rotation and scale write without changing the values.
		/// </summary>
		public void ClearDirtyFlags()
		{
			angleDirty = false;
			xzAngleDirty = false;
			scaleDirty = false;
		}

		public Vector3 GetPosition()
		{
			return new Vector3(PosX, PosY, PosZ);
		}

		public Vector2 GetPosition2D()
		{
			return new Vector2(PosX, PosY);
		}

		/// <summary>
		/// X and Y go through roundXdigits with 2 digits; Z is passed through unchanged.
		/// </summary>
		public Vector3 GetRoundedPosition()
		{
			return new Vector3(NIMathUtils.roundXdigits(PosX, 2), NIMathUtils.roundXdigits(PosY, 2), PosZ);
		}

		/// <summary>
		/// Each higher layer lowers Z by one PixelsPerUnit step, and Y adds y/200 within that step.
		/// For example, with PixelsPerUnit 10, layer 2 and y 50 give -20 + 0.25 = -19.75.
		/// </summary>
		public static float ComputeLayerDepth(int layer, float y)
		{
			return (float)(-layer) * PixelsPerUnit + y / 200f;
		}

		/// <summary>
		/// While X or Y differs from the last applied value, the exact position is used; once it
		/// matches, the output is the rounded one. So an object that stops moving snaps to 2-digit
		/// X and Y on the next apply.
		/// </summary>
		private Vector3 GetOutputPosition()
		{
			if (PosX == lastX && PosY == lastY)
			{
				return GetRoundedPosition();
			}
			return GetPosition();
		}

		// The position to write: the output position plus the offset; X and Y stay as they are while dynamicPositionXY is off.
		private Vector3 GetAppliedPosition(Vector3 current)
		{
			Vector3 position = GetOutputPosition() + positionOffset;
			return dynamicPositionXY ? position : new Vector3(current.x, current.y, position.z);
		}

		/// <summary>
		/// Writes the position on every call, then rotation and scale only when flagged; values set
		/// after this call wait for the next one.
		/// </summary>
		public void ApplyTransform()
		{
			if (Target == null)
			{
				return;
			}
			if (UseLocalPosition)
			{
				GameEntity entity = Target.getEntity();
				NameComponent nameComponent = entity.a<NameComponent>(NameComponent.TypeId);
				LayerComponent layerComponent = entity.a<LayerComponent>(LayerComponent.LayerTypeId);
				// Decor entities get a depth that ignores Y and steps by SortOrder. Other entities
				// get ComputeLayerDepth when their layer number is not -1, and otherwise keep
				// PosZ.
				if (!nameComponent.IsDecor)
				{
					if (layerComponent != null && layerComponent.GetLayerNumber() != -1)
					{
						PosZ = ComputeLayerDepth(layerComponent.GetLayerNumber(), PosY);
					}
				}
				else
				{
					// With PixelsPerUnit 10, layer 2 and SortOrder 5, this gives -30 - 0.0005 =
					// -30.0005, one layer step more negative than ComputeLayerDepth's -20.
					PosZ = -PixelsPerUnit * (float)(layerComponent.GetLayerNumber() + 1) - (float)SortOrder * 0.0001f;
				}
				Target.transform.localPosition = GetAppliedPosition(Target.transform.localPosition);
			}
			else
			{
				Target.transform.position = GetAppliedPosition(Target.transform.position);
			}
			// previousPosition has to be taken from the last* values before they are overwritten
			// with this call's position.
			previousPosition = new Vector3(lastX, lastY, lastZ);
			lastX = PosX;
			lastY = PosY;
			lastZ = PosZ;
			if (angleDirty || xzAngleDirty)
			{
				// Sets the whole world rotation on both branches as Euler(0, xzAngle, Z angle) in
				// degrees, so any X rotation is replaced with 0.
				Target.transform.rotation = Quaternion.Euler(0f, xzAngle, addRotationDelta ? angle + rotationDeltaZ : angle);
				angleDirty = false;
				xzAngleDirty = false;
			}
			if (scaleDirty)
			{
				Target.transform.localScale = GetScale();
				scaleDirty = false;
			}
		}

		/// <summary>
		/// Z is not saved. X and Y are rounded to 2 digits and left out when they round to 0.
		/// Scales are saved as ratios and angles as differences from the name's base: a scale of 3
		/// with base 2 writes scaleX 1.5, and an angle of 30 with base 90 writes -60.
		/// </summary>
		public override void serialize(JsonSerializer json)
		{
			base.serialize(json);
			float roundedX = NIMathUtils.roundXdigits(PosX, 2);
			if (roundedX != 0f)
			{
				json.add("x", roundedX);
			}
			float roundedY = NIMathUtils.roundXdigits(PosY, 2);
			if (roundedY != 0f)
			{
				json.add("y", roundedY);
			}
			float baseScaleX = 1f;
			float baseScaleY = 1f;
			float baseAngle = 0f;
			float baseXzAngle = 0f;
			// The name is read from this same json, so a base applies only if "name" was already
			// added; the lookup also creates an identity entry for a name not seen before.
			Str name = json.getStr("name");
			if (!Str.isNullOrEmpty(name))
			{
				TransformData data = GetOrCreateTransformData(name);
				baseScaleX = data.ScaleX;
				baseScaleY = data.ScaleY;
				baseAngle = data.Angle;
				baseXzAngle = data.XzAngle;
			}
			float relativeScaleX = GetScaleX() / baseScaleX;
			if (relativeScaleX != 1f)
			{
				json.add("scaleX", relativeScaleX);
			}
			float relativeScaleY = GetScaleY() / baseScaleY;
			if (relativeScaleY != 1f)
			{
				json.add("scaleY", relativeScaleY);
			}
			float relativeAngle = GetAngle() - baseAngle;
			if (relativeAngle != 0f)
			{
				json.add("angle", relativeAngle);
			}
			float relativeXzAngle = GetXzAngle() - baseXzAngle;
			if (relativeXzAngle != 0f)
			{
				json.add("xzAngle", relativeXzAngle);
			}
		}

		/// <summary>
		/// Missing keys give position 0, ratio 1 and difference 0, which means the base values;
		/// PosZ is not read. A ratio of 0 falls back to the base, so scaleX 0 with base 2 yields 2,
		/// not 0.
		/// </summary>
		public override void unSerialize(JsonSerializer json)
		{
			base.unSerialize(json);
			PosX = json.getFloat("x", 0f);
			PosY = json.getFloat("y", 0f);
			float baseScaleX = 1f;
			float baseScaleY = 1f;
			float baseAngle = 0f;
			float baseXzAngle = 0f;
			Str name = json.getStr("name");
			if (!Str.isNullOrEmpty(name))
			{
				TransformData data = GetOrCreateTransformData(name);
				baseScaleX = data.ScaleX;
				baseScaleY = data.ScaleY;
				baseAngle = data.Angle;
				baseXzAngle = data.XzAngle;
			}
			float newScaleX = json.getFloat("scaleX", 1f) * baseScaleX;
			if (newScaleX == 0f)
			{
				newScaleX = baseScaleX;
			}
			float newScaleY = json.getFloat("scaleY", 1f) * baseScaleY;
			if (newScaleY == 0f)
			{
				newScaleY = baseScaleY;
			}
			SetScale(newScaleX, newScaleY);
			// SetAngle and SetXzAngle also set the dirty flags, so the next ApplyTransform writes
			// the loaded rotation.
			SetAngle(json.getFloat("angle", 0f) + baseAngle);
			SetXzAngle(json.getFloat("xzAngle", 0f) + baseXzAngle);
		}

		/// <summary>
		/// Maps an angle in degrees into the 0 to 360 range: 725.5 drops 2 × 360 and becomes 5.5,
		/// and -30 becomes 360 - 30 = 330.
		/// </summary>
		public static float NormalizeAngle(float value)
		{
			if (value >= 360f)
			{
				value -= (float)((int)value / 360 * 360);
			}
			else if (value < 0f)
			{
				value = 360f - NormalizeAngle(-value);
			}
			return value;
		}

		/// <summary>
		/// Clears the registry first, so a base missing from the file becomes identity on its next
		/// lookup; with no file the registry stays empty. Items without a name are skipped, and
		/// angles are read as integers.
		/// </summary>
		public static void LoadTransformData()
		{
			transformDataRegistry.Clear();
			JsonSerializer json = JsonSerializer.createFromTextFile(TransformDataRegistryPath);
			if (json != null)
			{
				JsonSerializer.Array items = json.getArray("objectsGlobalTransformData");
				for (int i = 0; i < items.size(); i++)
				{
					Str name = items.getItem(i).getStr("name");
					float itemScaleX = items.getItem(i).getFloat("scaleX", 1f);
					float itemScaleY = items.getItem(i).getFloat("scaleY", 1f);
					int itemAngle = items.getItem(i).getInt("angle", 0);
					int itemXzAngle = items.getItem(i).getInt("xzAngle", 0);
					if (!Str.isNullOrEmpty(name))
					{
						TransformData data = GetOrCreateTransformData(name);
						data.ScaleX = itemScaleX;
						data.ScaleY = itemScaleY;
						data.Angle = itemAngle;
						data.XzAngle = itemXzAngle;
					}
				}
			}
		}

		/// <summary>
		/// Names are sorted so the output order is stable; identity entries and fields at their
		/// default value are left out.
		/// </summary>
		public static void SaveTransformData()
		{
			JsonSerializer json = new JsonSerializer();
			JsonSerializer.Array items = json.addArray("objectsGlobalTransformData");
			List<Str> names = new List<Str>(transformDataRegistry.Keys);
			names.Sort();
			foreach (Str name in names)
			{
				TransformData data = GetOrCreateTransformData(name);
				if (!data.IsIdentity())
				{
					JsonSerializer item = items.addItem();
					item.add("name", name);
					if (data.ScaleX != 1f)
					{
						item.add("scaleX", data.ScaleX);
					}
					if (data.ScaleY != 1f)
					{
						item.add("scaleY", data.ScaleY);
					}
					if (data.Angle != 0f)
					{
						item.add("angle", data.Angle);
					}
					if (data.XzAngle != 0f)
					{
						item.add("xzAngle", data.XzAngle);
					}
				}
			}
			TextFile file = new TextFile("Assets/Resources/Common/Config/transformDataRegistry.txt");
			file.WriteAll(json.serialize());
		}

		/// <summary>
		/// Never returns null: a miss adds a fresh identity entry, so each lookup of a new name
		/// grows the registry.
		/// </summary>
		public static TransformData GetOrCreateTransformData(Str name)
		{
			transformDataRegistry.TryGetValue(name, out var data);
			if (data == null)
			{
				data = new TransformData();
				transformDataRegistry.Add(name, data);
			}
			return data;
		}
	}

	/// <summary>
	/// The method forms in which callers also use TransformComponent's properties: Target() reads, Target(obj) and SortOrder(i) set.
	/// </summary>
	public static class TransformComponentExtensions
	{
		public static ni.game.based.BaseObject Target(this TransformComponent component)
		{
			return component.Target;
		}

		public static void Target(this TransformComponent component, ni.game.based.BaseObject target)
		{
			component.Target = target;
		}

		public static void SortOrder(this TransformComponent component, int sortOrder)
		{
			component.SortOrder = sortOrder;
		}
	}
}

namespace Game
{
	using System.Collections.Generic;
	using Behaviours;
	
	/// <summary>
	/// Base scale and angles for one object name; the defaults 1, 1, 0 and 0 are the identity that
	/// IsIdentity tests for and ResetTransformData restores.
	/// </summary>
	public class TransformData
	{
		public float ScaleX = 1f;

		public float ScaleY = 1f;

		public float Angle;

		public float XzAngle;

		public bool IsIdentity()
		{
			return ScaleX == 1f && ScaleY == 1f && Angle == 0f && XzAngle == 0f;
		}

		public void ResetTransformData()
		{
			ScaleX = 1f;
			ScaleY = 1f;
			Angle = 0f;
			XzAngle = 0f;
		}

		/// <summary>
		/// Orders entities by ascending SortOrder, returning -1, 0 or 1; SortOrder 3 against 7
		/// gives -1. Both entities must have a TransformComponent.
		/// </summary>
		public class DepthComparer : IComparer<GameEntity>
		{
			public int Compare(GameEntity first, GameEntity second)
			{
				TransformComponent firstTransform = first.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
				TransformComponent secondTransform = second.a<TransformComponent>(TransformComponent.TransformComponentTypeId);
				if (firstTransform.SortOrder <= secondTransform.SortOrder)
				{
					if (firstTransform.SortOrder != secondTransform.SortOrder)
					{
						return -1;
					}
					return 0;
				}
				return 1;
			}
		}
	}
}
