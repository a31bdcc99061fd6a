/*
 * Defines three exception types and a font-style record read from JSON. A registry keys those
 * styles by family name and falls back to a built-in "System" style. A queue either runs an
 * EntityHandle call at once or, while its gate's A() returns true, records the call in a pooled
 * DeferredCall. Flush later runs the recorded calls in posting order and hands each DeferredCall
 * back to the pool.
 */
using System;
using System.Collections.Generic;

using ni.algo.cache;
using ni.utils.str;

namespace Game {
	public class ConfigException : System.SystemException {
		public ConfigException() {
		}

		public ConfigException(string message)
			: base(message) {
		}

		public ConfigException(string message, System.Exception innerException)
			: base(message, innerException) {
		}
	}
}

namespace EditorEvents {

	/// <summary>
	/// serialize writes nothing, so only reading is supported; the field initializers below are the
	/// values a style has when built without JSON, as the registry's "System" entry is.
	/// </summary>
	public class FontStyleData : ni.serialization.ISerializable {
		public void serialize(ni.serialization.JsonSerializer serializer) {
		}

		public void unSerialize(ni.serialization.JsonSerializer serializer) {
			// A key missing from the JSON takes the default given in these calls, not the field
			// initializer: a missing "fontSize" yields 0, not 24, and a missing "name" yields an
			// empty FamilyName that becomes the registry key.
			this.FamilyName = ni.utils.str.Str.create(serializer.getString("name", ""));
			ni.utils.str.Str fontName = ni.utils.str.Str.create(serializer.getString("font", ""));
			// The font asset is resolved now, at read time, so later lookups reuse the loaded
			// Font.
			this.FontAsset = FontStyleData.LoadFont(fontName);
			this.FontSize = serializer.getInt("fontSize", 0);
			this.FontStyle = ni.serialization.SerializerHelper.fontStyleFromString(serializer.getString("fontStyle", ""));
			this.TextColor = ni.utils.str.StringUtils.fromHex(serializer.getString("color", ""));
			this.OutlineColor = ni.utils.str.StringUtils.fromHex(serializer.getString("outlineColor", "#FFFFFF"));
			this.OutlineWidth = serializer.getFloat("outlineWidth", 0f);
			this.OutlineSoftness = serializer.getFloat("outlineSoftness", 0f);
			this.GlowEnabled = serializer.getBool("glowEnable", false);
			this.GlowColor = ni.utils.str.StringUtils.fromHex(serializer.getString("glowColor", "#FFFFFF"));
			this.GlowOffset = serializer.getFloat("glowOffset", 0f);
			this.GlowInner = serializer.getFloat("glowInner", 0f);
			this.GlowOuter = serializer.getFloat("glowOuter", 0f);
			this.GlowPower = serializer.getFloat("glowPower", 0f);
			this.UnderlayEnabled = serializer.getBool("underlayEnable", false);
			this.UnderlayColor = ni.utils.str.StringUtils.fromHex(serializer.getString("underlayColor", "#FFFFFF"));
			this.UnderlayOffsetX = serializer.getFloat("underlayOffsetX", 0f);
			this.UnderlayOffsetY = serializer.getFloat("underlayOffsetY", 0f);
			this.UnderlayDilate = serializer.getFloat("underlayDilate", 0f);
			this.UnderlaySoftness = serializer.getFloat("underlaySoftness", 0f);
			this.FaceDilate = serializer.getFloat("faceDilate", 0f);
			this.FaceSoftness = serializer.getFloat("faceSoftness", 0f);
			this.LineSpacing = serializer.getFloat("lineSpacing", 0f);
			this.WordSpacing = serializer.getFloat("wordSpacing", 0f);
			this.CharSpacing = serializer.getFloat("charSpacing", 0f);
		}

