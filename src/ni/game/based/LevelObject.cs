/*
 * Loads and runs one game level: unserializing it clears the object's children, builds the
 * gridground layer, then pulls the level's triggers, strings and start values from the game data
 * model by level number. Start values feed achievement counters, resource events and the
 * three-star time, from which the two-star, one-star and maximum times are derived. Weather (rain
 * or snow particles, a self-rescheduling lightning timer with camera flashes, and a darkness
 * overlay) is created last and attached to the gridground layer. A static field keeps the instance
 * made by createLevelObject so getLevelObject can return it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ni.core;
using ni.events;
using ni.game.achievements;
using ni.serialization;
using ni.ui;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.material;
using ni.utils.str;
using ni.game.logic;
using ni.game.gameresources.events;
using ni.game.tutorial;

using Application;
using App.Trees;
using App.Events;
using Behaviours;
using Callbacks;
using Game;



namespace ni.game.based
{
    /// <summary>
    /// Implemenation of the current level logic.
    /// </summary>
    public class LevelObject : SceneBaseObject
    {
        /// <summary>
        /// Key for every data model lookup in _unSerializeImpl and the fallback level name there,
        /// so it must be set before unserializing; setLevelNum accepts only positive values.
        /// </summary>
        private int myLevelNum;

        protected Str myLevelName;

        /// <summary>
        /// Three-star time in milliseconds after the configured multiplier; for example, 60 s from
        /// level data and a multiplier of 1.5 give 90000.
        /// </summary>
        private float myLevel3StarsTimeInMilliseconds;

        /// <summary>
        /// Read by the pause listener in onLoaded, which opens no pause menu once the level is
        /// completed.
        /// </summary>
        private bool myCompleted = false;

        /// <summary>
        /// Current rain or snow particles; createWeatherEffects destroys the previous one before
        /// making a new one.
        /// </summary>
        private ParticlesObject myWeatherObject;

        /// <summary>
        /// Full-screen plane tinted by darkness alpha; stays null unless level data asks for
        /// darkness, and setDarknessAlpha does nothing then.
        /// </summary>
        private BaseObject myDarknessObject;

        /// <summary>
        /// Not null after unserializing: an empty list replaces a null result from the data model.
        /// </summary>
        private List<Trigger> myTriggers;

        protected KeyValueMap<Str, Str> myLevelStrings;

        /// <summary>
        /// May stay null when the data model has no data for the level; setStartValue and
        /// getStartValue create it on demand.
        /// </summary>
        private LevelData myStartValues;

        /// <summary>
        /// Serializer last passed to _unSerializeImpl, returned by getSerializer.
        /// </summary>
        private JsonSerializer mySerializer;

        private AudioSource myRainSound;

        private ParticlesObject myAutoLightning;

        /// <summary>
        /// Handle of the most recently scheduled lightning timer; each firing replaces it with the
        /// next one.
        /// </summary>
        private Job lightningJob;

        #region Access

        /// <summary>
        /// Subclasses return false to stop the pause menu from opening when the application loses
        /// focus or is paused.
        /// </summary>
        protected virtual bool openPauseOnFocusLost { get { return true; } }

        public LevelData startValues { get { return myStartValues; } }

        public List<Trigger> getTriggers() { return myTriggers; }

        public void setScaleForZ(float scaleForZ)
        {
            myScaleForZ = scaleForZ;
            // Needs GridgroundLayer, which prepareStructure creates during unserializing.
            GridgroundLayer.TransformDataComponent.move(new Vector3( 0,0, -1* myScaleForZ));
        }

        public void setCompleted(bool isCompleted) { myCompleted = isCompleted; }

        public bool isCompleted() { return myCompleted; }

        public virtual void setReadyToStart(bool value) { }

        public virtual bool isReadyToStart() { return false; }

        public virtual bool isPauseListenerAlive() { return true; }

        public override void serialize(JsonSerializer serializer)
        {
            // The level name is written before the base class fields.
            serializer.add("levelName", myLevelName);
            base.serialize(serializer);
        }

        public VariablesList getStartValues() { return myStartValues; }

        public Str getLevelString(Str levelString)
        {
            // Returns Str.Empty both when no strings were loaded and when the key is absent.
            if (myLevelStrings != null && myLevelStrings.containsKey(levelString))
                return myLevelStrings.get(levelString);

            return Str.Empty;
        }

        public void setLevelString(Str levelString, Str value)
        {
            // Ignored when the level has no strings map.
            if (myLevelStrings != null)
                myLevelStrings.set(levelString, value);
        }

        public int getLevelNum() { return myLevelNum; }

        public void setLevelNum(int num)
        {
            // Zero and negative numbers raise ValidationException and leave the current number
            // unchanged.
            if (num <= 0)
            {
                throw new ValidationException("Trying to set zero or negative level num: " + num);
            }

            myLevelNum = num;
        }

        public override Str getWindowName()
        {
            return myLevelName;
        }

        public void setLevelName(Str levelName)
        {
            myLevelName = levelName;
        }

        /// <summary>
        /// Возвращает время максимально отведенное время, за которое можно пройти уровень. После этого
        /// времение засчитывается поражение.
        /// Расчитывается как:
        /// (коэффициент для 2 звезд + коэффициент для 1 звезды + 1) * необходимое время для получения 3 звезд
        /// </summary>
        public float getLevelMaxTime()
        {
            // Same formula as getLevel1StarsTime; for example, ratios 0.5 and 0.5 with a 60000 ms
            // three-star time give 2 * 60000 = 120000.
            return (Configuration.GetTwoStarsTimeRatio()+Configuration.GetOneStarTimeRatio()+1f) * getLevel3StarsTime();
        }

        /// <summary>
        /// Возвращает время в milliseconds, за которое нужно пройти уровень для получения трех звезд.
        /// </summary>
        public virtual float getLevel3StarsTime()
        {
            return myLevel3StarsTimeInMilliseconds;
        }

        public float getLevel2StarsTime()
        {
            // For example, a two-star ratio of 0.5 and a 60000 ms three-star time give 1.5 * 60000
            // = 90000.
            return (Configuration.GetTwoStarsTimeRatio()+1f) * getLevel3StarsTime();
        }

        public float getLevel1StarsTime()
        {
            return (Configuration.GetOneStarTimeRatio()+Configuration.GetTwoStarsTimeRatio() + 1f) * getLevel3StarsTime();
        }


        public JsonSerializer getSerializer()
        {
            return mySerializer;
        }

        #endregion

        protected override void onSetActive(bool isActive)
        {
            base.onSetActive(isActive);

            Game2.Events.fireEvent(new LevelSetActiveEvent(this, isActive));
        }

        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            // Kept so getSerializer can return it later.
            mySerializer = serializer;

            myLevelName = serializer.getStr("levelName");
            // A missing or empty name falls back to the level number, for example "3".
            if (Str.isNullOrEmpty(myLevelName))
                myLevelName = Str.create(myLevelNum.ToString());
            // Children are destroyed from the last index down so the remaining indices stay valid,
            // and DestroyImmediate removes them at once so prepareStructure starts from an empty
            // object.
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }

            // The structure is built before base unserializing, and false is passed so onCreated
            // runs only at the end, after level data is loaded.
            prepareStructure(serializer);
            base._unSerializeImpl(serializer, false);

            DataModel model = Game2.GetBootManager().getGameDataModel();

            myTriggers = model.getLevelTriggers(myLevelNum);
            if (myTriggers != null)
            {
                for (int i = 0; i < myTriggers.Count; ++i)
                    myTriggers[i].startListen();

                // On destroy every trigger stops listening; the lambda reads the field, so it uses
                // whatever list the field holds at that moment.
                this.addDestroyHandler(new HookHandler(() =>
                {
                    for (int i = 0; i < myTriggers.Count; ++i)
                        myTriggers[i].stopListen();
                }));
            }
            else
            {
                myTriggers = new List<Trigger>();
            }

            myLevelStrings = model.getLevelStrings(myLevelNum);

            myStartValues = model.getLevelData(myLevelNum);

            // Default three-star time when the level has no data.
            int threeStarsTimeInSec = 60;

            if (myStartValues != null)
            {
                // For each start variable, its value as a float lowers the achievement counter of
                // the same name and is announced through ResourceSetEvent.
                myStartValues.forEach(delegate(Variable variable)
                {
                    AchieveManager.reduceAchieveCounter(variable.getName(), TypeConvert.asFloat(variable.getValue()));
                    
                    Game2.Events.fireEvent(new ResourceSetEvent(variable.getName(), TypeConvert.asFloat(variable.getValue())));
                });
                threeStarsTimeInSec = myStartValues.ThreeStarsLevelTime;
            }

            int millisecondsThreeStarsTimeInSec = threeStarsTimeInSec * 1000;
            // The logic variable receives the unscaled milliseconds, while the field is then
            // scaled; 60 s gives 60000 in the variable and, with a multiplier of 1.5, 90000 in the
            // field.
            Game2.MainLogic.getVariable(LogicHelper.str_3stars_level_time).setValue(millisecondsThreeStarsTimeInSec);
            myLevel3StarsTimeInMilliseconds = TypeConvert.asFloat(millisecondsThreeStarsTimeInSec);
            myLevel3StarsTimeInMilliseconds *= Configuration.GetThreeStarsLevelTimeMul();

            // Applies the z offset again after the base class has unserialized.
            GridgroundLayer.TransformDataComponent.move(new Vector3(0, 0, -1 * myScaleForZ));

            // onCreated runs only on request, after triggers, strings and start values are in
            // place; weather is created after it.
            if (callOnCreate)
                onCreated();

            createWeatherEffects();
        }

        public void createWeatherEffects()
        {
            // Does nothing while the game is paused or when the level has no data.
            if (Game2.IsPaused()) return;
            if (myStartValues == null) return;

            if (myWeatherObject != null)
                myWeatherObject.destroy();

            // Rain and snow need both an animator and a sequence name; darkness below is handled
            // either way.
            if (!String.IsNullOrEmpty(myStartValues.WeatherAnimator) && !String.IsNullOrEmpty(myStartValues.WeatherSequence)) 
            {
                // Rain also plays a looping sound kept in myRainSound; the particle angle passed
                // on is the particle angle plus the weather angle.
                if (myStartValues.Weather == "rain")
                {
                    myRainSound = Game2.GameRegistry.playSound("rain", true);
                    myWeatherObject = ParticlesEffects.rain(Str.create(myStartValues.WeatherAnimator), Str.create(myStartValues.WeatherSequence),
                        myStartValues.WeatherStartSizeX, myStartValues.WeatherStartSizeY, myStartValues.WeatherParticleAngle + myStartValues.WeatherAngle, myStartValues.WeatherIntensity, myStartValues.WeatherSpeed);
                    myWeatherObject.TransformDataComponent.updateable = false;
                    GridgroundLayer.addChild(myWeatherObject);
                    // Rain sits at height 14, snow at 6, both at z -150 inside the gridground
                    // layer.
                    myWeatherObject.transform.localPosition = new Vector3(0, 14, -150);
                    myWeatherObject.transform.eulerAngles = new Vector3(90, 0, 0);
                    // Tilt from the weather angle: -20 gives (70, 90, 90), 20 gives (70, 270,
                    // 270), and 0 keeps (90, 0, 0).
                    if (myStartValues.WeatherAngle < 0)
                    {                      
                        myWeatherObject.transform.eulerAngles = new Vector3(90 + myStartValues.WeatherAngle, 90, 90);
                    }
                    else if (myStartValues.WeatherAngle > 0)
                    {                      
                        myWeatherObject.transform.eulerAngles = new Vector3(90 - myStartValues.WeatherAngle, 270, 270);
                    }
                    // Lightning only runs together with rain or snow particles, and its chain
                    // lives as long as those particles.
                    if (myStartValues.IsLightning)
                        createLightningEffectJob(myWeatherObject);
                }
                else if (myStartValues.Weather == "snow")
                {
                    myWeatherObject = ParticlesEffects.snow(Str.create(myStartValues.WeatherAnimator), Str.create(myStartValues.WeatherSequence),
                        myStartValues.WeatherStartSizeX, myStartValues.WeatherStartSizeY, myStartValues.WeatherParticleAngle + myStartValues.WeatherAngle, myStartValues.WeatherIntensity, myStartValues.WeatherSpeed);
                    myWeatherObject.TransformDataComponent.updateable = false;
                    GridgroundLayer.addChild(myWeatherObject);
                    myWeatherObject.transform.localPosition = new Vector3(0, 6, -150);
                    myWeatherObject.transform.eulerAngles = new Vector3(90, 0, 0);
                    if (myStartValues.WeatherAngle < 0)
                    {
                        myWeatherObject.transform.eulerAngles = new Vector3(90 + myStartValues.WeatherAngle, 90, 90);
                    }
                    else if (myStartValues.WeatherAngle > 0)
                    {
                        myWeatherObject.transform.eulerAngles = new Vector3(90 - myStartValues.WeatherAngle, 270, 270);
                    }
                    if (myStartValues.IsLightning)
                        createLightningEffectJob(myWeatherObject);
                }
            }
            // Darkness does not depend on the weather type.
            if (myStartValues.IsDarkness)
            {
                createDarknessEffect(myStartValues.DarknessAlpha);
            }
        }

        public void setDarknessAlpha(float darknessAlpha = 0f)
        {
            // Alpha goes into the w component of _HSLAAdjust on the shared material; the default
            // argument 0 is passed straight through.
            if (myDarknessObject != null)
            {
                MeshRenderer meshRender = myDarknessObject.GetComponent<MeshRenderer>();
                if(meshRender.sharedMaterial != null)
                    meshRender.sharedMaterial.SetVector("_HSLAAdjust", new Vector4(0, 0, 0, darknessAlpha));
            }
        }

        public void stopWeather()
        {
            stopWeatherObject();
            stopLightning();
        }

        public void stopWeatherObject()
        {
            // Turns off looping instead of destroying the particles, and stops the rain sound if
            // one was started.
            if (myWeatherObject != null)
                myWeatherObject.loop = false;
            if (myRainSound != null)
                myRainSound.Stop();
        }

        public void stopLightning()
        {
            // Stops only the timer in lightningJob, which is the most recently scheduled one.
            Game2.LateUpdateLoop.stopJob(lightningJob);
        }

        private void createDarknessEffect(float darknessAlpha)
        {
            int screenWidth = Screen.width;
            int screenHeight = Screen.height;
            myDarknessObject = BaseObject.createObject<BaseObject>();
            // The world point of the screen's top-right corner gives the plane's width and height.
            Vector3 point = Game2.GameCamera().ScreenToWorldPoint(new Vector3(screenWidth, screenHeight));           
            MeshUtils.createPlaneMesh(myDarknessObject, point.x, point.y);
            MeshRenderer meshRender = myDarknessObject.GetComponent<MeshRenderer>();
            // Any existing material is freed before an HSBA fog material with a black pixel
            // texture replaces it.
            if (meshRender.sharedMaterial != null)
                MaterialUtils.freeMaterial(meshRender.sharedMaterial);
            meshRender.sharedMaterial = MaterialUtils.allocMaterialHSBA("FogShaderMaterial");
            ResourceHandle<Texture> texToken = Game2.Profile.loadResource<Texture>(SystemStrings.str_blackPixelPath);
            meshRender.sharedMaterial.mainTexture = texToken.Asset();
            meshRender.sharedMaterial.SetVector("_HSLAAdjust", new Vector4(0, 0, 0, darknessAlpha));
            myDarknessObject.name = "darkness";
            myDarknessObject.TransformDataComponent.updateable = false;
            GridgroundLayer.addChild(myDarknessObject);
            myDarknessObject.transform.localPosition = new Vector3(0,0, -150);            
        }

        private void createLightningEffectJob(ParticlesObject rain)
        {
            // Each firing, after a random delay between 10000 and 15000, plays a sound and reuses
            // one shared lightning effect, placing it at a random x in -6..6 with a random tilt in
            // -45..45, tilted the same way as the weather.
            lightningJob = Game2.LateUpdateLoop.addTimerByKey(NIMathUtils.randomNormal(10000, 15000), delegate()
            {
                Game2.GameRegistry.playSound("lighting", false);
                if (myAutoLightning == null)
                {
                    myAutoLightning = ParticlesEffects.autoLightning(Str.create("partsnow"), Str.create("idle0"));                    
                    GridgroundLayer.addChild(myAutoLightning);
                }
                myAutoLightning.transform.localRotation = Quaternion.Euler(-90, 0, 0);

                myAutoLightning.transform.localPosition = new Vector3(NIMathUtils.randomNormal(-6, 6), 9, -150);
                float angle = NIMathUtils.randomNormal(-45, 45);              
                if (angle < 0)
                {
                    myAutoLightning.transform.eulerAngles = new Vector3(-90 + angle, 90, 90);
                }
                else if (angle > 0)
                {
                    myAutoLightning.transform.eulerAngles = new Vector3(-90 - angle, 270, 270);
                }   
                myAutoLightning.play();

                // While the rain is alive, the camera lightness is animated 0.75 to -0.25, to 0.9,
                // to -0.5, to 0, and the next lightning is scheduled; once the rain is gone the
                // chain ends.
                if (rain.isAlive())
                {
                    ITween tweenFirst = createCameraLightnessTween(0.25f, 0.75f, -0.25f);
                    ITween tweenBack = createCameraLightnessTween(0.2f, -0.25f, 0.9f);
                    ITween tweenSecond = createCameraLightnessTween(0.25f, 0.9f, -0.5f);
                    ITween tweenSecondBack = createCameraLightnessTween(0.2f, -0.5f, 0f);
                    TweenSequence sequence = new TweenSequence(false);
                    sequence.addTween(tweenFirst);
                    sequence.addTween(tweenBack);
                    sequence.addTween(tweenSecond);
                    sequence.addTween(tweenSecondBack);
                    rain.getEntity().get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId).AddTween(Str.create("lightning"), sequence);
                    Application.TweenManager.killTween(sequence);
                    // When the game is not running, the camera HsbaEffect is destroyed once the
                    // flash sequence completes.
                    if (!Game2.IsRunning())
                        sequence.SetOnCompleted(new TweenCallback(delegate()
                        {
                            HsbaEffect effect = Game2.GameCamera().GetComponent<HsbaEffect>();
                            if (effect != null)
                                effect.destroy();
                        }));
                    createLightningEffectJob(rain);
                }
            }, "lightning");
        }

        private ITween createCameraLightnessTween(float duration, float startValue, float finishValue)
        {
            // Each tweened value replaces only the z component of the camera HsbaEffect
            // adjustment, adding the effect if absent, and pushes it to the shader.
            return new FloatTween(duration, startValue, finishValue, new EasingFunction(Easing2.Linear),
                    new TweenValueHandler(delegate(object value)                 // value setter
                    {
                        float progress = (float)value;
                        HsbaEffect effect = TransformUtils.getOrAddComponent<HsbaEffect>(Game2.GameCamera());
                        Vector4 shaderData = effect.HslaAdjust;
                        effect.HslaAdjust = new Vector4(shaderData.x, shaderData.y, progress, shaderData.w);
                        effect.updateShader();
                    }),
                    false);
        }

        protected virtual void prepareStructure(JsonSerializer serializer)
        {
            // Overrides must leave GridgroundLayer set, since scaling, weather and darkness all
            // attach to it.
            GridgroundLayer = DisplayObject.createObject<DisplayObject>();

            GridgroundLayer.name = "gridground";

            addChild(GridgroundLayer);
            GridgroundLayer.TransformDataComponent.move(new Vector3(0, 0, -1 * myScaleForZ));
        }

        public virtual void onLoaded()
        {
            // Reacts only to application focus loss or application pause while the game itself is
            // not paused; with the base isReadyToStart returning false, the base class never opens
            // the menu.
            listenEvents<PauseChangedEvent>(delegate(PauseChangedEvent evt)
            {
                if (Game2.IsPaused())
                    return;

                if (GameTime.PausedByApplicationFocus() || GameTime.PausedByApplicationPause())
                {
                    if (isCompleted() == false && !TutorialManager.isTutorialActive() && isReadyToStart() && openPauseOnFocusLost)
                    {
                        Game2.GetBootManager().openPauseMenu();
                    }
                }
            });
        }

        //----------------------------------------
        // StartValues Управление
        //----------------------------------------

        public void setStartValue(Str key, IComparable value)
        {
            // Created on demand with the integer part of the current three-star time.
            if (myStartValues == null)
                myStartValues = new LevelData((int)myLevel3StarsTimeInMilliseconds);

            myStartValues.addVariable(new Variable(key, value));
        }

        public object getStartValue(Str key)
        {
            if (myStartValues == null)
                myStartValues = new LevelData((int)myLevel3StarsTimeInMilliseconds);

            return myStartValues.getVariableValue(key);
        }

        /// <summary>
        /// Set by createLevelObject and returned by getLevelObject; holds the last instance
        /// created.
        /// </summary>
        static LevelObject levelObject = null;

        public static LevelObject getLevelObject()
        {
            if (levelObject != null)
                return levelObject;

            return null;
        }

        public virtual LevelInfoPopup createLevelInfoPopup()
        {
            return DisplayObject.createObject<LevelInfoPopup>();
        }

        public static LevelObject createLevelObject(Type levelObjectType)
        {
            // Creates an instance of the given type, stores it as the current level and names it
            // "LevelObjects".
            levelObject = DisplayObject.createObject<LevelObject>(levelObjectType, false);
            levelObject.name = "LevelObjects";
            return levelObject;
        }

        /// <summary>
        /// Default z offset; GridgroundLayer is moved by -0.2 on z unless setScaleForZ changes it.
        /// </summary>
        float myScaleForZ = 0.2f;
    }
}
