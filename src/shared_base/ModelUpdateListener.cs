/*
 * Holds a callback that fire invokes. After free drops it, fire does nothing, so a listener still
 * held by a page no longer acts.
 */
using System;

namespace shared_base
{
    public class ModelUpdateListener
    {
        private Action updateAction;

        public ModelUpdateListener(Action updateAction)
        {
            this.updateAction = updateAction;
        }

        public void free()
        {
            updateAction = null;
        }

        public void fire()
        {
            if (updateAction != null)
            {
                updateAction();
            }
        }
    }
}
