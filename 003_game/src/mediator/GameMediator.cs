/*
 * Declares the abstract mediator base, deriving from MediatorCore and adding nothing.
 */
using game.manager;
using game.ui;
using pure.ui;
using pure.utils.debug;
using UnityEngine;

namespace game.mediator {
    public abstract class GameMediator : MediatorCore {
        protected GameMediator() { }
    }
}
