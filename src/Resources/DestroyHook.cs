/*
 * Flags the object dead on the first destroy call only, then runs the base Hook's handlers and the
 * optional constructor handler; repeated calls do nothing.
 */
using Callbacks;
using ni.events;

namespace Resources {

public class DestroyHook : Hook, IDestroyable {
    private bool alive = true;
    private HookHandler handler;

    public DestroyHook(HookHandler handler = null) {
        this.handler = handler;
    }

    public bool isAlive() {
        return alive;
    }

    public void destroy() {
        if (alive) {
            alive = false;
            processHandlers();
            if (handler != null) {
                handler.Invoke();
            }
        }
    }
}

}
