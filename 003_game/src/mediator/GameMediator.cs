using game.manager;
using game.ui;
using pure.ui;
using pure.utils.debug;
using pure.utils.pool;
using UnityEngine;
using pure.res;

namespace game.mediator {
    /// <summary>
    /// Common base of the controller kinds; adds nothing to MediatorCore.
    /// </summary>
    public abstract class GameMediator : MediatorCore {
        protected GameMediator() { }
    }
}
