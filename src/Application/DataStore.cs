using System;
using System.Collections.Generic;
using Callbacks;
using ni.serialization;
using ni.utils.json;
using ni.utils.str;
using UnityEngine;

namespace Application
{
    /// <summary>
    /// The game's sound registry (Game2.GameRegistry, also DataStore.Instance; not the object database
    /// Database.DataStore): sounds, the music track, their volumes.
    ///
    /// Sounds: PlaySound(name, loop, limit) (and its other names) plays a sound on an AudioSource of the
    /// "SoundRegistry" GameObject and returns that source, or null when the sound is not played: sound switched off
    /// (sysConfig PlaySound false), sound volume 0, or `limit` (> 0) copies of it already playing. A sound that does
    /// not loop is released (its source goes back to the pool) when its clip has ended: a timer waits for the end
    /// (removeAllTimers cancels them). StopSound stops one, stopLevelSounds all, releaseUnity also destroys their
    /// AudioSources and the blank clips. setPaused pauses / resumes everything that plays (focus lost / regained).
    ///
    /// Music ("SE"): one track at a time, on its own AudioSource. playSE / playMusic start a track (the same track,
    /// playing or paused, goes on from where it is); pauseSE, isSEPaused (true when the track is not playing: paused,
    /// ended or none), getSEPercentage / setSEVolumePercentage (the position as a fraction of the length: read /
    /// seek), getSELength (seconds), getSEPath / getSEFolder (the track, to play it again later).
    ///
    /// Volumes (0..1): getSound / setSound, getMusic / setMusic; kept in PlayerPrefs "SoundVolume" and "MusicVolume"
    /// (in thousandths). The switches PlaySound / PlayMusic of sysConfig are read on first use and by
    /// resumeCheckFeatures (boot).
    ///
    /// The registry file is named by sysConfig "SoundsRegistryDocName": Config/&lt;name&gt; (Resources/Common/Config,
    /// JSON). It is optional; a sound it does not name is played from its own name as the clip path.
    ///   {
    ///     "sounds":    [ {"name": "Menu click", "file": "Sounds/menu_click", "volume": 0.8}, ... ],
    ///     "audioSets": [ {"name": "level/birds", "sounds": ["bird_1", "bird_2"]}, ... ]
    ///   }
    /// "file" (default: the name) is the clip's path under Resources/Common (else under Resources), without
    /// extension; "volume" (default 1) scales the sound volume. playSoundFromAudioSet plays one sound of a set,
    /// chosen at random (a name that is no set is played as a sound). A music track is the clip folder/name, or the
    /// registry's file for the name when no folder is given.
    /// A clip that cannot be loaded (audio never loads in the stand-in) is replaced by a silent clip of
    /// BlankClipSeconds, so that playing, looping, ending and stopping still happen as with a real clip.
    /// </summary>
    public class DataStore
    {
        public const string SoundVolumeKey = "SoundVolume";
        public const string MusicVolumeKey = "MusicVolume";
        public const string HolderName = "SoundRegistry";
        public const float BlankClipSeconds = 1f;

        private const int BlankClipFrequency = 44100;
        private const int VolumeScale = 1000;

        private class SoundDefinition
        {
            public string File;
            public float Volume = 1f;
        }

        private class PlayingSound
        {
            public AudioSource Source;
            public string Name;
            public float Volume;
            public Job EndJob;
            public bool PausedByRegistry;
        }

        private readonly Dictionary<string, SoundDefinition> mySounds = new Dictionary<string, SoundDefinition>();
        private readonly Dictionary<string, List<string>> myAudioSets = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, AudioClip> myBlankClips = new Dictionary<string, AudioClip>();
        private readonly List<PlayingSound> myPlaying = new List<PlayingSound>();
        private readonly List<AudioSource> myFreeSources = new List<AudioSource>();

