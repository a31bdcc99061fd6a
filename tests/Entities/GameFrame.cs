using Application;
using UnityEngine;

namespace Tests.Entities
{
    // One frame of the game as BaseBootManager.Update runs it: the player's clock moves on, Game2.Tick advances
    // GameTime from it and updates the world (Game2.Tweener), then the global tweens are updated. With the booted game
    // (tests/Game/BootedGame.cs) alive, its boot manager's Update does that inside the player's frame.
    internal static class GameFrame
    {
        /// <summary>
        /// deltaTime only moves the player's clock; Game2.Tick takes its delta from that clock.
        /// </summary>
        public static void Run(float deltaTime)
        {
            // the player's first scene holds the main camera, which Game2.Tick (through the window manager) uses
            if (Camera.main == null)
            {
                GameObject cameraObject = new GameObject("Main Camera");
                cameraObject.tag = "MainCamera";
                cameraObject.AddComponent<Camera>();
            }
            PlayerHost.Frame(deltaTime);
            // With a boot manager alive, PlayerHost.Frame has already run its Update; ticking here
            // too would update the world and tweens twice.
            if (Game2.GetBootManager() == null)
            {
                Game2.Tick();
                Application.TweenManager.update();
            }
        }

        // A frame that takes no time: lines GameTime up with the player's clock, so the next frame's delta is its own.
        public static void Sync()
        {
            Run(0f);
        }

        // A frame up to the next whole quarter second of the player's clock: from there, frames of quarter seconds add
        // up exactly. The clock is a float, as in Unity, and a frame that crosses a power of two is rounded otherwise.
        public static void SyncToQuarterSecond()
        {
            float now = Time.realtimeSinceStartup;
            // Example: now 3.1 gives Ceiling(12.4) = 13, so a frame of 3.25 − 3.1 = 0.15.
            Run((float)System.Math.Ceiling(now * 4f) / 4f - now);
        }
    }
}
