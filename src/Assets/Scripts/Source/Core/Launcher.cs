/*
 * Bootstrap component that survives scene loads and creates a child holder object. It then
 * attaches a boot manager whose concrete type is named in configuration. Other code reaches that
 * manager through getBootManager once Awake has run.
 */
using System;
using UnityEngine;
using ni.game.based;
using Application;

namespace ni.core
{
    public class Launcher : MonoBehaviour
    {
        private static bool myIsRuntime = true;
        private BaseBootManager myBootManager;

        public static bool isRuntime()
        {
            return myIsRuntime;
        }

        private void Awake()
        {
            GameObject bootManagerHolder = GameObject.Find("BOOT_MANAGER_HOLDER");
            // Removes a holder left from an earlier launch, so only one object with this name
            // exists.
            if(bootManagerHolder != null)
            {
                BaseObject.destroy(bootManagerHolder);
            }
            Game2.GetCoreLogger(LogCategories.Core)?.p(Game2.DataPath());
            DontDestroyOnLoad(gameObject);
            Game2.GetCoreLogger(LogCategories.Core)?.p("blue", "Launcher.Awake");
            GameObject bootManager = new GameObject("BOOT_MANAGER_HOLDER");
            bootManager.transform.SetParent(transform);

            // The configured name must be resolvable by Type.GetType, for example
            // assembly-qualified when the class lives in another assembly.
            var bootClassType = Type.GetType(Configuration.GetBootManagerClass().String);
            if (bootClassType == null)
            {
                Game2.GetWindowLogger(LogCategories.Core)?.p("red", "BootManager class cannot be found");
            }
            myBootManager = (BaseBootManager)bootManager.AddComponent(bootClassType);
        }

        public BaseBootManager getBootManager()
        {
            return myBootManager;
        }
    }
}
