/*
 * Tests the world reached through Game2.Tweener. Families track which registered entities hold a
 * set of components, systems tick a family's members during GameFrame.Run in priority order, and
 * removing an entity sets off the event, tween and level-object cleanup that goes with it. The
 * world is static, so each test registers its own entities and destroys them in finally blocks.
 * Systems a test adds stay in the world, which is why their families key on this file's private
 * components. Families come from All(...).get() or AnyOf(...).get() and are read through members.
 */
using System.Collections.Generic;
using App.Trees;
using Application;
using Behaviours;
using EditorEvents;
using Game;
using Gameplay;
using ni.events;
using ni.game.based;
using ni.utils;
using ni.utils.str;
using Xunit;

namespace Tests.Entities
{
    public class EntitySystemTests
    {
        // Components only these tests give, so the tests' families and systems see only the tests' entities
        // (the world is static and keeps its systems for the rest of the run).
        private sealed class Marked : ComponentKey
        {
        }

        private sealed class Speed : ComponentKey
        {
            /// <summary>
            /// Looked up once from TypeRegistry; MoveSystem passes it to get&lt;Speed&gt; on every
            /// tick.
            /// </summary>
            public static readonly int TypeId = TypeRegistry.Get(typeof(Speed)).GetId();

            public float PerSecond;
        }

        private sealed class Doomed : ComponentKey
        {
        }

        // Moves its entities along x by their speed and notes every tick, with the system's name.
        private sealed class MoveSystem : DynamicSystem
        {
            private readonly string myName;

            private readonly List<string> myLog;

            /// <summary>
            /// The family is every entity holding both TransformComponent and Speed, and priority
            /// orders this system against the others, lower first, as the priority test checks.
            /// </summary>
            public MoveSystem(string name, int priority, List<string> log)
                : base(Game2.Tweener.All(typeof(TransformComponent), typeof(Speed)).get(), priority)
            {
                myName = name;
                myLog = log;
            }

            protected override void Tick(EntityHandle entity, float deltaTime)
            {
                myLog.Add(myName + ":" + entity);
                // Adds speed times the frame's time: at 4 per second over a 0.5 s run that is 2
                // per system, so the two MoveSystems move the entity 4 in all.
                entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).PosX += entity.get<Speed>(Speed.TypeId).PerSecond * deltaTime;
            }
        }

        // Each tick removes the other entities of its family from the world.
        private sealed class CullSystem : DynamicSystem
        {
            /// <summary>
            /// Every entity this system ticked, in order; the removal test expects only one entry.
            /// </summary>
            public readonly List<EntityHandle> Ticked = new List<EntityHandle>();

            public CullSystem() : base(Game2.Tweener.All(typeof(Doomed)).get(), 0)
            {
            }