        private GameObject myHolder;
        private AudioSource myMusic;
        private Str myMusicName = Str.Empty;
        private string myMusicFolder = string.Empty;
        private float myMusicDefinitionVolume = 1f;
        private bool myMusicPaused;
        private bool myMusicPausedByRegistry;

        private bool myReady;
        private bool mySoundEnabled = true;
        private bool myMusicEnabled = true;
        private float mySoundVolume = 1f;
        private float myMusicVolume = 1f;
        private bool myPaused;

        public DataStore()
        {
        }

        /// <summary>The registry of the game (Game2.GameRegistry).</summary>
        public static DataStore Instance
        {
            get { return Game2.GameRegistry; }
        }

        // ---------------------------------------------------------------- set-up

        /// <summary>Reads the sysConfig switches PlaySound / PlayMusic, the saved volumes and the sounds registry.</summary>
        public void resumeCheckFeatures()
        {
            myReady = true;
            readSettings();
            loadRegistry();
            if (!mySoundEnabled)
            {
                stopLevelSounds();
            }
            if (!myMusicEnabled && myMusic != null)
            {
                myMusic.Stop();
                myMusicPaused = false;
                myMusicPausedByRegistry = false;
            }
            applyVolumes();
        }

        /// <summary>The game data were (re)loaded: reads the sounds registry again.</summary>
        public void updateScenarioTrigger()
        {
            ensureReady();
            loadRegistry();
        }

        // ---------------------------------------------------------------- sounds

        /// <summary>
        /// Plays a sound; limit &gt; 0 is the most copies of it that may play at once. Returns its source, or null
        /// when it is not played (muted or over the limit). sourceDeadEvent: no event type for the end of a sound
        /// exists in the game, so nothing is fired.
        /// </summary>
        public AudioSource PlaySound(string name, bool loop, int limit, bool sourceDeadEvent = true)
        {
            ensureReady();
            if (string.IsNullOrEmpty(name) || !mySoundEnabled || mySoundVolume <= 0f)
            {
                return null;
            }

            releaseFinished();
            if (limit > 0 && countPlaying(name) >= limit)
            {
                return null;
            }

            SoundDefinition definition = getDefinition(name);
            AudioSource source = takeSource();
            source.clip = loadClip(definition.File);
            source.loop = loop;
            source.volume = definition.Volume * mySoundVolume;
            source.Play();

            PlayingSound sound = new PlayingSound();
            sound.Source = source;
            sound.Name = name;
            sound.Volume = definition.Volume;
            myPlaying.Add(sound);
            if (myPaused)
            {
                source.Pause();
                sound.PausedByRegistry = true;
            }
            else
            {
                scheduleEnd(sound);
            }
            return source;
        }

        public AudioSource PlaySound(Str name, bool loop, int limit, bool sourceDeadEvent = true)
        {
            return PlaySound(name == null ? null : name.String, loop, limit, sourceDeadEvent);
        }

        public AudioSource playSound(string name, bool loop)
        {
            return PlaySound(name, loop, 0);
        }

        public AudioSource playSound(string name, bool loop, int limit, bool sourceDeadEvent)
        {
            return PlaySound(name, loop, limit, sourceDeadEvent);
        }

        public AudioSource playSound(Str name, bool loop, int limit, bool sourceDeadEvent)
        {
            return PlaySound(name, loop, limit, sourceDeadEvent);
        }

        /// <summary>Plays a sound on a channel (SoundChannels); all sounds share the one channel here.</summary>
        public AudioSource playSound(string name, bool loop, ulong channel)
        {
            return PlaySound(name, loop, 0);
        }

        public AudioSource playSfx(string name, bool loop, int limit, bool sourceDeadEvent)
        {
            return PlaySound(name, loop, limit, sourceDeadEvent);
        }

        public AudioSource playASound(string name, bool loop, int limit, bool sourceDeadEvent)
        {
            return PlaySound(name, loop, limit, sourceDeadEvent);
        }

