/*
 * Converts one locale's animation sources and then post-processes them. importLocale clears the
 * shared static collections, runs the conversion, and with processSources then prepares every
 * converted object, builds composites, applies the mapping and writes each file, and last calls
 * the PrepareMeshAnimatorTxtDelegate entries. These collections are objectsMap, mapToWrite,
 * compositesMap, toRename, MAPPING_REGISTRY, SEQUENCE_DICTIONARY and the delegate list. They hold
 * the state of one locale only and are cleared again in a finally block, so the steps must run in
 * this order within a single importLocale call. The TexturePacker converter turns one JSON atlas
 * into one object whose sequences come from frame file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Trees;
using Gameplay;
using ni.game.based;
using ni.serialization;
using ni.utils.str;
using Debug = UnityEngine.Debug;

namespace ni.animation
{
    /// <summary>
    /// The run of the import: for each locale folder (Assets/Engine/Resources/* for the engine animation,
    /// Assets/Resources/* for the application's) the sources under &lt;locale&gt;/Animation are converted
    /// (see the other half of this class), then:
    /// - the objects are registered with AnimatorRegistry (so that composites can be built from them), their
    ///   sequence names are checked against Config/sequenceDictionary, their missing cameras are made
    ///   (mirrored or copied, see getCamerasCount / getMirrorCamera);
    /// - objects whose names mark them as parts become parts of a composite named after their base:
    ///   &lt;base&gt;Up&lt;n&gt; (above, n orders them), &lt;base&gt;Fup (forced up), &lt;base&gt;Down&lt;n&gt; (below),
    ///   &lt;base&gt;_shadow, &lt;base&gt;_hotzone, &lt;base&gt;_bounds; "Right"/"Left" in the name aligns the part to that
    ///   side of the base. The base object itself is renamed &lt;base&gt;$base and the composite takes its name;
    /// - Config/meshAnimatorMapping adds renamed copies;
    /// - each converted file is written as &lt;dir&gt;/&lt;name&gt;MA.txt and the index &lt;locale&gt;/Animation/meshAnimator.txt
    ///   (engineMeshAnimator.txt for the engine) lists them.
    /// Without processSources only the index is rebuilt from the MA files present.
    /// </summary>
    public static partial class AnimatorImporter
    {
        /// <summary>
        /// Root of the engine import: each folder directly under it is imported as a separate
        /// locale.
        /// </summary>
        private const string ENGINE_RESOURCES_PATH = "Assets/Engine/Resources";
        /// <summary>
        /// Appended to a base object's name when the base becomes a part of the composite that
        /// takes over its name.
        /// </summary>
        private const string BASE_POSTFIX = "$base";

        /// <summary>
        /// Fallback sequence name whenever a frame file name yields no usable sequence.
        /// </summary>
        private static readonly Str str_idle0 = Str.create("idle0");

        /// <summary>
        /// Returns silently when the engine resources folder does not exist, so the call is
        /// harmless in a project without engine animation.
        /// </summary>
        public static void importEngineAnimation(bool processSources = true)
        {
            if (!Directory.Exists(ENGINE_RESOURCES_PATH))
            {
                return;
            }
            foreach (string sourceDirectory in Directory.GetDirectories(ENGINE_RESOURCES_PATH, "*.*", SearchOption.TopDirectoryOnly))
            {
                // Separators become forward slashes, matching the localePath + "/" prefix that
                // processImportedObjects cuts off file paths.
                importLocale(sourceDirectory.Replace("\\", "/"), true, processSources);
            }
        }

        private static void _importApplicationAnimation(string sourceDirectory, bool processSources)
        {
            importLocale(sourceDirectory.Replace("\\", "/"), false, processSources);
        }

        private static void importLocale(string localePath, bool global, bool processSources)
        {
            // Cleared both here and in the finally block, so state left by an earlier locale, or
            // by a run that threw, never reaches this one.
            clearImportState();
            try
            {
                if (processSources)
                {
                    // The mapping is needed only by processMapping, which runs only when sources
                    // are processed.
                    loadMappingRegistry();
                }

                importAnimation(localePath, global, processSources);

                if (processSources)
                {
                    processImportedObjects(localePath);
                    postProcessForComposites();
                    processMapping();
                    // Files are written last, after processImportedObjects,
                    // postProcessForComposites and processMapping have run, so whatever those
                    // steps changed in the serializers ends up in the files.
                    foreach (KeyValuePair<AnimatorSerializer, string> pair in new List<KeyValuePair<AnimatorSerializer, string>>(mapToWrite))
                    {
                        pair.Key.writeToFile(pair.Value);
                    }
                }

                // Runs whether or not sources were processed, before the finally block empties the
                // delegate list.
                for (int i = 0; i < PrepareMeshAnimatorTxtDelegate.Count; i++)
                {
                    PrepareMeshAnimatorTxtDelegate[i]();
                }
            }
            finally
            {
                clearImportState();
            }
        }

        private static void clearImportState()
        {
            toRename.Clear();
            toRenameSerializer.Clear();
            aMap.clear();
            mapToWrite.clear();
            compositesMap.Clear();
            objectsMap.Clear();
            MAPPING_REGISTRY.Clear();
            SEQUENCE_DICTIONARY.clear();
            PrepareMeshAnimatorTxtDelegate.Clear();
        }

        /// <summary>an object made for the import (AnimatorObjectSerializer with imported = true)</summary>
        internal static void _sys_registerImportedObject(AnimatorObjectSerializer objectSerializer)
        {
            // Keyed by object name: a later object with the same name replaces the earlier entry.
            objectsMap[objectSerializer.Name] = objectSerializer;
        }

        // ---- TexturePacker

        /// <summary>
        /// A TexturePacker JSON atlas ("frames" as array or hash, "meta":{"size":{"w","h"},"fps"?}) becomes one
        /// object named after the file. A frame's file name &lt;dirs&gt;/&lt;object&gt;_&lt;sequence&gt;[/&lt;camera&gt;][/&lt;frame number&gt;]
        /// (extension dropped) gives its sequence: the last path part without the "&lt;object&gt;_" prefix (or the text
        /// after its last '_'; idle0 without one), "/camera" added. Frames keep the atlas order.
        /// Pixels become world units at 100 per unit; uvs start at the bottom left of the atlas.
        /// </summary>
        private static void importMeshAnimatorFromJSON_TexturePacker(JsonSerializer serializer, AnimatorSerializer aSerializer)
        {
            // The object is named after the atlas, and its category "object" is what
            // processImportedObjects later filters on.
            AnimatorObjectSerializer obj = new AnimatorObjectSerializer(aSerializer.Atlas, "object", false, true);
            aSerializer.addObject(obj);

            JsonSerializer meta = serializer.getObject("meta");
            JsonSerializer size = meta != null ? meta.getObject("size") : null;
            float atlasW = size != null ? size.getFloat("w", 1f) : 1f;
            float atlasH = size != null ? size.getFloat("h", 1f) : 1f;
            // A missing size defaults to 1 and a zero or negative size is forced to 1, so the uv
            // divisions below never divide by zero; with 1 the uvs stay in pixels.
            if (atlasW <= 0f) atlasW = 1f;
            if (atlasH <= 0f) atlasH = 1f;
            int fps = meta != null ? meta.getInt("fps", AnimatorRegistry.DefaultFPS) : AnimatorRegistry.DefaultFPS;

            List<JsonSerializer> frames = new List<JsonSerializer>();
            // TexturePacker writes frames either as an array or as a hash keyed by file name; both
            // forms end up in one list in their given order.
            JsonSerializer.Array framesArray = serializer.getArray("frames");
            if (framesArray != null)
            {
                for (int i = 0; i < framesArray.size(); i++)
                {
                    frames.Add(framesArray.getItem(i));
                }
            }
            else
            {
                JsonSerializer framesHash = serializer.getObject("frames");
                if (framesHash != null)
                {
                    System.Collections.IEnumerator keys = framesHash.getKeys();
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;
                        JsonSerializer frame = framesHash.getObject(key);
                        if (frame != null)
                        {
                            if (!frame.hasKey("filename"))
                            {
                                // In the hash form the key is the file name, so it is copied into
                                // "filename" when the frame lacks one, keeping sequence naming the
                                // same for both forms.
                                frame.add("filename", key);
                            }
                            frames.Add(frame);
                        }
                    }
                }
            }

            Dictionary<string, JsonSerializer.Array> sequences = new Dictionary<string, JsonSerializer.Array>();
            for (int i = 0; i < frames.Count; i++)
            {
                JsonSerializer frameData = frames[i];
                string sequenceName = getTexturePackerSequenceName(frameData.getString("filename", ""), aSerializer.Atlas.String);

                JsonSerializer.Array sequenceFrames;
                // The first frame with a given sequence name creates that sequence, so sequences
                // appear in order of their first frame and all share the atlas fps.
                if (!sequences.TryGetValue(sequenceName, out sequenceFrames))
                {
                    JsonSerializer sequence = obj.Sequences.addItem();
                    sequence.add("name", sequenceName);
                    sequence.add("fps", fps);
                    sequenceFrames = sequence.addArray("frames", null);
                    sequences[sequenceName] = sequenceFrames;
                }

                JsonSerializer frameRect = frameData.getObject("frame");
                // A frame without a "frame" rectangle is skipped after its sequence was already
                // created, so such a sequence may have no frames.
                if (frameRect == null)
                {
                    continue;
                }
                bool rotated = frameData.getBool("rotated", false);
                float x = frameRect.getFloat("x", 0f);
                float y = frameRect.getFloat("y", 0f);
                float w = frameRect.getFloat("w", 0f);
                float h = frameRect.getFloat("h", 0f);

                JsonSerializer sourceRect = frameData.getObject("spriteSourceSize");
                float trimX = sourceRect != null ? sourceRect.getFloat("x", 0f) : 0f;
                float trimY = sourceRect != null ? sourceRect.getFloat("y", 0f) : 0f;
                JsonSerializer sourceSize = frameData.getObject("sourceSize");
                float sourceW = sourceSize != null ? sourceSize.getFloat("w", w) : w;
                float sourceH = sourceSize != null ? sourceSize.getFloat("h", h) : h;
                JsonSerializer pivot = frameData.getObject("pivot");
                float pivotX = pivot != null ? pivot.getFloat("x", 0.5f) : 0.5f;
                float pivotY = pivot != null ? pivot.getFloat("y", 0.5f) : 0.5f;

                // the picture takes h x w pixels in the atlas when it lies turned
                float regionW = rotated ? h : w;
                float regionH = rotated ? w : h;

                AnimatorFrameSerializer frame = new AnimatorFrameSerializer();
                // The pivot, measured from the trimmed picture's left edge, in world units:
                // sourceW 200, pivot 0.5 and trimX 20 give (100 - 20) / 100 = 0.8.
                frame.PX = (pivotX * sourceW - trimX) / 100f;
                // Source y runs downward, so this is the pivot's height above the trimmed
                // picture's bottom: trimY 10, h 150, pivot 0.5 and sourceH 200 give (10 + 150 -
                // 100) / 100 = 0.6.
                frame.PY = (trimY + h - pivotY * sourceH) / 100f;
                frame.W = w / 100f;
                frame.H = h / 100f;
                frame.U = x / atlasW;
                // Flips the top-down atlas y into a bottom-up v for the region's lower edge:
                // atlasH 1024, y 100 and regionH 150 give 774 / 1024, about 0.756.
                frame.V = (atlasH - y - regionH) / atlasH;
                frame.CU = regionW / atlasW;
                frame.CV = regionH / atlasH;
                frame.Rotated = rotated;
                // The source size defaults to the frame size, so sw, sh, sx and sy are written for
                // every frame whose size is not zero.
                frame.SW = sourceW / 100f;
                frame.SH = sourceH / 100f;
                frame.SX = trimX / 100f;
                frame.SY = trimY / 100f;
                frame.serialize(sequenceFrames.addItem());
            }
        }

        /// <summary>
        /// Worked case with object "hero" and "hero/hero_walk/3/12.png": the extension goes, the
        /// frame number 12 is dropped, camera 3 is taken, "hero_walk" loses its "hero_" prefix, and
        /// the result is "walk/3".
        /// </summary>
        private static string getTexturePackerSequenceName(string fileName, string objectName)
        {
            string name = fileName.Replace("\\", "/");
            int dot = name.LastIndexOf('.');
            // Only a dot after the last slash counts as an extension, so a dot in a folder name is
            // kept.
            if (dot > name.LastIndexOf('/'))
            {
                name = name.Substring(0, dot);
            }

            List<string> parts = new List<string>(name.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Count == 0)
            {
                return str_idle0.String;
            }

            int camera = -1;
            // A trailing number is removed only while at least three parts remain. So
            // "hero_walk/3/12" drops 12 but keeps "3" as the last part, and the sequence becomes
            // "3" with no camera.
            if (parts.Count >= 3 && isNumber(parts[parts.Count - 1]))
            {
                parts.RemoveAt(parts.Count - 1);
            }
            if (parts.Count >= 3 && isNumber(parts[parts.Count - 1]))
            {
                camera = int.Parse(parts[parts.Count - 1]);
                parts.RemoveAt(parts.Count - 1);
            }

            string last = parts[parts.Count - 1];
            string sequence;
            if (last.StartsWith(objectName + "_", StringComparison.Ordinal))
            {
                sequence = last.Substring(objectName.Length + 1);
            }
            else
            {
                int underscore = last.LastIndexOf('_');
                // A last part without '_' stays the sequence when folders precede it; a lone part
                // without '_' gives idle0.
                sequence = underscore >= 0 ? last.Substring(underscore + 1) : (parts.Count > 1 ? last : str_idle0.String);
            }
            if (string.IsNullOrEmpty(sequence))
            {
                sequence = str_idle0.String;
            }

            return camera >= 0 ? sequence + "/" + camera : sequence;
        }

        private static bool isNumber(string text)
        {
            // An empty part is not a number, so it is never taken as a camera or a frame number.
            if (text.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    return false;
                }
            }
            return true;
        }

        // ---- after the conversion

        private static void processImportedObjects(string localePath)
        {
            List<AnimatorObjectSerializer> compositeParts = new List<AnimatorObjectSerializer>();
            List<AnimatorObjectSerializer> masters = new List<AnimatorObjectSerializer>();

            foreach (KeyValuePair<AnimatorSerializer, string> pair in new List<KeyValuePair<AnimatorSerializer, string>>(mapToWrite))
            {
                AnimatorSerializer aSerializer = pair.Key;
                AnimatorObjectSerializer obj;
                // Only converted files whose atlas names an object of category "object" in
                // objectsMap are handled; the rest are left as written.
                if (!objectsMap.TryGetValue(aSerializer.Atlas, out obj) || obj.Category != "object")
                {
                    continue;
                }

                aMap.a(obj.Name.String, aSerializer);

                // the registry reads the atlas and the format from the object itself
                string filePath = pair.Value;
                // Expects the path to end in MA.txt. For example,
                // "Assets/Resources/en/Animation/hero/heroMA.txt" in locale "Assets/Resources/en"
                // gives the atlas "Animation/hero/hero".
                string atlasPath = filePath.Substring(0, filePath.Length - "MA.txt".Length).Replace(localePath + "/", string.Empty);
                obj.Serializer.add("atlas", atlasPath);
                obj.Serializer.add("format", AnimatorType.meshAnimator.ToString());

                // Must come first: checkSequenceNames and the camera pass below read the
                // SequenceSerializers and SequenceHelpers that wrapping fills.
                wrapSequences(obj);
                checkSequenceNames(obj);

                // A name that getCompositeBaseName resolves to a base marks a part; every other
                // object is a master.
                if (isCompositePart(obj.Name.String))
                {
                    compositeParts.Add(obj);
                }
                else
                {
                    masters.Add(obj);
                }
            }

            // masters get their missing cameras now, parts only as far as their master needed it
            for (int i = 0; i < masters.Count; i++)
            {
                for (int j = 0; j < masters[i].SequenceHelpers.Count; j++)
                {
                    // One helper needing a made camera is enough to flag the whole master.
                    if (processMissedCameras(masters[i].SequenceHelpers[j]))
                    {
                        masters[i].NeedProcessMissedCameras = true;
                    }
                }
            }

            // Registration follows the camera pass, so the registry receives the made cameras; a
            // copy of the values is iterated, so the loop is unaffected if objectsMap changes
            // while objects are registered.
            foreach (AnimatorObjectSerializer obj in new List<AnimatorObjectSerializer>(objectsMap.Values))
            {
                if (obj.Category == "object")
                {
                    AnimatorRegistry.registerNewObject(obj.Serializer, obj.Name, true);
                }
            }

            for (int i = 0; i < compositeParts.Count; i++)
            {
                AnimatorObjectSerializer part = compositeParts[i];
                string partName = part.Name.String;
                PartTypeEnum partType;
                float z;
                int alignment;
                string baseName = getCompositeBaseName(partName, out partType, out z, out alignment);

                Str baseStr = Str.create(baseName);
                AnimatorObjectSerializer master;
                // A part whose base object is not in this locale's objectsMap is logged and
                // skipped, and creates no composite.
                if (!objectsMap.TryGetValue(baseStr, out master) || ReferenceEquals(master, part))
                {
                    Debug.LogError("Composite part " + partName + " has no base object " + baseName);
                    continue;
                }

                bool newComposite = !compositesMap.ContainsKey(baseStr);
                CompositeClass composite = registerPartForComposite(compositesMap, baseStr);
                // Only the first part of a base sets this up: every base sequence joins the
                // composite under "<base>$base" as a normal part at z 0, and the base is queued
                // for renaming.
                if (newComposite)
                {
                    Str baseSubName = Str.create(baseName + BASE_POSTFIX);
                    for (int j = 0; j < master.SequenceSerializers.Count; j++)
                    {
                        composite.addPart(baseSubName, Str.create(master.SequenceSerializers[j].Name), PartTypeEnum.normal, 0f);
                    }
                    toRename.Add(baseStr);
                    toRenameSerializer.Add(aMap.B(baseName));
                }

                for (int j = 0; j < part.SequenceSerializers.Count; j++)
                {
                    // Parts are added by short sequence name, without the camera, while the base
                    // was added by full sequence name.
                    composite.addPart(part.Name, Str.create(part.SequenceSerializers[j].ShortName), partType, z, alignment);
                }
            }
        }

        /// <summary>the sequences the converters wrote straight into the object become known sequence serializers</summary>
        private static void wrapSequences(AnimatorObjectSerializer obj)
        {
            // An object that already has sequence serializers is left as it is, so wrapping twice
            // adds no duplicates.
            if (obj.SequenceSerializers.Count != 0)
            {
                return;
            }
            JsonSerializer.Array sequences = obj.Sequences;
            Dictionary<string, SequenceHelper> helpers = new Dictionary<string, SequenceHelper>();
            for (int i = 0; i < sequences.size(); i++)
            {
                AnimatorSequenceSerializer sequence = new AnimatorSequenceSerializer(sequences.getItem(i));
                obj.SequenceSerializers.Add(sequence);
                // Sequences without a camera are wrapped but not grouped; those with one share a
                // SequenceHelper per short name, which collects their cameras.
                int camera = sequence.Camera;
                if (camera < 0)
                {
                    continue;
                }
                SequenceHelper helper;
                if (!helpers.TryGetValue(sequence.ShortName, out helper))
                {
                    helper = new SequenceHelper(obj, sequence.ShortName);
                    helpers[sequence.ShortName] = helper;
                }
                helper.setup(sequences, camera, sequence);
            }
        }

        private static void checkSequenceNames(AnimatorObjectSerializer obj)
        {
            if (SEQUENCE_DICTIONARY.A() == 0)
            {
                return;
            }
            for (int i = 0; i < obj.SequenceSerializers.Count; i++)
            {
                string name = obj.SequenceSerializers[i].ShortName;
                // The system sequence name is exempt from the dictionary check.
                if (!checkSequenceName(Str.create(name)) && name != str_sysSequenceName.String)
                {
                    Debug.LogError("Animator " + obj.Name + ": sequence name '" + name + "' is not in Config/sequenceDictionary");
                }
            }
        }

        /// <summary>
        /// Makes the cameras a sequence lacks: a missing camera with an original mirror camera gets its frames
        /// flipped, any other the frames of the nearest original camera. True when a camera was made.
        /// </summary>
        internal static bool processMissedCameras(SequenceHelper helper)
        {
            IndexedList<AnimatorSequenceSerializer> cameras = helper.SequencesData;
            int count = getCamerasCount(cameras.getSize());
            // With one camera or none there is nothing to mirror or copy from.
            if (count <= 1)
            {
                return false;
            }

            bool changed = false;
            for (int i = 0; i < count; i++)
            {
                if (cameras.b(i) != null)
                {
                    continue;
                }

                int mirror = i < count ? getMirrorCamera(i, count) : -1;
                // Only an original camera, one with CopyCamera below zero, is mirrored, so a
                // camera made in this pass is never the source of another.
                if (mirror >= 0 && isOriginalCamera(cameras, mirror))
                {
                    copyCameraFlipped(helper, cameras, mirror, i);
                    // The made camera records its source, which also makes it count as
                    // non-original for later indices.
                    cameras.b(i).CopyCamera = mirror;
                    cameras.b(i).NeedProcessMissedCameras = true;
                    cameras.b(mirror).NeedProcessMissedCameras = true;
                    changed = true;
                    continue;
                }

                // Searches outward one step at a time, wrapping around, and tries the lower index
                // first. With 8 cameras and i = 3 it checks 2, 4, 1, 5 and so on.
                int nearest = -1;
                for (int distance = 1; distance < count && nearest < 0; distance++)
                {
                    int before = (i - distance + count) % count;
                    int after = (i + distance) % count;
                    if (isOriginalCamera(cameras, before))
                    {
                        nearest = before;
                    }
                    else if (isOriginalCamera(cameras, after))
                    {
                        nearest = after;
                    }
                }
                // When no original camera exists, the slot stays empty and nothing is reported for
                // it.
                if (nearest >= 0)
                {
                    copyCamera(helper, cameras, nearest, i);
                    changed = true;
                }
            }
            return changed;
        }

        private static bool isOriginalCamera(IndexedList<AnimatorSequenceSerializer> cameras, int index)
        {
            AnimatorSequenceSerializer camera = cameras.b(index);
            return camera != null && camera.CopyCamera < 0;
        }

        private static bool isCompositePart(string objectName)
        {
            PartTypeEnum partType;
            float z;
            int alignment;
            return getCompositeBaseName(objectName, out partType, out z, out alignment) != null;
        }

        /// <summary>the base of a composite part's name (null when the name is not one of a part)</summary>
        private static string getCompositeBaseName(string objectName, out PartTypeEnum partType, out float z, out int alignment)
        {
            // The side is read anywhere in the name, base included. "Right" wins over "Left" when
            // both occur: 1 means right, 2 left, 0 neither.
            alignment = 0;
            if (objectName.Contains("Right"))
            {
                alignment = 1;
            }
            else if (objectName.Contains("Left"))
            {
                alignment = 2;
            }

            // Up/Down names are tried before the technical suffixes, and getIndexForUpDown sets
            // the part type and z for them.
            int index = getIndexForUpDown(objectName, out partType, out z);
            if (index > 0)
            {
                return objectName.Substring(0, index);
            }

            string[] techParts = {"_shadow", "_hotzone", "_bounds"};
            PartTypeEnum[] techTypes = {PartTypeEnum.shadow, PartTypeEnum.hotzone, PartTypeEnum.bounds};
            for (int i = 0; i < techParts.Length; i++)
            {
                index = objectName.IndexOf(techParts[i], StringComparison.Ordinal);
                // The suffix must follow at least one character, so a name starting with "_shadow"
                // is not a part. For example "tree_shadow" gives base "tree", type shadow and z
                // 0.001.
                if (index > 0)
                {
                    partType = techTypes[i];
                    z = partType == PartTypeEnum.shadow ? 0.001f : 0f;
                    return objectName.Substring(0, index);
                }
            }

            partType = PartTypeEnum.normal;
            z = 0f;
            return null;
        }

        private static void processMapping()
        {
            if (MAPPING_REGISTRY.Count == 0)
            {
                return;
            }
            // A single editor serves every mapped object and is cleared once after the loop.
            MeshAnimationEditor editor = new MeshAnimationEditor(null);
            foreach (KeyValuePair<Str, List<AnimatorMappingDataHolder>> pair in MAPPING_REGISTRY)
            {
                AnimatorObjectSerializer original;
                // Mapping entries whose original was not converted in this locale are skipped.
                if (!objectsMap.TryGetValue(pair.Key, out original))
                {
                    continue;
                }
                AnimatorSerializer aSerializer = aMap.B(pair.Key.String);
                if (aSerializer == null)
                {
                    continue;
                }
                mapObject(editor, aSerializer, pair.Value, original);
            }
            editor.ClearEditor();
        }
    }
}
