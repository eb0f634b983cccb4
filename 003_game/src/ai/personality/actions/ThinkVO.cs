/*
 * Arguments for one think pass: the entity doing the thinking, its pending message events, the
 * current time and a debug switch.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using UnityEngine;
using game.ai.personality.message;
using Object = UnityEngine.Object;
using XLua;

namespace game.ai.personality.actions
{
    /// <summary>
    /// think 消息的执行结构
    /// </summary>
    public struct ThinkVO
    {
        public IModelEntity self;
        public IList<MessageEvent> messages;
        public double now;
        public bool debug;
    }
}
