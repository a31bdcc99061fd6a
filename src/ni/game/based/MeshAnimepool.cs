using System.Collections.Generic;

using UnityEngine;

using ni.animation;
using ni.animation.mesh;
using ni.utils.str;

using Application;
using App.Trees;

namespace ni.game.based
{
    /// <summary>
    /// Пул анимаций мешей. Мешевые анимации создаются очень долго, поэтому часть анимаций, которая не должна пересоздаваться
    /// засовываем сюда.
    /// </summary>
    public static class MeshAnimatorPool
    {
        /// <summary>
        /// One stack per resource name. The most recently pooled animator is handed out first.
        /// </summary>
        static readonly KeyValueMap<Str, Stack<MeshAnimator>> myMeshAnimatorPool;

        static readonly BaseObject meshAnimatorsHolder;

        /// <summary>
        /// Помещает меш анимацию в пул
        /// </summary>
        /// <param name="resName">Название помещаемой анимации, или же название ресурса, из которого создавалась анимация</param>
        /// <param name="meshAnimator">Мешевая анимация</param>
        // ReSharper disable once InconsistentNaming
        public static void pushMeshAnimator(Str resName, MeshAnimator meshAnimator)
        {
            // Dead animators and empty names are ignored, and nothing is pooled for them.
            if (meshAnimator.isAlive() == false)
            {
                return;
            }

            if (Str.isNullOrEmpty(resName))
                return;

            // Reparenting under the inactive holder hides pooled animators.
            meshAnimatorsHolder.addChild(meshAnimator);

            // Resets alpha and stencil state so that the next user does not inherit fading or
            // masking.
            meshAnimator.rendererHolder.setAlpha(1);
            meshAnimator.rendererHolder.StencilMask = 0;
            meshAnimator.rendererHolder.StencilComp = 8;
            meshAnimator.rendererHolder.updateShader();

            meshAnimator.gameObject.layer = LayerMask.NameToLayer("Default");//Hack что бы не отлавливался onClick в полотне (Фейковый клик)

            getMeshAnimatorPool(resName).Push(meshAnimator);
        }

        /// <summary>
        /// Извлекает из пула меш анимацию с названием resName
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public static MeshAnimator popMeshAnimator(Str resName, bool returnNull = false)
        {
            // A popped animator is still under the holder, so the caller must reparent it. When
            // the pool is empty a new one is created. The result may be null when returnNull is
            // set or when the resource is not a MeshAnimator.
            Stack<MeshAnimator> stack = getMeshAnimatorPool(resName);
            if (stack.Count == 0)
            {
                return AnimatorRegistry.createFromResource(resName, false, returnNull) as MeshAnimator;
            }
            else
            {
                return stack.Pop();
            }
        }

        /// <summary>
        /// Извлечь стек анимаций для ресурса с названием resName
        /// </summary>
        static Stack<MeshAnimator> getMeshAnimatorPool(Str resName)
        {
            // The stack is created on first request, so popping an unknown name also registers an
            // empty stack.
            Stack<MeshAnimator> stack = myMeshAnimatorPool.get(resName);
            
            if (stack == null)
            {
                stack = new Stack<MeshAnimator>();
                myMeshAnimatorPool.set(resName, stack);
            }

            return stack;
        }

        /// <summary>
        /// Статический конструктор, здесь инициализуется анимейтор пул
        /// </summary>
        static MeshAnimatorPool()
        {
            myMeshAnimatorPool = new KeyValueMap<Str, Stack<MeshAnimator>>();
            meshAnimatorsHolder = DisplayObject.createObject<BaseObject>();
            meshAnimatorsHolder.name = "MeshAnimatorsHolder";
            // The holder is parked only if a parking place exists, and it is deactivated in either
            // case.
            if (Game2.GetParkingPlace() != null)
                Game2.ParkObject(meshAnimatorsHolder);

            meshAnimatorsHolder.setActive(false);
        }
    }
}
