using System.Collections.Generic;
using ni.serialization;
using ni.utils.str;

namespace ni.animation
{
    /// <summary>
    /// An animator object as written to an animator file (an item of "objects"): name, t (category),
    /// composite, import, "sequences", "parts" (+ base, baseJson ... added by the callers).
    /// An object made for the import (imported = true) is handed to AnimatorImporter, which collects the
    /// objects of the files it converts by name.
    /// </summary>
    public class AnimatorObjectSerializer
    {
        private readonly JsonSerializer mySerializer = new JsonSerializer();
        private JsonSerializer.Array mySequences;
        private JsonSerializer.Array myParts;
        private readonly List<AnimatorSequenceSerializer> mySequenceSerializers = new List<AnimatorSequenceSerializer>();
        private readonly List<AnimatorImporter.SequenceHelper> mySequenceHelpers = new List<AnimatorImporter.SequenceHelper>();

        public AnimatorObjectSerializer(Str name, string category, bool composite, bool imported)
        {
            Name = name;
            Category = category;
            if (composite)
            {
                mySerializer.add("composite", true);
            }
            if (imported)
            {
                mySerializer.add("import", true);
                AnimatorImporter._sys_registerImportedObject(this);
            }
        }

        public JsonSerializer Serializer
        {
            get { return mySerializer; }
        }

        public Str Name
        {
            get { return mySerializer.getStr("name"); }
            set { mySerializer.add("name", value ?? Str.Empty); }
        }

        public string Category
        {
            get { return mySerializer.getString("t", ""); }
            set { mySerializer.add("t", value ?? ""); }
        }

        public JsonSerializer.Array Sequences
        {
            get
            {
                if (mySequences == null)
                {
                    mySequences = mySerializer.getArray("sequences") ?? mySerializer.addArray("sequences", null);
                }
                return mySequences;
            }
        }

        private JsonSerializer.Array Parts
        {
            get
            {
                if (myParts == null)
                {
                    myParts = mySerializer.getArray("parts") ?? mySerializer.addArray("parts", null);
                }
                return myParts;
            }
        }

        /// <summary>the sequences added with addSequence or known to the importer</summary>
        public List<AnimatorSequenceSerializer> SequenceSerializers
        {
            get { return mySequenceSerializers; }
        }

        /// <summary>the importer made missing cameras of some sequence of this object</summary>
        public bool NeedProcessMissedCameras { get; set; }

        /// <summary>the cameras of one sequence (set by the helper itself when made for this object)</summary>
        public AnimatorImporter.SequenceHelper SequenceHelper
        {
            set
            {
                if (value != null && !mySequenceHelpers.Contains(value))
                {
                    mySequenceHelpers.Add(value);
                }
            }
        }

        internal List<AnimatorImporter.SequenceHelper> SequenceHelpers
        {
            get { return mySequenceHelpers; }
        }

        public void addSequence(AnimatorSequenceSerializer sequence)
        {
            Sequences.addItem(sequence.Serializer);
            mySequenceSerializers.Add(sequence);
        }

        public void addPart(AnimatorPartSerializer part)
        {
            Parts.addItem(part.Serializer);
        }

        /// <summary>
        /// Whether one of the first upToIndex sequences has that short name (name without camera). If so, the
        /// cameras missing from that sequence are made now, as for the master of a composite.
        /// </summary>
        public bool hasSequenceByShortName(string shortName, int upToIndex)
        {
            int count = upToIndex < mySequenceSerializers.Count ? upToIndex : mySequenceSerializers.Count;
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                if (mySequenceSerializers[i].ShortName == shortName)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }
            for (int i = 0; i < mySequenceHelpers.Count; i++)
            {
                if (mySequenceHelpers[i].SequenceName == shortName && AnimatorImporter.processMissedCameras(mySequenceHelpers[i]))
                {
                    NeedProcessMissedCameras = true;
                }
            }
            return true;
        }
    }
}
