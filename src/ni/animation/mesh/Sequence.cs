/*
 * Holds an animation sequence's frames, key frames and links to related sequences, and mirrors
 * every link and callback assignment onto each non-null entry of myCameras so those sequences stay
 * in step with this one. Key frames live in one list that the loadKeyFrames overloads filter into
 * a caller-supplied list by frame index, part, part name or a pair of these. removeKeyFrames
 * deletes by frame index, re-sorts what remains by frame through KeyFrameIndexComparator and then
 * resets each key frame.
 */
using App.Trees;
using Callbacks;
using ni.game.based;
using ni.utils.str;
using System.Collections.Generic;

namespace ni.animation.mesh {

public class Sequence {
    public int myIndex;
    public float myFPS;
    public Frame[] myFrames;
    /// <summary>
    /// Sequences kept in step with this one; each property setter below copies its value to every
    /// non-null entry, and a null list is skipped.
    /// </summary>
    public IndexedList<Sequence> myCameras;

    private Sequence myInSequence;
    private Sequence myOutSequence;
    private Sequence myNewSequence;
    private Sequence myDelSequence;

    public float mySpeedCoeff = 1;

    private BoolDelegate myEndOfAnimation;
    private Callback myEndOfAnimationHook;

    public IndexedList<KeyFrame> myKeyFrames;

    public int myFramesCountForComposite;
    /// <summary>
    /// One shared comparer, used by removeKeyFrames to keep myKeyFrames ordered by frame number.
    /// </summary>
    private static readonly KeyFrameIndexComparator myKeyFrameIndexComparator = new KeyFrameIndexComparator();

    private Str myMainSequenceName;

