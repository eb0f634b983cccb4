/*
 * A one-action machine running AIAct_InitFogExplorer with radius 3 is given to an npc at (20, 0,
 * 30), and two entity-manager updates let it clear fog. The test then reads the FowEffect's
 * private fog texture and compares alpha at the entity, 2 units off and 5 units off.
 */
using System.Reflection;
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.mono.fow;
using pure.stateMachine.machine;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class FogTests
{
    [Fact]
    public void Fog_explorer_set_up_by_the_machine_clears_the_scene_fog_around_its_entity()
    {
        World.Ready();
        var fow = new GameObject("fow").AddComponent<mono.fow.FowEffect>();
        var npc = new CharacterEntity { id = 9501 };
        npc.MoveTo(new Vector3(20, 0, 30));
        npc.runtimeController.ChangeSource(CpxDecoder.DecodeSingle(MachineNodeTests.OneActionMachine(typeof(AIAct_InitFogExplorer), ("radius", (w, pool) => w.WriteFloat(3)))));
        EntityManager.Add(npc);
        npc.Initialize();
        EntityManager.Update(1);
        EntityManager.Update(1.05);
        EntityManager.Remove(npc);
        // The texture lives in a private field of FowEffect_Dll, so reflection is the only way to
        // read the drawn fog.
        var fog = (Texture2D)typeof(FowEffect_Dll).GetField("_texture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fow);
        Object.DestroyImmediate(fow.gameObject);
        // Pixel (x, y) is read as world (x, z). At distance 0 and 2, inside radius 3, alpha is 0
        // (cleared), and at distance 5, outside it, alpha is 1.
        Assert.Equal(0, fog.GetPixels(20, 30, 1, 1)[0].a);
        Assert.Equal(0, fog.GetPixels(22, 30, 1, 1)[0].a);
        Assert.Equal(1, fog.GetPixels(25, 30, 1, 1)[0].a);
    }
}