        public AudioSource update(string name, bool loop, int limit)
        {
            return PlaySound(name, loop, limit);
        }

        public AudioSource A(string name, bool loop, int limit)
        {
            return PlaySound(name, loop, limit);
        }

        /// <summary>Plays a sound once (button and checkbox clicks and hovers).</summary>
        public AudioSource A(string name)
        {
            return PlaySound(name, false, 0);
        }

        public AudioSource A(Str name)
        {
            return PlaySound(name, false, 0);
        }

        /// <summary>Plays one sound of the audio set, chosen at random; a name that is no set is played as a sound.</summary>
        public AudioSource playSoundFromAudioSet(string audioSet, bool loop, int limit)
        {
            ensureReady();
            List<string> sounds;
            if (audioSet != null && myAudioSets.TryGetValue(audioSet, out sounds) && sounds.Count > 0)
            {
                return PlaySound(sounds[UnityEngine.Random.Range(0, sounds.Count)], loop, limit);
            }
            return PlaySound(audioSet, loop, limit);
        }

        /// <summary>Stops the sound and releases its source.</summary>
        public void StopSound(AudioSource source)
        {
            if ((object)source == null)
            {
                return;
            }
            for (int i = 0; i < myPlaying.Count; i++)
            {
                if (ReferenceEquals(myPlaying[i].Source, source))
                {
                    release(myPlaying[i]);
                    return;
                }
            }
            if (source)
            {
                source.Stop();
            }
        }

        /// <summary>Stops every sound (not the music).</summary>
        public void stopLevelSounds()
        {
            while (myPlaying.Count > 0)
            {
                release(myPlaying[myPlaying.Count - 1]);
            }
        }

        /// <summary>Cancels the timers that wait for the end of the sounds.</summary>
        public void removeAllTimers()
        {
            foreach (PlayingSound sound in myPlaying)
            {
                cancelEnd(sound);
            }
        }

        /// <summary>Stops every sound and destroys the sound sources and the silent clips (the music goes on).</summary>
        public void releaseUnity()
        {
            stopLevelSounds();
            foreach (AudioSource source in myFreeSources)
            {
                if (source)
                {
                    UnityEngine.Object.Destroy(source);
                }
            }
            myFreeSources.Clear();

            List<string> keep = new List<string>();
            foreach (KeyValuePair<string, AudioClip> pair in myBlankClips)
            {
                if (myMusic != null && ReferenceEquals(myMusic.clip, pair.Value))
                {
                    keep.Add(pair.Key);
                }
                else if (pair.Value)
                {
                    UnityEngine.Object.Destroy(pair.Value);
                }
            }
            Dictionary<string, AudioClip> kept = new Dictionary<string, AudioClip>();
            foreach (string key in keep)
            {
                kept[key] = myBlankClips[key];
            }
            myBlankClips.Clear();
            foreach (KeyValuePair<string, AudioClip> pair in kept)
            {
                myBlankClips[pair.Key] = pair.Value;
            }
        }

        /// <summary>Pauses everything that plays (sounds and music), or resumes what was paused so.</summary>
        public void setPaused(bool paused)
        {
            if (paused == myPaused)
            {
                return;
            }
            myPaused = paused;

            if (paused)
            {
                releaseFinished();
                foreach (PlayingSound sound in myPlaying)
                {
                    if (sound.Source && sound.Source.isPlaying)
                    {
                        cancelEnd(sound);
                        sound.Source.Pause();
                        sound.PausedByRegistry = true;
                    }
                }
                if (myMusic != null && myMusic.isPlaying)
                {
                    myMusic.Pause();
                    myMusicPausedByRegistry = true;
                }
                return;
            }

            foreach (PlayingSound sound in myPlaying)
            {
                if (sound.PausedByRegistry)
                {
                    sound.PausedByRegistry = false;
                    if (sound.Source)
                    {
                        sound.Source.UnPause();
                        scheduleEnd(sound);
                    }
                }
            }
            if (myMusicPausedByRegistry)
            {
                myMusicPausedByRegistry = false;
                if (myMusic != null)
                {
                    myMusic.UnPause();
                }
            }
        }