    /// <summary>
    /// Writes the cameras' backing field directly, so the name reaches only the direct entries of
    /// myCameras and not their own cameras.
    /// </summary>
    public Str mainSequenceName {
        get {
            return myMainSequenceName;
        }
        set {
            myMainSequenceName = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).myMainSequenceName = value;
                    }
                }
            }
        }
    }

    private Sequence myMainSequence;

    /// <summary>
    /// Like mainSequenceName, this assigns the cameras' field rather than their property, so
    /// propagation stops one level down.
    /// </summary>
    public Sequence mainSequence {
        get {
            return myMainSequence;
        }
        set {
            myMainSequence = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).myMainSequence = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns through each camera's property, so the value also cascades into the cameras' own
    /// myCameras lists; the same holds for delSequence, inSequence, outSequence and both callback
    /// properties.
    /// </summary>
    public Sequence newSequence {
        get {
            return myNewSequence;
        }
        set {
            myNewSequence = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).newSequence = value;
                    }
                }
            }
        }
    }

    public Sequence delSequence {
        get {
            return myDelSequence;
        }
        set {
            myDelSequence = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).delSequence = value;
                    }
                }
            }
        }
    }

    public Sequence inSequence {
        get {
            return myInSequence;
        }
        set {
            myInSequence = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).inSequence = value;
                    }
                }
            }
        }
    }

    public Sequence outSequence {
        get {
            return myOutSequence;
        }
        set {
            myOutSequence = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).outSequence = value;
                    }
                }
            }
        }
    }

    public Callback endOfAnimationHook {
        get {
            return myEndOfAnimationHook;
        }
        set {
            myEndOfAnimationHook = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i).endOfAnimationHook = value;
                    }
                }
            }
        }
    }

    public BoolDelegate _sys_endOfAnimationDelegate {
        get {
            return myEndOfAnimation;
        }
        set {
            myEndOfAnimation = value;
            if (myCameras != null) {
                for (int i = 0; i < myCameras.Count(); i++) {
                    if (myCameras.Get(i) != null) {
                        myCameras.Get(i)._sys_endOfAnimationDelegate = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans every key frame for the largest myFrame without assuming order; e.g. frames 3, 7, 5
    /// give 7. A null or empty list gives 0, and the result is never below -1 because the scan
    /// starts there.
    /// </summary>
    public int getLastKeyFrameIndex() {
        if (myKeyFrames == null || myKeyFrames.Count() == 0) {
            return 0;
        }
        int last = -1;
        for (int i = 0; i < myKeyFrames.Count(); i++) {
            KeyFrame kf = myKeyFrames.Get(i);
            if (kf.myFrame > last) {
                last = kf.myFrame;
            }
        }
        return last;
    }

    public void removeKeyFrames(int frameIndex) {
        if (myKeyFrames == null || myKeyFrames.Count() == 0) {
            return;
        }
        // Walks backward so RemoveAt does not shift entries still to be checked; every key frame
        // with that index is removed, not just the first.
        for (int i = (myKeyFrames.Count() - 1); i >= 0; i--) {
            if (myKeyFrames.Get(i).myFrame == frameIndex) {
                myKeyFrames.RemoveAt(i);
            }
        }
        // Sorting and resetting run even when nothing was removed or the list is now empty.
        myKeyFrames.Sort(myKeyFrameIndexComparator);
        _resetKeyFrames();
    }

    /// <summary>
    /// Appends matches to keyFrames in myKeyFrames order without clearing it; keyFrames must be
    /// non-null whenever a match exists.
    /// </summary>
    public void loadKeyFrames(int frameIndex, IndexedList<KeyFrame> keyFrames) {
        if (myKeyFrames == null || myKeyFrames.Count() == 0) {
            return;
        }
        for (int i = 0; i < myKeyFrames.Count(); i++) {
            KeyFrame kf = myKeyFrames.Get(i);
            if (kf.myFrame == frameIndex) {
                keyFrames.Add(kf);
            }
        }
    }

    /// <summary>
    /// Filters by part alone, compared with ==, collecting that part's key frames across all
    /// frames.
    /// </summary>
    public void loadKeyFrames(BaseObject part, IndexedList<KeyFrame> keyFrames) {
        if (myKeyFrames == null || myKeyFrames.Count() == 0) {
            return;
        }
        for (int i = 0; i < myKeyFrames.Count(); i++) {
            KeyFrame kf = myKeyFrames.Get(i);
            if (kf.myPart == part) {
                keyFrames.Add(kf);
            }
        }
    }

    public void loadKeyFrames(int frameIndex, BaseObject part, IndexedList<KeyFrame> keyFrames) {
        if (myKeyFrames == null || myKeyFrames.Count() == 0) {
            return;
        }
        for (int i = 0; i < myKeyFrames.Count(); i++) {
            KeyFrame kf = myKeyFrames.Get(i);
            if (kf.myPart == part && kf.myFrame == frameIndex) {
                keyFrames.Add(kf);
            }
        }
    }

    /// <summary>
    /// Matches by part name instead of part object, using the Str == operator, together with the
    /// frame index.
    /// </summary>
    public void loadKeyFrames(int frameIndex, Str partName, IndexedList<KeyFrame> keyFrames) {
        if (myKeyFrames == null || myKeyFrames.Count() == 0) {
            return;
        }
        for (int i = 0; i < myKeyFrames.Count(); i++) {
            KeyFrame kf = myKeyFrames.Get(i);
            if (kf.myPartName == partName && kf.myFrame == frameIndex) {
                keyFrames.Add(kf);
            }
        }
    }

    /// <summary>
    /// myKeyFrames must be non-null here; removeKeyFrames only reaches this call after its own null
    /// check.
    /// </summary>
    public void _resetKeyFrames() {
        for (int i = 0; i < myKeyFrames.Count(); i++) {
            myKeyFrames.Get(i)._reset();
        }
    }
}

/// <summary>
/// Data record pairing a sequence name with a part object and an independence flag.
/// </summary>
public class SequencePart {
    public Str mySequenceName;
    public BaseObject mySequencePart;
    public bool myIndependent;
}

public class KeyFrameIndexComparator : IComparer<KeyFrame> {
    /// <summary>
    /// Orders key frames ascending by myFrame; equal frames return 0, so their relative order is
    /// left to the sort.
    /// </summary>
    public int Compare(KeyFrame a, KeyFrame b) {
        if (a.myFrame > b.myFrame) return 1;
        if (a.myFrame < b.myFrame) return -1;
        return 0;
    }
}

}
