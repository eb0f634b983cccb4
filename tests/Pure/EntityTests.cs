/*
 * Checks that an entity on the scene ticker enters its attached auxiliaries, ticks them in attach
 * order each frame, and exits them in reverse order once it is marked for disposal. Each Aux
 * writes its enter, tick and exit calls to one shared log, so the order of calls can be compared.
 */
using System.Collections.Generic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class EntityTests
{
    class Hero : ComplexEntity
    {
        public override void Initialize()
        {
        }
    }

    class Aux : IAuxInternalTick
    {
        public readonly List<string> log;
        public readonly string name;
        public System.Action onTick;
        public Aux(string n, List<string> l) { name = n; log = l; }
        public void SetEntity(IEntity entity) { }
        public void Enter() { log.Add("enter " + name); }
        public void Exit() { log.Add("exit " + name); }
        public void Tick(double now) { log.Add("tick " + name); onTick?.Invoke(); }
    }

    [Fact]
    public void Scene_ticker_ticks_entity_auxiliaries_and_marked_dispose_exits_them_in_reverse()
    {
        Engine.Start();
        var log = new List<string>();
        var hero = new Hero();
        var a = new Aux("a", log);
        var b = new Aux("b", log);
        hero.Attach(a);
        // Attaching a second time is ignored: the log has only one "enter a", and GetAttach still
        // finds a.
        hero.Attach(a);
        hero.Attach(b);
        Assert.Same(a, hero.GetAttach<Aux>());
        GameTicker.sceneTicker.Add(hero);
        EngineLoop.Frame();
        // From the second frame on, b marks the hero for disposal during its own tick. The third
        // frame then brings the exits, b before a, and no more ticks.
        b.onTick = hero.MarkWillDispose;
        EngineLoop.Frame();
        EngineLoop.Frame();
        GameTicker.sceneTicker.Remove(hero);
        Assert.True(hero.isDisposed);
        Assert.Equal(new[] { "enter a", "enter b", "tick a", "tick b", "tick a", "tick b", "exit b", "exit a" }, log);
    }
}