		/// <summary>
		/// Any name other than "Arial" is requested as "Fonts/" plus the name through Profile.B. A
		/// null handle, or the name "Arial" itself, falls back to Unity's built-in Arial.ttf
		/// resource.
		/// </summary>
		public static UnityEngine.Font LoadFont(ni.utils.str.Str fontName) {
			if (fontName.String != "Arial") {
				global::App.Events.ResourceHandle<UnityEngine.Font> handle = global::Application.Game2.Profile.B<UnityEngine.Font>(ni.utils.str.Str.create("Fonts/" + fontName.String));
				if (handle != null) {
					return handle.Asset();
				}
			}

			return (UnityEngine.Font)global::UnityEngine.Resources.GetBuiltinResource(typeof(UnityEngine.Font), "Arial.ttf");
		}

		public UnityEngine.FontStyle FontStyle;

		public ni.utils.str.Str FamilyName = ni.utils.str.Str.create("System");

		/// <summary>
		/// This initializer calls LoadFont for every new instance, including those whose FontAsset
		/// unSerialize replaces right after.
		/// </summary>
		public UnityEngine.Font FontAsset = FontStyleData.LoadFont(ni.utils.str.Str.create("Arial"));

		public int FontSize = 24;

		public UnityEngine.Color TextColor = UnityEngine.Color.white;

		public UnityEngine.Color OutlineColor = UnityEngine.Color.white;

		public float OutlineWidth;

		public float OutlineSoftness;

		public bool GlowEnabled;

		public UnityEngine.Color GlowColor = UnityEngine.Color.white;

		public float GlowOffset;

		public float GlowInner;

		public float GlowOuter;

		public float GlowPower;

		public bool UnderlayEnabled;

		public UnityEngine.Color UnderlayColor = UnityEngine.Color.white;

		public float UnderlayOffsetX;

		public float UnderlayOffsetY;

		public float UnderlayDilate;

		public float UnderlaySoftness;

		public float FaceDilate;

		public float FaceSoftness;

		public float LineSpacing;

		public float WordSpacing;

		public float CharSpacing;
	}

	public class FontStyleRegistry : ni.serialization.ISerializable {
		/// <summary>
		/// Names follow the dictionary's enumeration order, which is not sorted and should not be
		/// relied on for display order.
		/// </summary>
		public string[] GetFamilyNames() {
			ni.utils.str.Str[] keys = new ni.utils.str.Str[this.styles.Count];
			this.styles.Keys.CopyTo(keys, 0);
			string[] names = new string[this.styles.Count];
			for (int i = 0; i < keys.Length; i++) {
				names[i] = keys[i].String;
			}

			return names;
		}

		public FontStyleData getColorPreset(ni.utils.str.Str name) { return FindStyle(name); }

		public FontStyleData GetFontStyleByName(ni.utils.str.Str name) { return FindStyle(name); }

		/// <summary>
		/// An unknown name returns the "System" entry, which the constructor adds before any JSON
		/// is read, so callers always get a style back.
		/// </summary>
		public FontStyleData FindStyle(ni.utils.str.Str name) {
			FontStyleData style;
			this.styles.TryGetValue(name, out style);
			if (style == null) {
				return this.styles[ni.utils.str.Str.create("System")];
			}

			return style;
		}

		public void serialize(ni.serialization.JsonSerializer serializer) {
		}

		/// <summary>
		/// A missing "fontStyles" array leaves only the "System" entry. Dictionary.Add throws when
		/// a FamilyName is already present by Str's equality, so a JSON style named "System" or two
		/// styles with the same name stop the load partway.
		/// </summary>
		public void unSerialize(ni.serialization.JsonSerializer serializer) {
			ni.serialization.JsonSerializer.Array array = serializer.getArray("fontStyles");
			if (array != null) {
				for (int i = 0; i < array.size(); i++) {
					ni.serialization.JsonSerializer item = array.getItem(i);
					FontStyleData style = new FontStyleData();
					style.unSerialize(item);
					this.styles.Add(style.FamilyName, style);
				}
			}
		}

		public FontStyleRegistry() {
			this.styles.Add(ni.utils.str.Str.create("System"), new FontStyleData());
		}

		private readonly global::System.Collections.Generic.Dictionary<ni.utils.str.Str, FontStyleData> styles = new global::System.Collections.Generic.Dictionary<ni.utils.str.Str, FontStyleData>();
	}
}