        // ---------------------------------------------------------------- music

        /// <summary>
        /// Plays the track folder/name (the registry's file for the name when folder is empty). The track that is
        /// already playing or paused goes on from where it is; another one starts from its beginning.
        /// </summary>
        public void playSE(string name, bool loop, string folder)
        {
            ensureReady();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (folder == null)
            {
                folder = string.Empty;
            }

            bool sameTrack = myMusic != null && myMusic.clip != null && myMusicName.String == name && myMusicFolder == folder
                && (myMusic.isPlaying || myMusicPaused || myMusicPausedByRegistry);
            myMusicName = Str.create(name);
            myMusicFolder = folder;
            if (!myMusicEnabled)
            {
                return;
            }

            ensureMusicSource();
            myMusic.loop = loop;
            if (sameTrack)
            {
                if (myMusicPaused)
                {
                    myMusicPaused = false;
                    if (myPaused)
                    {
                        myMusicPausedByRegistry = true;
                    }
                    else
                    {
                        myMusic.UnPause();
                    }
                }
                return;
            }

            string path;
            if (folder.Length > 0)
            {
                path = folder + "/" + name;
                myMusicDefinitionVolume = 1f;
            }
            else
            {
                SoundDefinition definition = getDefinition(name);
                path = definition.File;
                myMusicDefinitionVolume = definition.Volume;
            }

            myMusic.Stop();
            myMusic.clip = loadClip(path);
            myMusic.volume = myMusicDefinitionVolume * myMusicVolume;
            myMusic.Play();
            myMusicPaused = false;
            myMusicPausedByRegistry = false;
            if (myPaused)
            {
                myMusic.Pause();
                myMusicPausedByRegistry = true;
            }
        }

        public void playSE(Str name, bool loop, string folder)
        {
            playSE(name == null ? null : name.String, loop, folder);
        }

        public void playMusic(Str name, bool loop, string folder)
        {
            playSE(name, loop, folder);
        }

        /// <summary>Plays a music track from the registry (the one track plays alone, so limit does not apply).</summary>
        public void playMusic(string name, bool loop, int limit, bool sourceDeadEvent)
        {
            playSE(name, loop, string.Empty);
        }

        /// <summary>Pauses the track where it is (stop: also back to its beginning).</summary>
        public void pauseSE(bool stop)
        {
            if (myMusic == null)
            {
                return;
            }
            if (stop)
            {
                myMusic.Stop();
                myMusicPaused = false;
                myMusicPausedByRegistry = false;
                return;
            }
            if (myMusic.isPlaying)
            {
                myMusic.Pause();
                myMusicPaused = true;
            }
            else if (myMusicPausedByRegistry)
            {
                myMusicPausedByRegistry = false;
                myMusicPaused = true;
            }
        }

        /// <summary>Whether the track is not playing (paused, ended, or none).</summary>
        public bool isSEPaused()
        {
            return myMusic == null || !myMusic.isPlaying;
        }

        /// <summary>The position in the track, as a fraction of its length (0..1).</summary>
        public float getSEPercentage()
        {
            float length = getSELength();
            if (length <= 0f)
            {
                return 0f;
            }
            return Mathf.Clamp01(myMusic.time / length);
        }

        /// <summary>Moves the track to the position given as a fraction of its length (0..1).</summary>
        public void setSEVolumePercentage(float percentage)
        {
            float length = getSELength();
            if (length > 0f)
            {
                myMusic.time = Mathf.Clamp01(percentage) * length;
            }
        }

        /// <summary>The length of the track in seconds (0 when none).</summary>
        public float getSELength()
        {
            return myMusic != null && myMusic.clip != null ? myMusic.clip.length : 0f;
        }

