using System;

namespace ni.game.based
{
    /// <summary>
    /// Window factory for WindowManager.registerWindowFabric: creates windows of type T.
    /// </summary>
    public class BaseObjectFabric<T> : IBaseObjectFabric where T : BaseObject
    {
        private readonly bool myCallOnCreate;
        private readonly bool myNeedLoadFromFile;

        /// <param name="callOnCreate">call onCreated() right when the instance is created
        /// (leave false for windows that are loaded from their file, which calls onCreated).</param>
        /// <param name="needLoadFromFile">WindowManager.openWindow loads the window file into the instance.</param>
        public BaseObjectFabric(bool callOnCreate, bool needLoadFromFile)
        {
            myCallOnCreate = callOnCreate;
            myNeedLoadFromFile = needLoadFromFile;
        }

        public bool needLoadFromFile()
        {
            return myNeedLoadFromFile;
        }

        public BaseObject createInstance()
        {
            return BaseObject.createObject<T>(null, myCallOnCreate);
        }

        public Type getType()
        {
            return typeof(T);
        }

        public void destroyInstance(BaseObject bo)
        {
            if (bo != null)
            {
                bo.destroy();
            }
        }
    }
}
