/*
 * Converts animation sources found under each resource locale's Animation folder (.lua and
 * .tpsheet frame lists, .json sheets and .aml spline XML) into AnimatorSerializer objects, handing
 * each one to mapToWrite together with the MA.txt path beside its source. Importers turn pixel
 * positions and sizes into scene units by dividing by 100 and turn atlas rectangles into u/v/cu/cv
 * fractions of the atlas size. Composite objects gathered in toRename, toRenameSerializer,
 * compositesMap and objectsMap are rebuilt later by postProcessForComposites through a
 * MeshAnimationEditor, which adds one keyframe per part and sequence. Camera helpers and
 * SequenceHelper copy or mirror per-camera sequences. Other helpers write atlas index files and
 * one-frame JSON sheets for lone PNGs. All of this state is static and shared, so every pass runs
 * against the same maps and lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ni.utils.math;
using ni.utils.str;
using ni.game.based;
using ni.serialization;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ni.animation.mesh;
using Application;
using App.Trees;
using App.Events;
using Gameplay;
using Game;
using Callbacks;

namespace ni.animation
{
    public static partial class AnimatorImporter
    {
        //Lua
        private const string BEGIN_SEQUENCE = "texinfo = createTextureInfoEx('";
        /// <summary>
        /// A trimmed line that starts with this text ends a sequence block in a .lua source; the
        /// number after FRAMES on that line becomes the sequence fps.
        /// </summary>
        private const string BEGIN_SEQUENCE_INFO = "addTextureInfoExNodes(texinfo";
        private const string FRAMES = "frames, ";

        /// <summary>
        /// Fallback sequence name: when a part has no sequence matching the composite's sequence, a
        /// part sequence with this name is used instead.
        /// </summary>
        private static readonly Str str_sysSequenceName = Str.create( "system_all" );

        /// <summary>
        /// Reads the number that follows key on one line and divides it by scale. For example, line
        /// "dx=250, dy=40, w=..." with key "dx=" and scale 100 takes "250" and returns 2.5.
        /// </summary>
        private static float getValueFromLua(string line, string key, float scale = 1.0f) {
            int index = line.IndexOf(key, StringComparison.Ordinal) + key.Length;
            // The value ends at the next comma or at the next space. When both follow the key, the
            // nearer one is used.
            int endIndex = line.IndexOf(",", index, StringComparison.Ordinal);
            int endIndex1 = line.IndexOf(" ", index, StringComparison.Ordinal);
            if (endIndex > endIndex1) {
                endIndex = endIndex1;
            }
            return line.Substring(index, endIndex - index).ParseToFloat() / scale;
        }

        /// <summary>
        /// Parses one sequence block whose header is lines[index] and appends it to sequences as
        /// {name, frames, fps}. It returns the index of the line that closed the block, so the
        /// caller's loop moves on from there. When no closing line is found it returns index + 1,
        /// and the frames already added stay in place with no fps.
        /// </summary>
        private static int importMeshAnimatorSequenceFromLua(JsonSerializer.Array sequences, string[] lines, int index) {
            // The name is the text between BEGIN_SEQUENCE and the last three characters of the
            // untrimmed header line.
            string nextLine = lines[index];
            //Parse sequences name
            string name = nextLine.Substring(BEGIN_SEQUENCE.Length, nextLine.Length - BEGIN_SEQUENCE.Length - 3);
            JsonSerializer sequence = sequences.addItem();
            sequence.add("name", name);

            //Parse sequences
            JsonSerializer.Array frames = sequence.addArray("frames", null);
            // Every line after the header that contains "u=" adds one frame until the closing line
            // is reached. Lines that contain "cu=" also match, because "cu=" contains "u=".
            for (int i = index + 1; i < lines.Length; i++) {
                nextLine = lines[i].Trim();
                if (nextLine.StartsWith(BEGIN_SEQUENCE_INFO)) {
                    // fps is the integer between FRAMES and the first ')' on the closing line,
                    // such as "... frames, 24)" giving 24.
                    int indexf = nextLine.IndexOf(FRAMES, StringComparison.Ordinal) + FRAMES.Length;
                    int endIndexf = nextLine.IndexOf(")", StringComparison.Ordinal);
                    int fps = nextLine.Substring(indexf, endIndexf - indexf).ParseToInt();
                    sequence.add("fps", fps);
                    return i;
                } else if (nextLine.Contains("u=")) {
                    // Position and size are divided by 100. The texture coordinates u, v, cu and
                    // cv are taken as written.
                    JsonSerializer frame = frames.addItem();
                    frame.add("px", getValueFromLua(nextLine, "dx=", 100.0f));
                    frame.add("py", getValueFromLua(nextLine, "dy=", 100.0f));
                    frame.add("w", getValueFromLua(nextLine, "w=", 100.0f));
                    frame.add("h", getValueFromLua(nextLine, "h=", 100.0f));
                    frame.add("u", getValueFromLua(nextLine, "u=", 1.0f));
                    frame.add("v", getValueFromLua(nextLine, "v=", 1.0f));
                    frame.add("cu", getValueFromLua(nextLine, "cu=", 1.0f));
                    frame.add("cv", getValueFromLua(nextLine, "cv=", 1.0f));
                }
            }
            return index + 1;
        }

        /// <summary>
        /// Builds a mesh animator with a single object named after the file. Each sequence block in
        /// the .lua text becomes one sequence of that object.
        /// </summary>
        private static void importMeshAnimatorFromLua(string luaFile, Str fileNameWithoutExt, string filePath,
            string atlasPath) {
            AnimatorSerializer aSerializer = new AnimatorSerializer(fileNameWithoutExt, atlasPath,
                AnimatorType.meshAnimator);
            AnimatorObjectSerializer obj = new AnimatorObjectSerializer(fileNameWithoutExt, "object", false, true);
            aSerializer.addObject(obj);

            TextFile luaReader = new TextFile(luaFile);
            // The text is split on '\n' only, so a trailing '\r' stays on each line. The header
            // check trims it, and the frame parsing works on trimmed lines.
            string[] textLines = luaReader.ReadAll().Split('\n');
            for (int i = 0; i < textLines.Length; i++) {
                string luaLine = textLines[i];
                if (luaLine.Trim().StartsWith(BEGIN_SEQUENCE)) {
                    // The callee returns the index of the block's closing line. The loop's i++
                    // then resumes on the line after it, so lines inside a block are never tested
                    // again as headers.
                    i = importMeshAnimatorSequenceFromLua(obj.Sequences, textLines, i);
                }
            }

            mapToWrite.a(aSerializer, filePath);
        }

        /// <summary>
        /// Builds a mesh animator from a .tpsheet. Frames are grouped into sequences named after
        /// the folder that holds each sprite path. Every sequence gets a fixed fps of 30.
        /// </summary>
        private static void importMeshAnimatorFromTPSheet(string tpSheetFile, Str fileNameWithoutExt, string filePath,
            string atlasPath) {
            AnimatorSerializer aSerializer = new AnimatorSerializer(fileNameWithoutExt, atlasPath,
                AnimatorType.meshAnimator);
            AnimatorObjectSerializer obj = new AnimatorObjectSerializer(fileNameWithoutExt, "object", false, true);
            aSerializer.addObject(obj);

            //read TPS file
            TextFile tpsReader = new TextFile(tpSheetFile, Encoding.ASCII);
            string[] textLines = tpsReader.ReadAll().Split('\n');
            // Maps a sequence name to its frames array, so frames from the same folder join one
            // sequence whatever order they appear in.
            Dictionary<string, JsonSerializer.Array> sequences = new Dictionary<string, JsonSerializer.Array>();
            // Stays 1 until a ":size=" line is read. Frame lines before that line therefore keep
            // u, v, cu and cv in pixels rather than fractions.
            float atlasW = 1;
            float atlasH = 1;
            foreach (string textLine in textLines) {
                string line = textLine.Trim();
                // Lines containing this marker are frame lines. A space separates the sprite field
                // from the offset field.
                if (line.Contains("0;0;0;0")) {
                    string[] parts = line.Split(' ');

                    // The sequence name is the path segment just before the last '/'. For
                    // "hero/walk/01;64;0;32;48", indexps points at the '/' before "01", and the
                    // name is "walk".
                    int indexps = parts[0].LastIndexOf("/", StringComparison.Ordinal);
                    int index0 = parts[0].Substring(0, indexps).LastIndexOf("/", StringComparison.Ordinal) + 1;
                    string sequenceName = parts[0].Substring(index0, indexps - index0);

                    JsonSerializer.Array frames;
                    if (sequences.ContainsKey(sequenceName)) {
                        frames = sequences[sequenceName];
                    } else {
                        JsonSerializer sequence = obj.Sequences.addItem();
                        sequence.add("name", sequenceName);
                        sequence.add("fps", 30);
                        frames = sequence.addArray("frames", null);
                        sequences[sequenceName] = frames;
                    }

                    string[] offStrings = parts[1].Split(';');
                    // The first field split on ';' gives path, x, y, width and height at indexes 0
                    // to 4. Offsets come from the second field: x at index 0 and y at index 1.
                    string[] sizeStrings = parts[0].Split(';');

                    JsonSerializer frame = frames.addItem();
                    frame.add("px", offStrings[0].ParseToFloat());
                    frame.add("py", offStrings[1].ParseToFloat());
                    // Size is divided by 100, while u, v, cu and cv are divided by the atlas size.
                    // Width 32 in a 512-wide atlas gives w 0.32 and cu 0.0625.
                    frame.add("w", sizeStrings[3].ParseToFloat() / 100.0f);
                    frame.add("h", sizeStrings[4].ParseToFloat() / 100.0f);
                    frame.add("u", sizeStrings[1].ParseToFloat() / atlasW);
                    frame.add("v", sizeStrings[2].ParseToFloat() / atlasH);
                    frame.add("cu", sizeStrings[3].ParseToFloat() / atlasW);
                    frame.add("cv", sizeStrings[4].ParseToFloat() / atlasH);
                } else if (line.Contains(":size=")) {
                    // Reads the atlas size from text like ":size=512x256", giving atlasW 512 and
                    // atlasH 256.
                    string[] xy = line.Substring(":size=".Length).Trim().Split('x');
                    atlasW = xy[0].ParseToFloat();
                    atlasH = xy[1].ParseToFloat();
                }
            }

            mapToWrite.a(aSerializer, filePath);
        }

        /// <summary>
        /// Returns the CompositeClass stored for objectName. When none exists it creates one and
        /// stores it, so repeated calls for the same name share one instance.
        /// </summary>
        private static CompositeClass registerPartForComposite(Dictionary<Str, CompositeClass> compositesMap,
            Str objectName) {
            CompositeClass partsArray;
            compositesMap.TryGetValue(objectName, out partsArray);
            if (partsArray == null) {
                partsArray = new CompositeClass();
                compositesMap.Add(objectName, partsArray);
            }

            return partsArray;
        }

        /// <summary>
        /// One part of a composite object: its draw-order z, its PartTypeEnum, its alignment mode
        /// and the names of the sequences it owns.
        /// </summary>
        class CompositePart {
            public CompositePart(Str name) { this.name = name; }

            /// <summary>
            /// Matches on the text of the Str, so any Str with equal characters counts. The AABB
            /// alignment in postProcessForComposites instead uses List.IndexOf on sequences, which
            /// relies on Str equality.
            /// </summary>
            public bool hasSequence(string sequenceName) {
                for (int q = 0; q < sequences.Count; q++) {
                    Str sn = sequences[q];
                    if (sequenceName == sn.String) {
                        return true;
                    }
                }
                return false;
            }

            public readonly Str name;
            /// <summary>
            /// Depth offset written as the "z" tween of each keyframe whose part has a sequence. It
            /// comes from getIndexForUpDown when the part is registered.
            /// </summary>
            public float z;
            public PartTypeEnum partType;
            /// <summary>
            /// 0 means no alignment. 1 aligns on the maximum x of the bounding boxes, and any other
            /// non-zero value aligns on the minimum x.
            /// </summary>
            public int alignment;
            public readonly List<Str> sequences = new List<Str>();
        }

        /// <summary>
        /// Collects the parts of one composite object. Parts are kept in insertion order, and that
        /// order is the order in which postProcessForComposites adds them and writes their
        /// keyframes.
        /// </summary>
        class CompositeClass {
            /// <summary>
            /// Adds sequenceName to the part called partName and creates the part if needed.
            /// partType, z and alignment are taken only when the part is created, so later calls
            /// for the same part ignore them.
            /// </summary>
            public void addPart(Str partName, Str sequenceName, PartTypeEnum partType, float z, int alignment = 0) {
                CompositePart part = null;
                for (int i = 0; i < myParts.Count; i++) {
                    // Parts are matched by reference to the Str object, not by its text. The loop
                    // does not stop at the first hit, so when several parts match, the last one is
                    // used.
                    if (ReferenceEquals(myParts[i].name, partName)) {
                        part = myParts[i];
                    }
                }

                if (part == null) {
                    part = new CompositePart(partName);
                    part.partType = partType;
                    part.z = z;
                    part.alignment = alignment;
                    myParts.Add(part);
                }

                // IndexOf keeps each sequence at most once per part.
                if (part.sequences.IndexOf(sequenceName) == -1) {
                    part.sequences.Add(sequenceName);
                }
            }

            /// <summary>
            /// Read directly by postProcessForComposites, which walks it twice: once to add parts
            /// to the editor and once to write keyframes.
            /// </summary>
            public readonly List<CompositePart> myParts = new List<CompositePart>();
        }

        /// <summary>
        /// Shared buffer for validateFilename; it is cleared at the start of every call.
        /// </summary>
        private static readonly StringBuilder myStringBuilder = new StringBuilder();

        /// <summary>
        /// Finds the first of "Up", "Fup" or "Down" in objectName, checked in that order, and
        /// returns its index, or -1 when none is present. It also sets the part type and a small z
        /// offset. With "Up", a postfix of 2 gives z = -0.0001 * 3 = -0.0003. With "Down", a
        /// postfix of 1 gives z = +0.0002. With "Fup" z is always -0.0001. With no marker z is 0
        /// and the type is normal.
        /// </summary>
        private static int getIndexForUpDown(string objectName, out PartTypeEnum partType, out float z) {
            // The match is ordinal and case-sensitive. "Fup" has a lowercase 'u', so it never
            // matches this first test.
            int upIndex = objectName.IndexOf("Up", StringComparison.Ordinal);
            if (upIndex != -1) {
                z = -0.0001f * (objectName.readIntPostfix(upIndex + 2) + 1);
                partType = PartTypeEnum.up;
                return upIndex;
            }

            upIndex = objectName.IndexOf("Fup", StringComparison.Ordinal);
            if (upIndex != -1) {
                z = -0.0001f;
                partType = PartTypeEnum.fup;
                return upIndex;
            }

            upIndex = objectName.IndexOf("Down", StringComparison.Ordinal);
            if (upIndex != -1) {
                z = 0.0001f * (objectName.readIntPostfix(upIndex + 4) + 1);
                partType = PartTypeEnum.normal;
                return upIndex;
            }

            z = 0.0f;
            partType = PartTypeEnum.normal;
            return upIndex;
        }

        /// <summary>
        /// Returns filename with every character removed except letters, digits, '_', '/', '-', ' '
        /// and '.'. For example "my#file(1).png" becomes "myfile1.png". An empty input gives an
        /// empty string.
        /// </summary>
        private static string validateFilename(string filename) {
            myStringBuilder.Clear();
            for (int i = 0; i < filename.Length; i++) {
                char c = filename[i];
                if (char.IsLetter(c) || char.IsDigit(c) || (c == '_' || c == '/' || c == '-' || c == ' ' || c == '.'))
                    myStringBuilder.Append(c);
            }

            return myStringBuilder.ToString();
        }

        /// <summary>
        /// Kept in step with toRenameSerializer: entry i here is the full composite name, and entry
        /// i there is the serializer its rebuilt object is added to.
        /// </summary>
        private static readonly List<Str> toRename = new List<Str>();

        /// <summary>
        /// Looked up by composite full name in postProcessForComposites. A non-null result replaces
        /// the default parent serializer from toRenameSerializer.
        /// </summary>
        private static readonly KeyValueMap<string, AnimatorSerializer> aMap = new KeyValueMap<string, AnimatorSerializer>();
        /// <summary>
        /// Every importer in this file passes its finished AnimatorSerializer, together with the
        /// MA.txt output path, to this map.
        /// </summary>
        private static readonly KeyValueMap<AnimatorSerializer, string> mapToWrite = new KeyValueMap<AnimatorSerializer, string>();
        private static readonly List<AnimatorSerializer> toRenameSerializer = new List<AnimatorSerializer>();

        /// <summary>
        /// Composite name to its parts, filled through registerPartForComposite.
        /// postProcessForComposites indexes it directly by every name in toRename, so each such
        /// name must have an entry.
        /// </summary>
        private static readonly Dictionary<Str, CompositeClass> compositesMap = new Dictionary<Str, CompositeClass>();
        /// <summary>
        /// Object name to object serializer. postProcessForComposites reads each part from it,
        /// stores the renamed base under its "$base" name and finally replaces the composite name's
        /// entry with the rebuilt object.
        /// </summary>
        private static readonly Dictionary<Str, AnimatorObjectSerializer> objectsMap =
            new Dictionary<Str, AnimatorObjectSerializer>();

        /// <summary>
        /// Rebuilds every queued composite. For each name in toRename, the original object is
        /// renamed to name + "$base", registered, and loaded into one shared MeshAnimationEditor.
        /// Every other part is added to the editor. The editor is then saved as a new object under
        /// the original name. Each sequence of that new object gets one keyframe per visible part,
        /// choosing which part sequence to play, plus z, play/visible or stop/invisible commands.
        /// The result is added to the parent serializer.
        /// </summary>
        private static void postProcessForComposites() {
            // The renderer cache is cleared and the current locale is passed to Game2.Platform.A
            // before the editor is created.
            RendererHolder.clearCache();
            Game2.Platform.A(Configuration.GetLocale());
            MeshAnimationEditor editor = new MeshAnimationEditor(null);
            for (int index = 0; index < toRename.Count; index++) {
                AnimatorSerializer parentSerializer = toRenameSerializer[index];
                Str fullName = toRename[index];
                // When this lookup yields a serializer, it receives the rebuilt object instead of
                // the parent queued alongside the name.
                AnimatorSerializer custom = aMap.B(fullName.String);

                if (custom != null) parentSerializer = custom;

                // Names with no imported object are logged and skipped, so a missing part source
                // does not stop the other composites.
                if (!objectsMap.ContainsKey(fullName)) {
                    Debug.LogError("Невозможно заипортировать объект: " + fullName);

                    continue;
                }

                AnimatorObjectSerializer serializerOrigin = objectsMap[fullName];

                // Renaming frees the original name for the composite saved later by
                // editor.SaveAnimator. The base stays reachable in objectsMap under both the
                // "$base" name and, until it is replaced further down, the original name.
                Str subName = Str.create(fullName + "$base");
                serializerOrigin.Name = subName;
                objectsMap[subName] = serializerOrigin;
                string prevCategory = serializerOrigin.Category;
                serializerOrigin.Category = "z";
                // Не пишем! Потому что его нету в данном serializer-е!
                AnimatorRegistry.registerNewObject(serializerOrigin.Serializer, serializerOrigin.Name, true);
                editor.LoadAnimator(serializerOrigin.Name);

                // Throws KeyNotFoundException if the name was queued without any registered parts.
                CompositeClass composite = compositesMap[fullName];
                // First pass: every part except the base is added to the editor, and every part,
                // base included, is moved to category "z".
                for (int i = 0; i < composite.myParts.Count; i++) {
                    CompositePart part = composite.myParts[i];
                    // Compares Str references, so only the exact Str instance assigned as the base
                    // name is skipped.
                    if (!ReferenceEquals(part.name, serializerOrigin.Name))
                        editor.AddPart(part.name, part.name, part.partType, false);

                    // Every part name must be present in objectsMap, or this indexer throws.
                    AnimatorObjectSerializer serializeData = objectsMap[part.name];

                    // Заставим элементы составного анимератора относиться ко всем категориям
                    serializeData.Category = "z";

                    // Размер массива секвенсеров до копирования камер
                    int oldSeqSize = serializeData.SequenceSerializers.Count;
                    // Если в мастер аниматоре были обработаны отсутствующих камер,
                    // то для каждого суб анимератора должны быть сделаны те же действия
                    if (serializerOrigin.NeedProcessMissedCameras) {
                        // Only base sequences flagged by copyCamera are considered. For each one,
                        // the part is queried by short name first and then by the fallback
                        // sequence name, within its first oldSeqSize sequences.
                        int lenSq = serializerOrigin.SequenceSerializers.Count;
                        for (int j = 0; j < lenSq; j++) {
                            AnimatorSequenceSerializer sequenceSerializers = serializerOrigin.SequenceSerializers[j];
                            if (!sequenceSerializers.NeedProcessMissedCameras) continue;

                            if (!serializeData.hasSequenceByShortName(sequenceSerializers.ShortName, oldSeqSize)) {
                                serializeData.hasSequenceByShortName(str_sysSequenceName.String, oldSeqSize);
                            }
                        }
                    }
                }

                // Добавим последовательность в составной объект
                AnimatorObjectSerializer avgObject = editor.SaveAnimator(fullName, prevCategory, false);
                // Marks the saved composite as imported before it replaces the original name in
                // objectsMap.
                avgObject.Serializer.add("import", true);
                objectsMap[fullName] = avgObject;

                // The sequences of the saved composite drive the second pass: each one gets a
                // keyframe for every remaining part.
                List<AnimatorSequenceSerializer> avgSequenceSerializers = avgObject.SequenceSerializers;
                for (int i = 0; i < composite.myParts.Count; i++) {
                    CompositePart part = composite.myParts[i];
                    // The base part is driven by the composite itself and gets no keyframe of its
                    // own.
                    if (ReferenceEquals(part.name, serializerOrigin.Name)) continue;

                    // Parts whose names contain "bounds" or "hotzone" get no keyframes at all.
                    if (part.name.String.Contains("bounds") || part.name.String.Contains("hotzone")) {
                        continue;
                    }

                    int len = avgSequenceSerializers.Count;
                    for (int j = 0; j < len; j++) {
                        AnimatorSequenceSerializer SequenceSerializer = avgSequenceSerializers[j];
                        // Sequence names have the form "sequence/number". names[0] is the sequence
                        // and names[1], when present, is passed as the keyframe's last argument;
                        // without it, 6 is used.
                        string[] names = SequenceSerializer.Name.Split('/');
                        string sequenceName = names[0];

                        // If the part lacks the sequence, the fallback sequence is tried. For
                        // "run/2" on a part owning only "system_all", the keyframe plays
                        // "system_all" and is marked visible.
                        bool hasSequence = part.hasSequence(sequenceName);

                        if (!hasSequence) {
                            hasSequence = part.hasSequence(str_sysSequenceName.String);
                            if (hasSequence) sequenceName = str_sysSequenceName.String;
                        }

                        // Shadow parts follow extra rules driven by the New, Del, In and Out
                        // suffixes in the composite's sequence name.
                        if (part.name.String.Contains("shadow")) {
                            bool isNew = names[0].Contains("New");
                            bool isDel = names[0].Contains("Del");
                            bool isIn = names[0].Contains("In");
                            bool isOut = names[0].Contains("Out");
                            // For a plain sequence name, when the part lacks any of its four
                            // suffixed variants, the part's own plain sequence is chosen, then the
                            // fallback, and otherwise the literal "<no sequence>". hasSequence
                            // keeps the value set above.
                            if (!isIn && !isOut && !isNew && !isDel) {
                                if (!part.hasSequence(names[0] + "In") || !part.hasSequence(names[0] + "Out") ||
                                    !part.hasSequence(names[0] + "New") || !part.hasSequence(names[0] + "Del")) {
                                    if (part.hasSequence(names[0])) {
                                        sequenceName = names[0];
                                    } else if (part.hasSequence(str_sysSequenceName.String)) {
                                        sequenceName = str_sysSequenceName.String;
                                    } else {
                                        sequenceName = "<no sequence>";
                                    }
                                }
                            } else {
                                // For a suffixed name the part lacks, every occurrence of the
                                // suffix is removed and that sequence is preferred over the
                                // fallback. For "idleNew/3" on a part with "idle", the keyframe
                                // plays "idle", is visible, and gets 3 as its last argument.
                                if (isNew) {
                                    if (!part.hasSequence(names[0])) {
                                        string name = names[0].Replace("New", "");
                                        if (part.hasSequence(name)) {
                                            sequenceName = name;
                                            hasSequence = true;
                                        } else {
                                            if (part.hasSequence(str_sysSequenceName.String)) {
                                                sequenceName = str_sysSequenceName.String;
                                                hasSequence = true;
                                            }
                                        }
                                    }
                                } else if (isIn) {
                                    if (!part.hasSequence(names[0])) {
                                        string name = names[0].Replace("In", "");
                                        if (part.hasSequence(name)) {
                                            sequenceName = name;
                                            hasSequence = true;
                                        } else {
                                            if (part.hasSequence(str_sysSequenceName.String)) {
                                                sequenceName = str_sysSequenceName.String;
                                                hasSequence = true;
                                            }
                                        }
                                    }
                                } else if (isDel) {
                                    if (!part.hasSequence(names[0])) {
                                        string name = names[0].Replace("Del", "");
                                        if (part.hasSequence(name)) {
                                            sequenceName = name;
                                            hasSequence = true;
                                        } else {
                                            if (part.hasSequence(str_sysSequenceName.String)) {
                                                sequenceName = str_sysSequenceName.String;
                                                hasSequence = true;
                                            }
                                        }
                                    }
                                } else if (isOut) {
                                    if (!part.hasSequence(names[0])) {
                                        string name = names[0].Replace("Out", "");
                                        if (part.hasSequence(name)) {
                                            sequenceName = name;
                                            hasSequence = true;
                                        } else {
                                            if (part.hasSequence(str_sysSequenceName.String)) {
                                                sequenceName = str_sysSequenceName.String;
                                                hasSequence = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Stays null unless an aligned keyframe is created below, in which case
                        // the general keyframe is skipped.
                        AnimatorKeyFrameSerializer kfs = null;
                        // Alignment applies only when the part lists the full sequence name
                        // including the "/number" suffix.
                        if (part.alignment != 0 && part.sequences.IndexOf(Str.create(SequenceSerializer.Name)) != -1) {
                            // The base part is forced to this sequence at frame 0, so its bounding
                            // box is measured on that frame.
                            var mainPart = editor.GetMeshAnimator().getPart(subName);
                            var mCore5 = mainPart.getEntity().a<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                            mCore5.MeshAnimator.setSequence(Str.create(SequenceSerializer.Name), SequenceSwitchType.Force);
                            mCore5.MeshAnimator.setFrame(0);
                            var secondaryPart = editor.GetMeshAnimator().getPart(part.name);

                            if (mainPart != null && secondaryPart != null) {
                                // The x tween places the part from the sum of both maximum x
                                // values when alignment is 1, and from the sum of both minimum x
                                // values otherwise. For maxima of 0.5 and 1.2, x is 1.7.
                                var S1 = mainPart.calculateMaxAABB();
                                var S2 = secondaryPart.calculateMaxAABB();

                                // Aligned keyframes always use 6 as their last argument, whatever
                                // suffix the sequence name has.
                                kfs = new AnimatorKeyFrameSerializer(0, part.name, Str.create(sequenceName), 6);
                                SequenceSerializer.addKeyFrame(kfs);
                                float px;
                                if (part.alignment == 1) {
                                    px = S2.max.x + S1.max.x;
                                } else {
                                    px = S2.min.x + S1.min.x;
                                }
                                kfs.Tweens.addItem().add("x", px);
                            }
                        }

                        if (kfs == null) {
                            // int.Parse throws when the text after '/' is not an integer, which
                            // ends the whole post-process.
                            kfs = new AnimatorKeyFrameSerializer(0, part.name, Str.create(sequenceName), names.Length > 1 ? int.Parse(names[1]) : 6);
                            SequenceSerializer.addKeyFrame(kfs);
                        }
                        // Every keyframe, aligned or not, ends with either the z tween plus play
                        // and visible, or stop and invisible.
                        if (hasSequence) {
                            kfs.Tweens.addItem().add("z", part.z);
                            kfs.Commands.addItem().add("command", "play");
                            kfs.Commands.addItem().add("command", "visible");
                        }
                        else {
                            kfs.Commands.addItem().add("command", "stop");
                            kfs.Commands.addItem().add("command", "invisible");
                        }
                    }
                }

                // The rebuilt composite joins its parent serializer only after all its keyframes
                // have been written.
                parentSerializer.addObject(avgObject);
            }
            // Runs once after every composite has been processed, because one editor instance is
            // shared by all of them.
            editor.ClearEditor();
        }

        /// <summary>
        /// Resource path of the JSON read by loadMappingRegistry.
        /// </summary>
        private static readonly Str strConfigMeshAnimatorMapping = Str.create("Config/meshAnimatorMapping");
        /// <summary>
        /// Source object name to the list of mappings declared for it. Several entries with the
        /// same name add to one list.
        /// </summary>
        private static readonly Dictionary<Str, List<AnimatorMappingDataHolder>> MAPPING_REGISTRY =
            new Dictionary<Str, List<AnimatorMappingDataHolder>>();

        /// <summary>
        /// Prefixes read from Config/sequenceDictionary. checkSequenceName tests sequence names
        /// against them.
        /// </summary>
        private static readonly IndexedList<string> SEQUENCE_DICTIONARY = new IndexedList<string>(8);

        /// <summary>
        /// Loads both configuration files into the static registries. Each entry is appended, so
        /// calling this again adds every entry a second time.
        /// </summary>
        public static void loadMappingRegistry() {
            // A missing dictionary or one without a "sequences" array is skipped, and loading goes
            // on to the mapping file.
            JsonSerializer dict = JsonSerializer.createFromTextFile(Str.create( "Config/sequenceDictionary" ), true);
            if (dict != null) {
                JsonSerializer.Array sequences = dict.getArray("sequences");
                if (sequences != null) {
                    for (int i = 0; i < sequences.size(); i++) {
                        JsonSerializer item = sequences.getItem(i);
                        SEQUENCE_DICTIONARY.b(item.getString("name", ""));
                    }
                }
            }
            
            // Without the mapping file the method returns after the dictionary step and
            // MAPPING_REGISTRY stays unchanged.
            JsonSerializer array = JsonSerializer.createFromTextFile(strConfigMeshAnimatorMapping, false);
            if (array == null) return;
            
            JsonSerializer.Array animatorMapping = array.getArray("animatorMapping");
            for (int i = 0; i < animatorMapping.size(); i++) {
                Str name = animatorMapping.getItem(i).getStr("name");
                Str targetName = animatorMapping.getItem(i).getStr("targetName");
                Str targetCategory = animatorMapping.getItem(i).getStr("targetCategory");
                Str hideIntoCategory = animatorMapping.getItem(i).getStr("hideIntoCategory");

                // sequenceMapping stays null when an entry has no "sequences" array. Otherwise it
                // pairs each "name" with its "targetName".
                var sequences = animatorMapping.getItem(i).getArray("sequences");
                KeyValueMap<Str, Str> sequenceMapping = null;
                if (sequences != null) {
                    sequenceMapping = new KeyValueMap<Str, Str>();
                    for (int q = 0; q < sequences.size(); q++) {
                        sequenceMapping.a(sequences.getItem(q).getStr("name"),
                            sequences.getItem(q).getStr("targetName"));
                    }
                }

                if (!MAPPING_REGISTRY.ContainsKey(name)) {
                    MAPPING_REGISTRY.Add(name, new List<AnimatorMappingDataHolder>());
                }
                MAPPING_REGISTRY[name].Add(new AnimatorMappingDataHolder(name, targetName, targetCategory, hideIntoCategory,
                    sequenceMapping));
            }
        }

        // Лимиты по камерам
        private const int Normal = 8;
        /// <summary>
        /// Camera counts are always rounded up to one of these limits: 8, 16 or 24.
        /// </summary>
        private const int Big = 16;
        private const int Many = 24;

        /// <summary>
        /// Each table has one entry per camera of its size and is indexed by camera number. Entries
        /// of -1 are returned to the caller unchanged.
        /// </summary>
        private static readonly int[] mirrorCamera8 = {4, 3, -1, 1, 0, 7, -1, 5};
        private static readonly int[] mirrorCamera16 = {8, 7, 6, 5, -1, 3, 2, 1, 0, 15, 14, 13, -1, 11, 10, 9};

        private static readonly int[] mirrorCamera24 = {
            12, 11, 10, 9, 8, 7, -1, 5, 4, 3, 2, 1, 0, 23, 22, 21, 20, 19, -1, 17, 16, 15, 14, 13
        };

        /// <summary>
        /// Rounds a sequence count up to a camera-count bucket: 2 to 8 gives 8, 9 to 16 gives 16,
        /// and above 16 gives 24. 0, 1 and negative sizes give 1. For example, 5 gives 8 and 12
        /// gives 16.
        /// </summary>
        public static int getCamerasCount(int arraySize) {
            if (arraySize > 1 && arraySize <= Normal) {
                return Normal;
            } else if (arraySize > Normal && arraySize <= Big) {
                return Big;
            } else if (arraySize > Big) {
                return Many;
            }

            return 1;
        }

        /// <summary>
        /// Looks up camera index in the table whose size equals count. An index outside that table
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static int getMirrorCamera(int index, int count) {
            switch (count) {
                case Normal: return mirrorCamera8[index];
                case Big: return mirrorCamera16[index];
                case Many: return mirrorCamera24[index];
            }

            // Any count other than 8, 16 or 24 throws here, including the 1 that getCamerasCount
            // returns for small arrays.
            throw new StateException("Invalid cameras count: " + count);
        }

        //Mapping
        private static void mapObject(MeshAnimationEditor editor, AnimatorSerializer aSerializer,
            List<AnimatorMappingDataHolder> animatorMappingDataHolders, AnimatorObjectSerializer originalSerializer) {
            // For each mapping, the original object is loaded again and saved under the mapping's
            // target name and category, and the saved copy is added to aSerializer.
            for (int j = 0; j < animatorMappingDataHolders.Count; j++) {
                editor.LoadAnimator(originalSerializer.Name);
                AnimatorObjectSerializer derrivedFromOriginal =
                    editor.SaveAnimator(animatorMappingDataHolders[j].myTargetName, animatorMappingDataHolders[j].myTargetCategory.String, false);

                // When a hide category is given, the original object is moved into it. With
                // several mappings, the last one that has a hide category decides the final
                // category.
                if (!Str.isNullOrEmpty(animatorMappingDataHolders[j].myHideIntoCategory)) {
                    originalSerializer.Category = animatorMappingDataHolders[j].myHideIntoCategory.String;
                }

                aSerializer.addObject(derrivedFromOriginal);
            }
        }

        /// <summary>
        /// Connects one object serializer with the JSON sequence array it writes to and a
        /// per-camera index of sequence serializers. The constructor stores the helper on the
        /// object serializer, and setup must run before addCamera, because addCamera appends to the
        /// array that setup stores.
        /// </summary>
        public class SequenceHelper {
            private JsonSerializer.Array mySequences;

            private readonly IndexedList<AnimatorSequenceSerializer> mySequencesData =
                new IndexedList<AnimatorSequenceSerializer>(8);

            public SequenceHelper(AnimatorObjectSerializer objSerializer, string sequenceName) {
                ObjSerializer = objSerializer;
                ObjSerializer.SequenceHelper = this;
                SequenceName = sequenceName;
            }

            public void setup(JsonSerializer.Array sequences, int camera,
                AnimatorSequenceSerializer sequenceSerializer) {
                mySequences = sequences;
                // Records the sequence serializer supplied for this camera and keeps the sequences
                // array that later addCamera calls append to.
                mySequencesData.B(camera, sequenceSerializer);
            }

            /// <summary>
            /// Appends an empty JSON item for a new camera and creates a matching
            /// AnimatorSequenceSerializer, which is recorded for that camera and added to the
            /// object. The caller fills the returned item.
            /// </summary>
            public JsonSerializer addCamera(int camera, string name, int FPS) {
                JsonSerializer arrayItem = mySequences.addItem();

                AnimatorSequenceSerializer sq = new AnimatorSequenceSerializer(ObjSerializer, name, FPS);
                mySequencesData.B(camera, sq);

                ObjSerializer.SequenceSerializers.Add(sq);
                return arrayItem;
            }

            public AnimatorObjectSerializer ObjSerializer { get; }

            public string SequenceName { get; set; }

            public IndexedList<AnimatorSequenceSerializer> SequencesData => mySequencesData;
        }

        /// <summary>
        /// Copies camera a into a new camera b, mirrored horizontally. The new sequence is named
        /// "&lt;prefix of a&gt;/b", so "walk/2" copied to 6 becomes "walk/6". Unlike copyCamera, it
        /// sets neither CopyCamera nor NeedProcessMissedCameras.
        /// </summary>
        private static void copyCameraFlipped(SequenceHelper sequenceHelper, IndexedList<AnimatorSequenceSerializer> cameras, int a, int b) {
            // Returns without doing anything when camera a has no sequence.
            if (cameras.b(a) == null) return;

            string name = cameras.b( a ).Name.Split( '/' )[0] + "/" + b;

            JsonSerializer arrayItem = sequenceHelper.addCamera(b, name, cameras.b(a).FPS);
            arrayItem.add("name", name);
            arrayItem.add("fps", cameras.b(a).FPS);
            JsonSerializer.Array frames = cameras.b(a).Frames;
            JsonSerializer.Array outframes = arrayItem.addArray("frames", null);
            for (int j = 0; j < frames.size(); j++) {
                JsonSerializer src = frames.getItem(j);

                JsonSerializer currFrame = outframes.addItem();
                float px = src.getFloat("px", 0);
                float w = src.getFloat("w", 0);
                float py = src.getFloat("py", 0);
                float h = src.getFloat("h", 0);
                currFrame.add("w", w);
                currFrame.add("h", h);
                if (src.getInt("r", 0) == 1) {
                    // The pivot is mirrored inside the frame: px becomes w - px, so px 0.1 in a
                    // frame with w 0.5 becomes 0.4.
                    currFrame.add("px", w - px);
                    currFrame.add("py", py);
                    currFrame.add("r", 1);

                    currFrame.add("u", src.getFloat("u", 0));
                    // Rotated frames (r == 1) are flipped along v: v moves to the far edge and cv
                    // is negated.
                    currFrame.add("v", src.getFloat("v", 0) + src.getFloat("cv", 0));
                    currFrame.add("cu", src.getFloat("cu", 0));
                    currFrame.add("cv", -src.getFloat("cv", 0));
                } else {
                    currFrame.add("px", w - px);
                    currFrame.add("py", py);

                    // Unrotated frames are flipped along u: u moves to the far edge and cu is
                    // negated. For u 0.25 and cu 0.1, u becomes 0.35 and cu becomes -0.1.
                    var u = src.getFloat("u", 0);
                    var chas = src.getFloat("cu", 0);
                    currFrame.add("u", u + chas);
                    currFrame.add("v", src.getFloat("v", 0));
                    currFrame.add("cu", -src.getFloat("cu", 0));
                    currFrame.add("cv", src.getFloat("cv", 0));
                }
            }
        }

        /// <summary>
        /// Copies camera a into a new camera b frame by frame with no change, naming it like
        /// copyCameraFlipped does. It then records the source on camera b and flags both cameras so
        /// postProcessForComposites repeats the missed-camera handling for composite parts.
        /// </summary>
        public static void copyCamera(SequenceHelper sequenceHelper, IndexedList<AnimatorSequenceSerializer> cameras, int a, int b) {
            if (cameras.b(a) == null) return;

            string name = cameras.b( a ).Name.Split( '/' )[0] + "/" + b;

            JsonSerializer arrayItem = sequenceHelper.addCamera(b, name, cameras.b(a).FPS);
            arrayItem.add("name", name);
            arrayItem.add("fps", cameras.b(a).FPS);
            JsonSerializer.Array frames = cameras.b(a).Frames;
            JsonSerializer.Array outframes = arrayItem.addArray("frames", null);
            for (int j = 0; j < frames.size(); j++) {
                JsonSerializer src = frames.getItem(j);

                JsonSerializer currFrame = outframes.addItem();
                currFrame.add("px", src.getFloat("px", 0));
                currFrame.add("py", src.getFloat("py", 0));
                currFrame.add("w", src.getFloat("w", 0));
                currFrame.add("h", src.getFloat("h", 0));
                currFrame.add("r", src.getInt("r", 0));
                currFrame.add("u", src.getFloat("u", 0));
                currFrame.add("v", src.getFloat("v", 0));
                currFrame.add("cu", src.getFloat("cu", 0));
                currFrame.add("cv", src.getFloat("cv", 0));
            }

            // Camera b must exist in cameras by this point, or this line throws.
            cameras.b(b).CopyCamera = a;
            cameras.b(a).NeedProcessMissedCameras = true;
            cameras.b(b).NeedProcessMissedCameras = true;
        }

        /// <summary>
        /// Returns the camera number written in a sequence name part. Any exception thrown by
        /// ParseToInt gives -1 instead.
        /// </summary>
        private static int parseCamera(string sequenceNamePart) {
            try {
                return sequenceNamePart.ParseToInt();
            } catch (Exception) { }

            return -1;
        }

        /// <summary>
        /// A spine animator gets a single "spine" object named after the atlas and no sequences.
        /// </summary>
        private static void importSpineAnimatorFromJSON(AnimatorSerializer aSerializer) {
            AnimatorObjectSerializer obj = new AnimatorObjectSerializer(aSerializer.Atlas, "spine", false, true);
            aSerializer.addObject(obj);
        }

        /// <summary>
        /// A .json source is treated as a mesh sheet when it has a "meta" object, and as a spine
        /// animator otherwise. The one-frame sheets written by prepareOneFrameAnimators contain
        /// "meta", so they take the mesh path.
        /// </summary>
        private static void importMeshAnimatorFromJSONs(string jsonFile, Str fileNameWithoutExt, string filePath,
            string atlasPath) {
            TextFile jsonReader = new TextFile(jsonFile, Encoding.ASCII);
            string text = jsonReader.ReadAll();
            
            JsonSerializer serializer = new JsonSerializer();
            serializer.unSerialize(text);
            AnimatorSerializer aSerializer;
            if (serializer.getObject("meta") != null) {
                aSerializer = new AnimatorSerializer(fileNameWithoutExt, atlasPath, AnimatorType.meshAnimator);
                importMeshAnimatorFromJSON_TexturePacker(serializer, aSerializer);
            } else {
                aSerializer = new AnimatorSerializer(fileNameWithoutExt, atlasPath, AnimatorType.spineAnimator);
                importSpineAnimatorFromJSON(aSerializer);
            }

            mapToWrite.a(aSerializer, filePath);
        }

        /// <summary>
        /// Adds the path of one MA.txt file to atlasesArray. Files that fail validation, or that
        /// lack atlas, ver or format, are skipped.
        /// </summary>
        private static void processMeshAnimatorFile(string txtFile, string localePath, JsonSerializer.Array atlasesArray) {
            TextFile jsonReader = new TextFile(txtFile);
            string text = jsonReader.ReadAll();

            JsonSerializer serializer = new JsonSerializer();
            serializer.unSerialize(text);
            if (!serializer.validate()) {
                return;
            }

            if (serializer.getString("atlas", "") == null
                || serializer.getString("ver", "") == null
                || serializer.getString("format", "") == null) {
                return;
            }

            string atlas = serializer.getString("atlas", "");
            // Without an atlas value, the file name without its extension, minus its last two
            // characters, is used, so "heroMA" gives "hero". A file with no name is skipped.
            if (string.IsNullOrEmpty(atlas)) {
                atlas = Path.GetFileNameWithoutExtension(txtFile);
                if (string.IsNullOrEmpty(atlas)) {
                    return;
                }

                atlas = atlas.Substring(0, atlas.Length - 2);
            }

            // Removes the last six characters, matching the "MA.txt" suffix that importAnimation
            // gives its outputs.
            txtFile = txtFile.Substring(0, txtFile.Length - 6);
            if (string.IsNullOrEmpty(txtFile)) {
                return;
            }

            // Stores the path relative to the locale. With localePath "Assets/Resources/Common",
            // the file "Assets/Resources/Common/Animation/hero/heroMA.txt" is listed as
            // "Animation/hero/hero".
            txtFile = txtFile.Replace(localePath + "/", string.Empty);
            
            atlasesArray.addItem().add("path", txtFile);
        }

        /// <summary>
        /// Writes the "points" array of one moving part. Each "pos" child becomes one point, made
        /// relative to the node that myNodesStack.A() returns: its px, its h minus py, and its ox
        /// and oy offsets.
        /// </summary>
        private static void importSplineAnimatorFromXMLsMovingPart(JsonSerializer serializer, XmlNode movingPart, Texture2D tex) {
            
            JsonSerializer.Array points = serializer.addArray("points", null);
            XmlNodeList pointsList = movingPart.ChildNodes;
            // Only the first nested "movingPart" child triggers recursion. That call is given the
            // enclosing movingPart, so it already walks every nested movingPart child, and running
            // it again would add the images twice.
            bool nestedDone = false;
            for (int i = 0; i < pointsList.Count; i++) {
                XmlNode point = pointsList.Item(i);
                if (point == null) continue;

                if (point.Name == "pos") {
                    XmlAttributeCollection attr = point.Attributes;
                    if (attr != null) {
                        JsonSerializer lastNode = myNodesStack.A();

                        float px = lastNode.getFloat("px", 0);
                        // y is measured from the bottom of the enclosing node, so its py is
                        // subtracted from its height.
                        float py = lastNode.getFloat("h", 0) - lastNode.getFloat("py", 0);
                        float ox = lastNode.getFloat("ox", 0);
                        float oy = lastNode.getFloat("oy", 0);
                        JsonSerializer nextPoint = points.addItem();
                        // Each attribute is written only when present and non-empty, except x and
                        // y, which fall back to 0 before the offsets are applied.
                        if (attr["time"] != null &&
                            !string.IsNullOrEmpty(attr["time"].Value)) {
                            nextPoint.add("t",
                                attr["time"].Value.ParseToFloat());
                        }

                        // For x 250 with px 0.5 and ox 0.1, the point's x is 2.5 - 0.5 - 0.1 =
                        // 1.9.
                        if (attr["x"] != null && !string.IsNullOrEmpty(attr["x"].Value)) {
                            nextPoint.add("x",
                                attr["x"].Value.ParseToFloat() / 100 - px - ox);
                        } else {
                            nextPoint.add("x", 0 - px - ox);
                        }

                        // The y axis is inverted: y is negated before the offsets are added.
                        if (attr["y"] != null && !string.IsNullOrEmpty(attr["y"].Value)) {
                            nextPoint.add("y",
                                -attr["y"].Value.ParseToFloat() / 100 + py + oy);
                        } else {
                            nextPoint.add("y", 0 + py + oy);
                        }

                        // The angle is negated and multiplied by Mathf.Rad2Deg, converting radians
                        // to degrees.
                        if (attr["angle"] != null && !string.IsNullOrEmpty(attr["angle"].Value)) {
                            nextPoint.add("r",
                                -attr["angle"].Value.ParseToFloat() * Mathf.Rad2Deg);
                        }

                        if (attr["scaleX"] != null && !string.IsNullOrEmpty(attr["scaleX"].Value)) {
                            nextPoint.add("sX",
                                attr["scaleX"].Value.ParseToFloat());
                        }

                        if (attr["scaleY"] != null && !string.IsNullOrEmpty(attr["scaleY"].Value)) {
                            nextPoint.add("sY",
                                attr["scaleY"].Value.ParseToFloat());
                        }

                        if (attr["alpha"] != null && !string.IsNullOrEmpty(attr["alpha"].Value)) {
                            nextPoint.add("a",
                                attr["alpha"].Value.ParseToFloat());
                        }
                    }
                } else if (point.Name == "movingPart" && !nestedDone) {
                    // The current image is pushed before recursion and popped after it, so nested
                    // points are placed relative to this image.
                    nestedDone = true;
                    myNodesStack.A(serializer);
                    importSplineAnimatorFromXMLsAnimation(serializer, movingPart, tex);
                    myNodesStack.B();
                }
            }
        }

        /// <summary>
        /// Adds an "images" array to jsonAnimation with one image for each "movingPart" child of
        /// animation. Each image gets its pivot, size, atlas texture coordinates and points, and
        /// may contain nested moving parts.
        /// </summary>
        private static void importSplineAnimatorFromXMLsAnimation(JsonSerializer jsonAnimation, XmlNode animation, Texture2D tex) {
            
            JsonSerializer.Array images = jsonAnimation.addArray("images", null);
            XmlNodeList moveParts = animation.ChildNodes;
            for (int j = 0; j < moveParts.Count; j++) {
                XmlNode movingPart = moveParts.Item(j);
                if (movingPart != null && movingPart.Name == "movingPart") {
                    XmlAttributeCollection attr = movingPart.Attributes;
                    if (attr != null) {
                        JsonSerializer nextImage = images.addItem();
                        float u = 0;
                        float v = 0;
                        float w = 0;
                        float h = 0;
                        float ox = 0;
                        float oy = 0;
                        if (attr["texture"] != null) {
                            // The texture attribute holds six colon-separated numbers: u, v, w, h,
                            // ox and oy in pixels. Without the attribute all six stay 0.
                            string[] parts = attr["texture"].Value.Split(':');
                            u = parts[0].ParseToFloat();
                            v = parts[1].ParseToFloat();
                            w = parts[2].ParseToFloat();
                            h = parts[3].ParseToFloat();
                            ox = parts[4].ParseToFloat();
                            oy = parts[5].ParseToFloat();
                        }

                        nextImage.add("ox", ox / 100);
                        nextImage.add("oy", oy / 100);

                        if (attr["name"] != null && !string.IsNullOrEmpty(attr["name"].Value)) {
                            nextImage.add("name",
                                attr["name"].Value);
                        }

                        if (attr["moving_type"] != null && !string.IsNullOrEmpty(attr["moving_type"].Value)) {
                            nextImage.add("type",
                                attr["moving_type"].Value);
                        }

                        if (attr["order"] != null && !string.IsNullOrEmpty(attr["order"].Value)) {
                            nextImage.add("order",
                                attr["order"].Value.ParseToInt());
                        }

                        // The pivot is stored relative to the image's texture offset. centerY is
                        // measured down from the top, so it is subtracted from the height.
                        if (attr["centerX"] != null && !string.IsNullOrEmpty(attr["centerX"].Value)) {
                            nextImage.add("px",
                                attr["centerX"].Value.ParseToFloat() / 100 - ox / 100);
                        } else {
                            nextImage.add("px", 0 - ox / 100);
                        }

                        if (attr["centerY"] != null && !string.IsNullOrEmpty(attr["centerY"].Value)) {
                            nextImage.add("py",
                                h / 100 - attr["centerY"].Value.ParseToFloat() / 100 + oy / 100);
                        } else {
                            nextImage.add("py", h / 100 + oy / 100);
                        }

                        nextImage.add("w", w / 100);
                        nextImage.add("h", h / 100);

                        // Pixel rectangles become fractions of the texture, with v flipped from a
                        // top origin to a bottom origin. In a 512x512 texture, u 64, v 0, w 128
                        // and h 128 give u 0.125, v 0.75, cu 0.25 and cv 0.25.
                        float x1 = u / tex.width;
                        float y1 = (tex.height - h - v) / tex.height;
                        float x2 = w / tex.width;
                        float y2 = h / tex.height;
                        nextImage.add("u", x1);
                        nextImage.add("v", y1);
                        nextImage.add("cu", x2);
                        nextImage.add("cv", y2);

                        // Points read their offsets from the node on top of myNodesStack, not from
                        // nextImage.
                        importSplineAnimatorFromXMLsMovingPart(nextImage, movingPart, tex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a spline animator from an .aml file whose texture sits in the same directory
        /// under the same name. Only the first "root" element is read, and each of its "Animation"
        /// children becomes one animation.
        /// </summary>
        private static void importSplineAnimatorFromXMLs(string localePath, string xmlFile, string directory,
            Str fileNameWithoutExt, string filePath) {
                // A null directory ends the import before any file is read.
                if (directory == null) {
                    return;
                }

                string newDirectory = directory.Replace(localePath + "/", string.Empty);

                // The texture is looked up by its path relative to the locale, for example
                // "Animation/hero/hero".
                Texture2D tex = Game2.Profile.B<Texture2D>(Str.create( newDirectory + "/" + fileNameWithoutExt.String)).Asset();
                TextFile xmlReader = new TextFile(xmlFile, Encoding.ASCII);
                string xmlText = xmlReader.ReadAll();
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external resources the XML refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlText);
                XmlNodeList roots = xmlDoc.GetElementsByTagName("root");
                if (roots.Count == 0) {
                    return;
                }

                AnimatorSerializer aSerializer = new AnimatorSerializer(fileNameWithoutExt,
                    directory + "/" + fileNameWithoutExt.String, AnimatorType.splineAnimator);
                XmlNode root = roots.Item(0);
                if (root != null) {
                    JsonSerializer.Array animations = aSerializer.Animations;
                    XmlNodeList modifyParts = root.ChildNodes;
                    for (int i = 0; i < modifyParts.Count; i++) {
                        XmlNode modifyPart = modifyParts.Item(i);
                        if (modifyPart == null) continue;

                        if (modifyPart.Name == "Animation") {
                            XmlAttributeCollection attrModifyPart = modifyPart.Attributes;
                            if (attrModifyPart != null) {
                                JsonSerializer nextAnimation = animations.addItem();
                                // The "id" and "time" attributes are read without a null check, so
                                // every Animation element must carry both.
                                nextAnimation.add("name",
                                    attrModifyPart["id"].Value);
                                nextAnimation.add("t",
                                    attrModifyPart["time"].Value.ParseToFloat());

                                if (attrModifyPart["pivotX"] != null &&
                                    !string.IsNullOrEmpty(attrModifyPart["pivotX"].Value)) {
                                    nextAnimation.add("px",
                                        attrModifyPart["pivotX"].Value.ParseToFloat() / 100);
                                }

                                if (attrModifyPart["pivotY"] != null &&
                                    !string.IsNullOrEmpty(attrModifyPart["pivotY"].Value)) {
                                    // The pivot y is negated, like the point y values.
                                    nextAnimation.add("py",
                                        -attrModifyPart["pivotY"].Value.ParseToFloat() / 100);
                                }

                                // The animation is pushed so that its top-level moving parts are
                                // placed relative to it, and popped once they are done.
                                myNodesStack.A(nextAnimation);
                                importSplineAnimatorFromXMLsAnimation(nextAnimation, modifyPart, tex);
                                myNodesStack.B();
                            }
                        }
                    }

                    // The serializer is handed on only when a root node was found.
                    mapToWrite.a(aSerializer, filePath);
                }
        }

        /// <summary>
        /// Holds the chain of enclosing animation and image nodes while spline XML is converted, so
        /// nested parts can read their parent's offsets.
        /// </summary>
        private static readonly BoundedStack<JsonSerializer> myNodesStack = new BoundedStack<JsonSerializer>(uint.MaxValue);

        /// <summary>
        /// importAnimation queues one prepareMeshAnimatorTxt call per locale here instead of
        /// running it.
        /// </summary>
        private static readonly List<Callback> PrepareMeshAnimatorTxtDelegate = new List<Callback>();

        /// <summary>
        /// Binds one file and its arguments into a Callback that calls processMeshAnimatorFile.
        /// </summary>
        private static Callback createDelegate(string f, string localePath, JsonSerializer.Array atlasesArray) {
            return () => { processMeshAnimatorFile(f, localePath, atlasesArray); };
        }
        
        /// <summary>
        /// Writes an atlas index under path: an "atlases" array listing every MA.txt below it. The
        /// result goes to engineMeshAnimator.txt when global is true, and to meshAnimator.txt
        /// otherwise, replacing any earlier file.
        /// </summary>
        private static void prepareMeshAnimatorTxt(string path, string localePath, bool global) {
            JsonSerializer root = new JsonSerializer();
            JsonSerializer.Array atlasesArray = root.addArray("atlases", null);

            string[] sourceFile = Directory.GetFiles(path, "*.txt", SearchOption.AllDirectories);
            List<Callback> DelegateList = new List<Callback>();
            for (int j = 0; j < sourceFile.Length; j++) {
                string f = sourceFile[j];
                // The index files themselves are skipped, so a previous index is never listed as
                // an atlas.
                if (!f.Contains("meshAnimator.txt") && !f.Contains("engineMeshAnimator.txt")) {
                    string file = f.Replace("\\", "/");
                    // Files under the custom animation folder are queued and processed after all
                    // others, so their entries come last in the array.
                    if (!file.StartsWith("Assets/Resources/Common/Animation/custom")) {
                        processMeshAnimatorFile(file, localePath, atlasesArray);
                    } else {
                        DelegateList.Add(createDelegate(file, localePath, atlasesArray));
                    }
                }
            }

            for (int i = 0; i < DelegateList.Count; i++) {
                DelegateList[i]();
            }
            string second;
            if (global) {
                second = "/engineMeshAnimator.txt";
            }
            else {
                second = "/meshAnimator.txt";
            }

            // Any existing index is deleted before the new one is written.
            string meshAnimatorFile = path + second;
            if (File.Exists(meshAnimatorFile)) {
                File.Delete(meshAnimatorFile);
            }

            TextFile meshAnimatorFileReader = new TextFile(meshAnimatorFile);
            meshAnimatorFileReader.WriteAll(root.serialize());
        }

        /// <summary>
        /// Converts every source file under localePath/Animation and queues that folder's index
        /// step. Each source writes to an "MA.txt" next to it; with directory "X/Animation/hero"
        /// and name "hero", filePath is "X/Animation/hero/heroMA.txt" and atlasPath is
        /// "Animation/hero/hero" when localePath is "X".
        /// </summary>
        private static void importAnimation(string localePath, bool global, bool processSources = true) {
            string path = localePath + "/Animation";
            if (!Directory.Exists(path)) {
                return;
            }

            if (processSources) {
                // Every file found, whatever its extension, has its matching MA.txt deleted. Only
                // .lua, .tpsheet, .json and .aml files then go on to an importer.
                string[] sourceFile = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                for (int j = 0; j < sourceFile.Length; j++) {
                    string file = sourceFile[j].Replace("\\", "/");
                    string directory = PathUtils.a(file);
                    Str fileNameWithoutExt = Str.create(PathUtils.B(file));
                    string filePath = directory + "/" + fileNameWithoutExt.String + "MA.txt";
                    string atlasPath = directory.Replace(localePath + "/", string.Empty) + "/" + fileNameWithoutExt.String;
                    if (File.Exists(filePath)) {
                        File.Delete(filePath);
                    }

                    //Import surce file
                    if (file.EndsWith(".lua")) {
                        // The extension picks the importer. Outputs are passed to mapToWrite, not
                        // written here.
                        importMeshAnimatorFromLua(file, fileNameWithoutExt, filePath, atlasPath);
                    } else if (file.EndsWith(".tpsheet")) {
                        importMeshAnimatorFromTPSheet(file, fileNameWithoutExt, filePath, atlasPath);
                    } else if (file.EndsWith(".json")) {
                        importMeshAnimatorFromJSONs(file, fileNameWithoutExt, filePath, atlasPath);
                    } else if (file.EndsWith(".aml")) {
                        importSplineAnimatorFromXMLs(localePath, file, directory, fileNameWithoutExt, filePath);
                    }
                }
            }

            // Queued rather than run, so the index is built by whoever runs
            // PrepareMeshAnimatorTxtDelegate, presumably once the MA.txt files exist.
            PrepareMeshAnimatorTxtDelegate.Add(() => { prepareMeshAnimatorTxt(path, localePath, global); });
        }

        /// <summary>
        /// Engine animations are imported before application animations.
        /// </summary>
        public static void importAnimation(bool processSources = true) {
            importEngineAnimation(processSources);
            importApplicationAnimation(processSources);
        }

        /// <summary>
        /// Returns true when sequenceName starts with any dictionary entry, and false when the
        /// dictionary is empty.
        /// </summary>
        private static bool checkSequenceName(Str sequenceName) {
            for (int i = 0; i < SEQUENCE_DICTIONARY.A(); i++) {
                if (sequenceName.String.StartsWith(SEQUENCE_DICTIONARY.b(i))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the one-frame preparation for each top-level folder of Assets/Engine/Resources.
        /// </summary>
        public static void prepareEngineOneFrameAnimators() {
            foreach (string sourceDirectory in Directory.GetDirectories( "Assets/Engine/Resources", "*.*", SearchOption.TopDirectoryOnly )) {
                prepareOneFrameAnimators(sourceDirectory.Replace("\\", "/"));
            }
        }

        /// <summary>
        /// Runs the one-frame preparation for each top-level folder of Assets/Resources.
        /// </summary>
        public static void prepareOneFrameAnimators() {
            foreach (string sourceDirectory in Directory.GetDirectories( "Assets/Resources", "*.*", SearchOption.TopDirectoryOnly )) {
                prepareOneFrameAnimators(sourceDirectory.Replace("\\", "/"));
            }
        }

        /// <summary>
        /// For every PNG under localePath/Animation that has no .aml next to it, ensures a .json
        /// sheet exists. Existing sheets marked "tempJson" are deleted and written again, sheets
        /// without that flag are left alone, and missing sheets are created as one frame covering
        /// the whole texture.
        /// </summary>
        private static void prepareOneFrameAnimators(string localePath) {
            //Нужен для создания одного кадра из атласа.
            string animationPath = localePath + "/Animation";

            if (!Directory.Exists(animationPath)) {
                return;
            }

            string[] sourceFile = Directory.GetFiles(animationPath, "*.png", SearchOption.AllDirectories);
            foreach (string t in sourceFile) {
                string file = t.Replace("\\", "/");
                string directory = PathUtils.a(file);
                Str fileNameWithoutExt = Str.create(PathUtils.B(file));
                //если это не аниматор, тогда его делаем другим способом
                bool isStandardSource = File.Exists(directory + "/" + fileNameWithoutExt + ".aml");
                // PNGs that belong to a spline source are handled by the .aml import instead.
                if (isStandardSource) {
                    continue;
                }

                string json_file = directory + "/" + fileNameWithoutExt + ".json";
                bool jsonFileNotExists = !File.Exists(json_file);
                if (!jsonFileNotExists) {
                    TextFile jsonReader = new TextFile(json_file, Encoding.ASCII);
                    string text = jsonReader.ReadAll();
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.unSerialize(text);
                    // The flag marks sheets written by this method, so only those are regenerated.
                    // A hand-made sheet is never overwritten.
                    jsonFileNotExists = serializer.getBool("tempJson", false);
                    if (jsonFileNotExists) {
                        File.Delete(json_file);
                    }
                }

                if (jsonFileNotExists) {
                    Str filePath = Str.create(
                        directory.Replace(localePath + "/", "") + "/" + fileNameWithoutExt
                    );
                    // When the texture cannot be loaded, an error is logged and no sheet is
                    // written.
                    ResourceHandle<Texture2D> textureHandle = Game2.Profile.b<Texture2D>(filePath);
                    if (textureHandle == null) {
                        Debug.LogError("cannot load texture: " + filePath);
                    } else {
                        JsonSerializer root = new JsonSerializer();
                        TextFile jsonWriter = new TextFile(json_file, Encoding.ASCII);
                        root.add("tempJson", true);
                        JsonSerializer.Array frames = root.addArray("frames", null);
                        JsonSerializer frame = frames.addItem();
                        
                        string[] parts = directory.Split('/');
                        string foldername = parts[parts.Length - 1];
                        // Names that contain '_' are used as they are. Others get "_idle0"
                        // appended, so "chest" in folder "props" becomes "props/chest_idle0",
                        // while "chest_open" stays "props/chest_open".
                        if (fileNameWithoutExt.String.Contains("_")) {
                            frame.add("filename", foldername + "/" + fileNameWithoutExt);
                        }
                        else {
                            frame.add(
                                "filename",
                                foldername + "/" + fileNameWithoutExt + "_idle0"
                            );
                        }

                        // The frame, sprite source and source size all cover the full texture, and
                        // the pivot is at the centre.
                        int width = textureHandle.Asset().width;
                        int height = textureHandle.Asset().height;
                        JsonSerializer framePart0 = frame.addObject("frame");
                        framePart0.add("x", 0);
                        framePart0.add("y", 0);
                        framePart0.add("w", width);
                        framePart0.add("h", height);
                        frame.add("rotated", false);
                        JsonSerializer framePart1 = frame.addObject("spriteSourceSize");
                        framePart1.add("x", 0);
                        framePart1.add("y", 0);
                        framePart1.add("w", width);
                        framePart1.add("h", height);
                        JsonSerializer framePart2 = frame.addObject("sourceSize");
                        framePart2.add("w", width);
                        framePart2.add("h", height);
                        JsonSerializer framePart3 = frame.addObject("pivot");
                        framePart3.add("x", 0.5f);
                        framePart3.add("y", 0.5f);

                        // The "meta" object is what makes importMeshAnimatorFromJSONs read this
                        // sheet as a mesh animator and not as spine.
                        JsonSerializer meta = root.addObject("meta");
                        meta.add("image", fileNameWithoutExt + ".png");
                        JsonSerializer size = meta.addObject("size");
                        size.add("w", width);
                        size.add("h", height);
                        jsonWriter.WriteAll(root.serialize());
                    }
                }
            }
        }

        /// <summary>
        /// Runs the application import for each top-level folder of Assets/Resources.
        /// </summary>
        public static void importApplicationAnimation(bool processSources = true) {
            foreach (string sourceDirectory in Directory.GetDirectories( "Assets/Resources", "*.*", SearchOption.TopDirectoryOnly )) {
                _importApplicationAnimation(sourceDirectory, processSources);
            }
        }
    }
}