namespace Game {
	public class ValidationException : System.SystemException {
		public ValidationException() {
		}

		public ValidationException(string message)
			: base(message) {
		}

		public ValidationException(string message, System.Exception innerException)
			: base(message, innerException) {
		}
	}

	public class StateException : System.SystemException {
		public StateException() {
		}

		public StateException(string message)
			: base(message) {
		}

		public StateException(string message, System.Exception innerException)
			: base(message, innerException) {
		}
	}
}
namespace Game {
	using global::EditorEvents;

	/// <summary>
	/// The gate decides per call whether work runs now or waits for Flush; the pool is private, so
	/// only Flush returns DeferredCall objects to it.
	/// </summary>
	public class DeferredCallQueue {
		
		private GateSource gate;
		
		private DeferredCallPool pool = new DeferredCallPool();
		
		private global::App.Trees.IndexedList<DeferredCall> calls = new global::App.Trees.IndexedList<DeferredCall>(8);
		
		public DeferredCallQueue(GateSource source) {
			this.gate = source;
		}
		
		/// <summary>
		/// With the gate closed, handle.F() runs immediately and nothing is pooled; otherwise a
		/// Primary call is recorded.
		/// </summary>
		public void Post(EntityHandle handle) {
			if (!this.gate.A()) {
				handle.F();
				return;
			}
			DeferredCall call = (DeferredCall)this.pool.allocPooledObject();
			call.SetPrimary(handle);
			this.calls.b(call);
		}
		
		/// <summary>
		/// Same as Post, but it records or runs handle.f() instead of F().
		/// </summary>
		public void PostDeferred(EntityHandle handle) {
			if (!this.gate.A()) {
				handle.f();
				return;
			}
			DeferredCall call = (DeferredCall)this.pool.allocPooledObject();
			call.SetSecondary(handle);
			this.calls.b(call);
		}
		
		public bool HasPending() {
			return this.calls.A() > 0;
		}
		
		/// <summary>
		/// Each recorded call is dispatched by Kind, with Primary going to Target.F and Secondary
		/// to Target.f. The call is handed back to the pool right after it runs, and calls.b() runs
		/// once after the loop.
		/// </summary>
		public void Flush() {
			for (int i = 0; i < this.calls.A(); i++) {
				DeferredCall call = this.calls.a(i);
				switch (call.Kind) {
					case DeferredCall.CallKind.Primary: {
						call.Target.F();
						break;
					}
					case DeferredCall.CallKind.Secondary: {
						call.Target.f();
						break;
					}
				}
				this.pool.dispose(call);
			}
			this.calls.b();
		}
	}
	
	/// <summary>
	/// Kind picks which method of Target Flush calls; the object is reused through
	/// DeferredCallPool, so both fields are overwritten by SetPrimary or SetSecondary.
	/// </summary>
	public class DeferredCall  {
		public void SetPrimary(EntityHandle handle) {
			this.Kind = DeferredCall.CallKind.Primary;
			this.Target = handle;
		}
		
		public void SetSecondary(EntityHandle handle) {
			this.Kind = DeferredCall.CallKind.Secondary;
			this.Target = handle;
		}
		
		/// <summary>
		/// Only Target is cleared; Kind keeps its last value until the next Set call.
		/// </summary>
		public void Reset() {
			this.Target = null;
		}
		
		public DeferredCall.CallKind Kind;
		
		public EntityHandle Target;

		public enum CallKind : int {
			Primary,
			Secondary
		}
	}
}

namespace EditorEvents {
	/// <summary>
	/// Creates the DeferredCall instances DeferredCallQueue draws from; both create overloads
	/// return a fresh object.
	/// </summary>
	public class DeferredCallPool : ni.algo.cache.ObjectsPool, ni.algo.cache.ICreator, ni.algo.cache.IDisposer {
		public DeferredCallPool() {
			_init(string.Empty, 2048, this, null, null);
		}
		
		public object create(string allocator) {
			return new global::Game.DeferredCall();
		}
		
		public object create() {
			return new global::Game.DeferredCall();
		}
		
		public string getAllocatorName() {
			return null;
		}
	}
}
