/*
 * Gets a control from a parent once, through a setter delegate, then passes it to a bind callback.
 * A successful bind is kept, and later bindControls calls return at once.
 */
using UnityEngine;

namespace ni.game.based.ui {
    public class ControlBinder {
        public delegate BaseObject ControlSetterDelegate(BaseObject parent);

        public delegate void onBindControlDelegate(BaseObject ctrl);

        private BaseObject myControl;
        private BaseObject myParent;

        private onBindControlDelegate myBindDelegate;

        private ControlSetterDelegate myControlSetterDelegate;

        public ControlBinder(BaseObject parent, ControlSetterDelegate controlSetterDelegate,
            onBindControlDelegate bindDelegate) {
            myParent = parent;
            myBindDelegate = bindDelegate;
            myControlSetterDelegate = controlSetterDelegate;
        }

        public bool isBinded() {
            return myControl != null;
        }

        public BaseObject getControl() {
            return myControl;
        }

        /// <summary>
        /// A control that is already bound makes this return at once. If the setter returns null,
        /// nothing is stored, so a later call tries again.
        /// </summary>
        public void bindControls() {
            if (myControl != null) {
                return;
            }

            if (myControlSetterDelegate != null) {
                myControl = myControlSetterDelegate(myParent);

                if (myControl != null) {
                    myBindDelegate(myControl);
                }
            }
        }
    }
}
