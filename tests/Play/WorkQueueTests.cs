using System.Collections.Generic;
using Application;
using ni.events;
using Behaviours;
using EditorEvents;
using ni.game.logic.workqueue;
using ni.ui;
using Tests.Game;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Play
{
    // The worker job queue of level 2: a click on an object with an actor work (its "queueForWork" action) queues it for
    // the role's workers (cost spent, checkmark); the worker leaves his hut, walks over the spots (behaviour trees
    // idle → runToWork → runToBase), works, the work's actions run, and he goes back and parks. A right click on the
    // queued object cancels the work and refunds its cost; work that cannot be paid or reached is refused.
    public class WorkQueueTests
    {
        private static bool atBase()
        {
            // The level has one worker, so a count of 1 means he is parked.
            return UnitWorkQueue.getWorkersAtBaseCount(PlaySession.Worker) == 1;
        }

        [Fact]
        public void ClickingTheLogPileSendsTheWorkerWhoChopsTheWoodAndGoesBackToHisHut()
        {
            PlaySession.StartLevelTwo();
            GameEntity worker = PlaySession.TheWorker();
            TransformComponent at = worker.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            Vector3 hut = at.GetPosition();
            Assert.Equal(1, UnitWorkQueue.getTotalWorkersCount(PlaySession.Worker));
            Assert.True(atBase());
            // While parked, his view is hidden.
            Assert.False(PlaySession.View(worker).isActive());

            PlaySession.Click("logs");
            GameEntity logs = PlaySession.Entity("logs");
            Assert.True(UnitWorkQueue.isEntityMarked(logs));
            Assert.NotNull(BootedGame.FindByName("MA: checkmark"));
            PlaySession.Seconds(1);
            Assert.False(atBase());
            Assert.True(PlaySession.View(worker).isActive());
            // After one second he has left the hut and moved more than half a unit to the right.
            Assert.True(at.GetPosition().x > hut.x + 0.5f);

            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("wood") == 2, 8));
            Assert.False(UnitWorkQueue.isEntityMarked(logs));
            // the wood's "+2" flies up from the pile ("fireResourceAddedEvent")
            Assert.True(PlaySession.WaitUntil(() => woodLabel() != null, 0.5f));
            Assert.Equal("+2", woodLabel().GetComponentsInChildren<TMP_Text>()[0].text);
            Assert.True(PlaySession.WaitUntil(atBase, 8));
            Assert.False(PlaySession.View(worker).isActive());
            // He parks exactly where he started.
            Assert.Equal(hut, at.GetPosition());
            // the pile is bound again: another click, another 2 wood
            PlaySession.Click("logs");
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("wood") == 4, 10));
            Assert.Empty(BootedGame.TakeErrors());
        }

        private static FlyingResourceCountWindow woodLabel()
        {
            // The label is filtered by resource, since the bakery's food labels fly at the same
            // time.
            foreach (FlyingResourceCountWindow label in Object.FindObjectsOfType<FlyingResourceCountWindow>())
            {
                if (label.getResourceName().String == "wood")
                {
                    return label;
                }
            }
            return null;
        }

        [Fact]
        public void RightClickOnQueuedWorkCancelsItRefundsTheCostAndTheWorkerGoesBack()
        {
            PlaySession.StartLevelTwo();
            PlaySession.SetVar("wood", 2);
            MenuTests.OpenWorkshopMenu();
            MenuTests.ClickMenuButton("toolsmenuico");
            GameEntity workshop = PlaySession.Entity("workshop");
            Assert.True(UnitWorkQueue.isEntityMarked(workshop));
            Assert.Equal(0, PlaySession.Var("wood"));

            // Thirty frames let the worker set out before the work is cancelled.
            BootedGame.Frames(30);
            PlaySession.RightClick("workshop");
            BootedGame.Frames(2);
            Assert.False(UnitWorkQueue.isEntityMarked(workshop));
            // The 2 wood spent on the order come back.
            Assert.Equal(2, PlaySession.Var("wood"));
            Assert.True(PlaySession.WaitUntil(atBase, 8));
            PlaySession.Seconds(3);
            // Three more seconds pass with no tools made, so the cancelled work never ran.
            Assert.Equal(0, PlaySession.Var("tools"));
            Assert.Empty(BootedGame.TakeErrors());
        }

        // The rules the queue rests on: work it cannot pay is refused (nothing spent, nothing queued); work beyond a
        // blocker on the spot path is refused with the way shown (flags along it for a second, the blocker pulsing);
        // the blocker cleared by the worker unblocks the spot and the same work is then taken.
        [Fact]
        public void WorkIsRefusedWhenItCannotBePaidOrReachedAndTakenOnceTheWayIsCleared()
        {
            PlaySession.StartLevelTwo();
            List<CantDoActionsEvent> refused = new List<CantDoActionsEvent>();
            // Every refusal is recorded, so each one can be counted.
            IListenerHolder listener = Game2.Events.registerListener<CantDoActionsEvent>(evt => refused.Add(evt));

            MenuTests.OpenWorkshopMenu();
            MenuTests.ClickMenuButton("toolsmenuico");
            // No wood, so the tools cost cannot be paid: one refusal, nothing spent, nothing
            // queued.
            Assert.Single(refused);
            Assert.False(UnitWorkQueue.isEntityMarked(PlaySession.Entity("workshop")));
            Assert.Equal(0, PlaySession.Var("wood"));
            BootedGame.Frames(30);

            PlaySession.Click("logs2");
            // The second refusal is for the blocked way to "logs2".
            Assert.Equal(2, refused.Count);
            Assert.False(UnitWorkQueue.isEntityMarked(PlaySession.Entity("logs2")));
            // The flags along the way appear within ten frames and are gone by a second and a
            // half.
            BootedGame.Frames(10);
            Assert.NotNull(BootedGame.FindByName("MA: wrongpoint"));
            PlaySession.Seconds(1.5f);
            Assert.Null(BootedGame.FindByName("MA: wrongpoint"));

            PlaySession.Click("stone");
            // Clearing the stone sets AllSpotsUnblocked to 1 and removes the stone's entity.
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("AllSpotsUnblocked") == 1, 10));
            Assert.Null(PlaySession.Entity("stone"));
            PlaySession.Click("logs2");
            // No new refusal this time; the same work is now taken.
            Assert.Equal(2, refused.Count);
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("wood") == 2, 12));
            listener.unlisten();
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