            protected override void Tick(EntityHandle entity, float deltaTime)
            {
                Ticked.Add(entity);
                // Read through members, a copy, so destroying entities inside the loop does not
                // change the list being walked.
                List<EntityHandle> others = members(Game2.Tweener.All(typeof(Doomed)).get());
                foreach (EntityHandle other in others)
                {
                    if (other != entity)
                    {
                        Game2.Tweener.destroyEntity(other);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the family's current entities out of the ReadOnlyList into a new List. Tests can
        /// then use Contains and list equality, and a list already taken is not changed by later
        /// world changes.
        /// </summary>
        private static List<EntityHandle> members(Family family)
        {
            var list = new List<EntityHandle>();
            ReadOnlyList<EntityHandle> entities = Game2.Tweener.GetEntities(family);
            for (int i = 0; i < entities.Count(); i++)
            {
                list.Add(entities.GetAt(i));
            }
            return list;
        }

        /// <summary>
        /// Creates an entity with the common components and registers it in the world, so families
        /// can see it.
        /// </summary>
        private static GameEntity levelEntity()
        {
            GameEntity entity = EntityUtils.createEntityWithCommonComponents();
            Game2.Tweener.registerEntity(entity);
            return entity;
        }

        [Fact]
        public void CommonEntityIsFoundThroughItsFamilyAfterTheWorldUpdates()
        {
            // Asked for before the entity exists, so the test checks that a family already held
            // picks up a new member.
            Family family = Game2.Tweener.All(typeof(TransformComponent), typeof(LayerComponent)).get();
            GameEntity entity = EntityUtils.createEntityWithCommonComponents();
            try
            {
                TransformComponent transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                Assert.NotNull(transform);
                Assert.Same(entity, transform.C());
                Assert.NotNull(entity.get<NameComponent>(NameComponent.TypeId));
                Assert.NotNull(entity.get<Behaviours.TweenManager>(Behaviours.TweenManager.TweenManagerTypeId));
                // Not registered yet, so even with matching components the entity is outside the
                // family.
                Assert.DoesNotContain(entity, members(family));

                Game2.Tweener.registerEntity(entity);
                GameFrame.Run(1f / 60f);

                Assert.Contains(entity, members(family));
                // The same component set in another order gives back the same Family object.
                Assert.Same(family, Game2.Tweener.All(typeof(LayerComponent), typeof(TransformComponent)).get());
            }
            finally
            {
                Game2.Tweener.destroyEntity(entity);
            }
        }

        [Fact]
        public void FamiliesFollowComponentsAddedAndRemovedInTheWorld()
        {
            Family marked = Game2.Tweener.All(typeof(TransformComponent), typeof(Marked)).get();
            GameEntity entity = levelEntity();
            try
            {
                // Giving the common components again keeps the ones the entity has.
                TransformComponent transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
                Assert.Same(entity, EntityUtils.createEntityWithCommonComponents(entity));
                Assert.Same(transform, entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId));
                Assert.DoesNotContain(entity, members(marked));

                // The entity is already registered, so the family updates at once, with no frame
                // run.
                Marked mark = entity.addComponent(Game2.Tweener.createComponent<Marked>());
                Assert.Contains(entity, members(marked));
                // A family first asked for now is filled with the entities already in the world.
                Assert.Contains(entity, members(Game2.Tweener.AnyOf(new[] { typeof(Marked), typeof(Speed) }).get()));

                // Only the family needing Marked loses the entity; the one needing just
                // TransformComponent keeps it.
                entity.RemoveComponent(typeof(Marked));
                Assert.DoesNotContain(entity, members(marked));
                Assert.Null(mark.C());
                Assert.Contains(entity, members(Game2.Tweener.All(typeof(TransformComponent)).get()));
            }
            finally
            {
                Game2.Tweener.destroyEntity(entity);
            }
        }

        [Fact]
        public void SystemTicksOnlyTheEntitiesOfItsFamilyByPriority()
        {
            var log = new List<string>();
            GameEntity moving = levelEntity();
            GameEntity still = levelEntity();
            try
            {
                // Only moving gets Speed, so still stays out of MoveSystem's family and keeps x at
                // 0.
                moving.addComponent(Game2.Tweener.createComponent<Speed>()).PerSecond = 4f;
                // Added out of order: the lower priority runs first.
                Game2.Tweener.addSystem(new MoveSystem("late", 5, log));
                Game2.Tweener.addSystem(new MoveSystem("early", 1, log));
                GameFrame.Sync();
                // Cleared after the systems are added so the log holds only the run checked below.
                log.Clear();

                GameFrame.Run(0.5f);

                // One tick per system for the one member: early (priority 1) before late (priority
                // 5), although late was added first.
                Assert.Equal(new List<string> { "early:" + moving, "late:" + moving }, log);
                // Two systems each moving 4 per second times 0.5 s make 4, compared to three
                // decimal places.
                Assert.Equal(4f, moving.get<TransformComponent>(TransformComponent.TransformComponentTypeId).PosX, 3);
                Assert.Equal(0f, still.get<TransformComponent>(TransformComponent.TransformComponentTypeId).PosX);
            }
            finally
            {
                Game2.Tweener.destroyEntity(moving);
                Game2.Tweener.destroyEntity(still);
            }

            // Its entity gone, the systems tick nothing.
            log.Clear();
            GameFrame.Run(0.5f);
            Assert.Empty(log);
        }

        [Fact]
        public void EntityRemovedDuringTheUpdateIsNotTicked()
        {
            GameEntity first = levelEntity();
            GameEntity second = levelEntity();
            first.addComponent(Game2.Tweener.createComponent<Doomed>());
            second.addComponent(Game2.Tweener.createComponent<Doomed>());
            // Whichever Doomed entity is ticked first destroys the other. The log holding only
            // first shows that second, destroyed mid-update, was skipped.
            var system = new CullSystem();
            Game2.Tweener.addSystem(system);

            GameFrame.Run(1f / 60f);

            Assert.Equal(new List<EntityHandle> { first }, system.Ticked);
            Assert.False(second.isAlive());
            // The system removes only the others, so first is destroyed here.
            Game2.Tweener.destroyEntity(first);
        }

        [Fact]
        public void RemovedEntityLeavesItsFamiliesAndFiresEntityChangedEvent()
        {
            Family family = Game2.Tweener.All(typeof(TransformComponent), typeof(NameComponent)).get();
            GameEntity entity = levelEntity();
            TransformComponent transform = entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId);

            // A running tween the entity holds is finished silently when the entity goes.
            float tweened = -1f;
            bool tweenCompleted = false;
            // Ten seconds from 0 to 1, far longer than the test, so the tween is still under way
            // when the entity goes; tweened keeps its last value.
            var tween = new FloatTween(10f, 0f, 1f, null, value => tweened = (float)value);
            tween.SetOnCompleted(() => tweenCompleted = true);
            EntityUtils.addTweenToTweenComponent(entity, Str.create("pulse"), tween);
            Application.TweenManager.Add(tween);

            var seen = new List<string>();
            // For this entity only, records whether it is still in the family and still holds its
            // transform when the event fires.
            IListenerHolder listener = Game2.Events.registerListener<EntityChangedEvent>(e =>
            {
                if (e.Entity == entity)
                {
                    seen.Add("inFamily=" + members(family).Contains(entity) + " transform=" + (e.Entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId) == transform));
                }
            });
            try
            {
                Assert.Contains(entity, members(family));

                Game2.Tweener.destroyEntity(entity);
                // Destroyed twice; the single entry in seen shows the second call fired no event.
                Game2.Tweener.destroyEntity(entity);

                // Fired once, out of its families, with its components still there.
                Assert.Equal(new List<string> { "inFamily=False transform=True" }, seen);
                Assert.False(entity.isAlive());
                Assert.DoesNotContain(entity, members(family));
                Assert.Equal(0, entity.getComponents().Count());
                Assert.Null(transform.C());
                // Finished by TweenTests' naming: set to its end value 1, with no completion
                // callback.
                Assert.True(tween.IsRunning());
                Assert.Equal(1f, tweened);
                Assert.False(tweenCompleted);
                GameFrame.Run(1f / 60f);
                Assert.False(Application.TweenManager.B(tween));
            }
            finally
            {
                listener.unlisten();
            }
        }

        [Fact]
        public void LevelObjectAndItsEntityGoTogether()
        {
            // Every entity holding an ObjectReferenceComponent.
            Family views = Game2.Tweener.All(typeof(ObjectReferenceComponent)).get();

            // Destroying the view removes its entity.
            BaseObject destroyed = BaseObject.createObject<BaseObject>();
            GameEntity destroyedEntity = destroyed.getEntity();
            Assert.Contains(destroyedEntity, members(views));
            Assert.Same(destroyed, destroyedEntity.getBaseObject());
            destroyed.destroy();
            Assert.False(destroyedEntity.isAlive());
            Assert.DoesNotContain(destroyedEntity, members(views));

            // Removing the entity destroys its view (Game2's EntityChangedEvent listener).
            BaseObject removed = BaseObject.createObject<BaseObject>();
            GameEntity removedEntity = removed.getEntity();
            Game2.Tweener.destroyEntity(removedEntity);
            Assert.False(removed.isAlive());
            Assert.DoesNotContain(removedEntity, members(views));
        }
    }
}