        /// <summary>The name of the last track played (Str.Empty when none).</summary>
        public Str getSEPath()
        {
            return myMusicName;
        }

        /// <summary>The folder of the last track played ("" when none or from the registry).</summary>
        public string getSEFolder()
        {
            return myMusicFolder;
        }

        // ---------------------------------------------------------------- volumes

        public float getSound()
        {
            ensureReady();
            return mySoundVolume;
        }

        public void setSound(float volume)
        {
            ensureReady();
            mySoundVolume = Mathf.Clamp01(volume);
            PlayerPrefs.SetInt(SoundVolumeKey, Mathf.RoundToInt(mySoundVolume * VolumeScale));
            applyVolumes();
        }

        public float getMusic()
        {
            ensureReady();
            return myMusicVolume;
        }

        public void setMusic(float volume)
        {
            ensureReady();
            myMusicVolume = Mathf.Clamp01(volume);
            PlayerPrefs.SetInt(MusicVolumeKey, Mathf.RoundToInt(myMusicVolume * VolumeScale));
            applyVolumes();
        }

        // ---------------------------------------------------------------- inside

        private void ensureReady()
        {
            if (myReady)
            {
                return;
            }
            myReady = true;
            readSettings();
            loadRegistry();
        }

        private void readSettings()
        {
            mySoundEnabled = Configuration.GetPlaySound();
            myMusicEnabled = Configuration.GetPlayMusic();
            mySoundVolume = Mathf.Clamp01(PlayerPrefs.GetInt(SoundVolumeKey, VolumeScale) / (float)VolumeScale);
            myMusicVolume = Mathf.Clamp01(PlayerPrefs.GetInt(MusicVolumeKey, VolumeScale) / (float)VolumeScale);
        }

        private void loadRegistry()
        {
            mySounds.Clear();
            myAudioSets.Clear();

            Str docName = Configuration.GetSoundsRegistryDocName();
            if (Str.isNullOrEmpty(docName))
            {
                return;
            }
            JsonSerializer registry = JsonSerializer.createFromTextFile(Str.create("Config/" + docName.String), false);
            if (registry == null)
            {
                Game2.GetWindowLogger(LogCategories.Audio)?.p("red", "Sounds registry Config/" + docName.String + " not found");
                return;
            }

            JsonSerializer.Array sounds = registry.getArray("sounds");
            for (int i = 0; sounds != null && i < sounds.size(); i++)
            {
                if (!(sounds.getNode(i) is JSONObject))
                {
                    continue;
                }
                JsonSerializer item = sounds.getItem(i);
                string name = item.getString("name", string.Empty);
                if (name.Length == 0)
                {
                    continue;
                }
                SoundDefinition definition = new SoundDefinition();
                definition.File = item.getString("file", name);
                definition.Volume = Mathf.Clamp01(item.getFloat("volume", 1f));
                mySounds[name] = definition;
            }

            JsonSerializer.Array sets = registry.getArray("audioSets");
            for (int i = 0; sets != null && i < sets.size(); i++)
            {
                if (!(sets.getNode(i) is JSONObject))
                {
                    continue;
                }
                JsonSerializer item = sets.getItem(i);
                string name = item.getString("name", string.Empty);
                JsonSerializer.Array members = item.getArray("sounds");
                if (name.Length == 0 || members == null)
                {
                    continue;
                }
                List<string> list = new List<string>();
                for (int j = 0; j < members.size(); j++)
                {
                    JSONNode member = members.getNode(j);
                    if (member != null && !string.IsNullOrEmpty(member.Value))
                    {
                        list.Add(member.Value);
                    }
                }
                myAudioSets[name] = list;
            }
        }

        private SoundDefinition getDefinition(string name)
        {
            SoundDefinition definition;
            if (mySounds.TryGetValue(name, out definition))
            {
                return definition;
            }
            definition = new SoundDefinition();
            definition.File = name;
            return definition;
        }

        private AudioClip loadClip(string path)
        {
            AudioClip clip = UnityEngine.Resources.Load<AudioClip>("Common/" + path);
            if (clip == null)
            {
                clip = UnityEngine.Resources.Load<AudioClip>(path);
            }
            if (clip != null)
            {
                return clip;
            }

            if (!myBlankClips.TryGetValue(path, out clip) || clip == null)
            {
                clip = AudioClip.Create(path, Mathf.RoundToInt(BlankClipSeconds * BlankClipFrequency), 1, BlankClipFrequency, false);
                myBlankClips[path] = clip;
            }
            return clip;
        }

        private void ensureHolder()
        {
            if (myHolder != null)
            {
                return;
            }
            myHolder = new GameObject(HolderName);
            UnityEngine.Object.DontDestroyOnLoad(myHolder);
            myFreeSources.Clear();
            myMusic = null;
        }

        private void ensureMusicSource()
        {
            ensureHolder();
            if (myMusic == null)
            {
                myMusic = myHolder.AddComponent<AudioSource>();
                myMusic.playOnAwake = false;
            }
        }

        private AudioSource takeSource()
        {
            ensureHolder();
            while (myFreeSources.Count > 0)
            {
                AudioSource free = myFreeSources[myFreeSources.Count - 1];
                myFreeSources.RemoveAt(myFreeSources.Count - 1);
                if (free)
                {
                    return free;
                }
            }
            AudioSource source = myHolder.AddComponent<AudioSource>();
            source.playOnAwake = false;
            return source;
        }

        private int countPlaying(string name)
        {
            int count = 0;
            foreach (PlayingSound sound in myPlaying)
            {
                if (sound.Name == name)
                {
                    count++;
                }
            }
            return count;
        }

        // releases the sounds that have ended (or whose source was destroyed)
        private void releaseFinished()
        {
            for (int i = myPlaying.Count - 1; i >= 0; i--)
            {
                PlayingSound sound = myPlaying[i];
                if (!sound.Source || (!sound.PausedByRegistry && !sound.Source.isPlaying))
                {
                    release(sound);
                }
            }
        }

        private void release(PlayingSound sound)
        {
            cancelEnd(sound);
            myPlaying.Remove(sound);
            if (sound.Source)
            {
                sound.Source.Stop();
                myFreeSources.Add(sound.Source);
            }
        }

        // a sound that does not loop is released when its clip has been heard to the end
        private void scheduleEnd(PlayingSound sound)
        {
            cancelEnd(sound);
            if (!sound.Source || sound.Source.loop || sound.Source.clip == null)
            {
                return;
            }
            float rate = Mathf.Abs(sound.Source.pitch);
            if (rate <= 0f)
            {
                return;
            }
            float remaining = (sound.Source.clip.length - sound.Source.time) / rate;
            int delay = Math.Max(1, Mathf.CeilToInt(remaining * 1000f));
            sound.EndJob = Game2.UpdateLoop.ScheduleJob(delay, delegate { onSoundEnd(sound); }, "sound end: " + sound.Name, false, 0);
        }

        private void cancelEnd(PlayingSound sound)
        {
            if (sound.EndJob != null)
            {
                Game2.UpdateLoop.Enqueue(sound.EndJob);
                sound.EndJob = null;
            }
        }

        private void onSoundEnd(PlayingSound sound)
        {
            sound.EndJob = null;
            if (!myPlaying.Contains(sound) || sound.PausedByRegistry)
            {
                return;
            }
            if (sound.Source && sound.Source.isPlaying)
            {
                scheduleEnd(sound);
                return;
            }
            release(sound);
        }

        private void applyVolumes()
        {
            foreach (PlayingSound sound in myPlaying)
            {
                if (sound.Source)
                {
                    sound.Source.volume = sound.Volume * mySoundVolume;
                }
            }
            if (myMusic != null)
            {
                myMusic.volume = myMusicDefinitionVolume * myMusicVolume;
            }
        }
    }
}
