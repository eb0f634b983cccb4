/*
 * Scene-tree action nodes that each keep their per-run state in a private context fetched with
 * GetContext, set that state up in OnStart and advance it in OnUpdate against input.now.
 * Context.Clean undoes or finishes each node's effect when the tree discards the context. Timed
 * nodes interpolate a shader value, colour, ratio or position from a start value to an end value,
 * and ProcessMode.Quick jumps straight to the end. Prefab nodes step a loader enumerator
 * once per update until the asset is ready, then hold a reference-counted attachment on the host
 * until the host becomes inactive.
 */
using System.Collections;
using game.ai.entity;
using game.ai.entity.foot;
using game.mono.data;
using game.mono.isometric;
using game.mono.plant;
using game.mono.screen;
using game.physic;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.utils.color;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using pure.utils.material;
using pure.utils.tween;
using UnityEngine;
using UnityEngine.Rendering;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

#pragma warning disable 162, 219, 414
namespace game.ai.scenetree {
#region ConcreteNodes

public sealed class SceneAct_CollidePlant : SceneActBase {
   /// <summary>
   /// Remembers the plant group and the exact entity inserted into it, so that Clean removes the
   /// same entity.
   /// </summary>
   private class Context : BTContext {
      internal PlantGroup_Dll plant;
      internal IMovable player;

      /// <summary>
      /// The Unity bool check skips Remove when the plant object is gone; nulling both fields makes
      /// any later Clean do nothing.
      /// </summary>
      private void clear() {
         if ( plant ) {
            plant.Remove( player );
         }
         plant  = null;
         player = null;
      }

      protected override void Clean() {
         base.Clean();
         clear();
      }
   }

   public int plant;

   /// <summary>
   /// Status is set to Running before the lookup, so an unresolved plant leaves the node Running
   /// with no plant, and it completes later when the host goes inactive.
   /// </summary>
   protected override void OnStart( SceneInput input, SceneOutput output ) {
      var c = GetContext< Context >( input );
      c.status = CompStatus.RUNING;
      c.plant  = GameObjectUtils.InstanceIdToObject< PlantGroup_Dll >( plant );
      if ( !c.plant ) {
         Debug.LogError( $"no plant found at {plant}" );
         return;
      }
      c.plant.Insert( input.host );
      c.player = input.host;
   }

   /// <summary>
   /// Completes only when the host becomes inactive; removal from the plant happens afterwards in
   /// Context.Clean, not here.
   /// </summary>
   protected override BehaviorStatus OnUpdate( SceneInput input, SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( !input.host.active ) {
         c.status = CompStatus.COMPLETE;
      }
      return ( c.status == CompStatus.COMPLETE ) ? BehaviorStatus.Success : BehaviorStatus.Running;
   }
}

//dissolve action
public sealed class SceneAct_Dissovle : SceneActBase {
   /// <summary>
   /// Records the direction, start time and target entity so that Clear can settle visibility and
   /// switch dissolving off.
   /// </summary>
   private class Context : BTContext {
      internal double      startTime;
      internal Vector2     range;
      internal IModelEntity entity;
      internal bool        show;

      protected override void Clean() {
         base.Clean();
         Clear();
      }

      /// <summary>
      /// Sets the final visibility (shown after a dissolve in, hidden after a dissolve out), then
      /// disables the keyword and sets the threshold to 0; runs on completion and again from Clean,
      /// but entity is nulled so the second call does nothing.
      /// </summary>
      internal void Clear() {
         if ( entity != null ) {
            entity.visible = show;
            var keywordJob = default( SetShaderKeywordEnabledJob );
            keywordJob.Call( entity , ShaderProperty.KDissolveOn , false );
            var floatJob = default( SetShaderPropertyFloatJob );
            floatJob.Call( entity , ShaderProperty.DissolveThreshold , 0f );
         }
         entity = null;
      }
   }

   public float duration;
   public bool  show;

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      //immediately stop
      if ( input.mode == ProcessMode.Quick ) {
         c.status = CompStatus.COMPLETE;
         return;
      }

      c.show    = show;
      c.entity  = input.host;
      // range.x is the starting threshold and range.y the final one: showing runs 1 to 0, hiding
      // runs 0 to 1.
      c.range   = show ? new Vector2( 1 , 0 ) : new Vector2( 0 , 1 );
      c.startTime = input.now;
      var keywordJob = default( SetShaderKeywordEnabledJob );
      keywordJob.Call( input.host , ShaderProperty.KDissolveOn , true );
      // A non-positive duration is replaced by 0.1 on the node field itself, so the change
      // persists into later runs and OnUpdate never divides by zero.
      if ( duration <= 0 ) {
         duration = 0.1f;
      }
      c.status = CompStatus.RUNING;
   }

   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.status == CompStatus.RUNING ) {
         // For example, with duration 2 and 0.5 s elapsed, perc is 0.25, so a show sets the
         // threshold to Lerp(1, 0, 0.25) = 0.75.
         var perc = ( ( float ) ( input.now - c.startTime ) / duration );
         // Once past 1, the last lerp step is skipped; Clear writes threshold 0 and turns the
         // keyword off instead.
         if ( perc > 1 || input.mode == ProcessMode.Quick ) {
            c.status = CompStatus.COMPLETE;
            perc     = 1;
         }
         if ( c.status == CompStatus.COMPLETE ) {
            c.Clear();
            return BehaviorStatus.Success;
         } else {
            var floatJob = default( SetShaderPropertyFloatJob );
            floatJob.Call( input.host , ShaderProperty.DissolveThreshold , Mathf.Lerp( c.range.x , c.range.y , perc ) );
         }
      }
      return ( c.status == CompStatus.RUNING ) ? BehaviorStatus.Running : BehaviorStatus.Success;
   }
}

public sealed class SceneAct_GroundColor : SceneActBase {
   private class Context : BTContext {
      /// <summary>
      /// OnStart only ever sets the end value and timing of this tween, never a start value.
      /// </summary>
      internal readonly TweenStruct< Color > tween = new TweenStruct< Color >();

      internal IsoLayer_Dll layer;

      internal void SetColor( Color c ) {
         if ( layer ) {
            layer.color = c;
         }
      }

      /// <summary>
      /// Snaps to the final colour, resets the tween, drops the layer and marks the node Complete;
      /// used for instant runs, Immediately mode and the natural end of the tween.
      /// </summary>
      internal void Stop( Color color ) {
         SetColor( color );
         clear();
         status = CompStatus.COMPLETE;
      }

      private void clear() {
         tween.Reset();
         layer = null;
      }

      protected override void Clean() {
         base.Clean();
         clear();
      }
   }

   public float         duration;
   public TweenWrapMode wrapMode;
   public EaseType      easeType;
   public int           ground;
   public int           loops;
   public Color         color;

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var  c = GetContext< Context >( input );
      // ground is an instance id; if it does not resolve, the node completes at once without
      // touching any layer.
      var  i = GameObjectUtils.InstanceIdToObject< IsoLayer_Dll >( ground );
      if ( !i ) {
         c.status = CompStatus.COMPLETE;
         return;
      }
      c.layer = i;
      c.status = CompStatus.RUNING;
      // Durations under 0.0001 count as instant, so the colour is applied in one step.
      if ( duration < 0.0001f || input.mode == ProcessMode.Quick ) {
         c.Stop( color );
         return;
      }
      // A loops value of -1 becomes int.MaxValue, so the tween practically never reaches STOP, and
      // the node keeps running until Immediately mode or Clean ends it.
      c.tween.SetEndValue( color )
       .SetDuration( duration )
       .SetEaseType( easeType )
       .SetLoopCount( loops == -1 ? int.MaxValue : loops )
       .SetLoopType( wrapMode )
       .Play( input.now );
   }

   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.status == CompStatus.RUNING ) {
         if ( input.mode == ProcessMode.Quick ) {
            c.Stop( color );
         } else {
            // The tween is sampled with absolute time; when it reports STOP, Stop rewrites the
            // exact target colour as the final value.
            var u = c.tween.Update( input.now );
            c.SetColor( u );
            if ( c.tween.state == TweenState.STOPPED ) {
               c.Stop( color );
            }
         }
      }
      return ( c.status == CompStatus.RUNING ) ? BehaviorStatus.Running : BehaviorStatus.Success;
   }

   /// <summary>
   /// Pause and Resume work only on the tween; Resume receives input.now, the same clock that
   /// OnUpdate passes to Update.
   /// </summary>
   protected override void OnPause( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.tween != null ) {
         c.tween.Pause();
      }
   }

   protected override void OnResume( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.tween != null ) {
         c.tween.Resume( input.now );
      }
   }
}

public sealed class SceneAct_SetFootEffect : SceneActBase {
   /// <summary>
   /// counter is the handle returned by the foot-effect renderer; loading is the loader enumerator
   /// that OnUpdate steps.
   /// </summary>
   private class Context : BTContext {
      internal IRefCounter  counter;
      internal IEnumerator  loading;

      /// <summary>
      /// Releases once and nulls the counter, so the exit path in OnUpdate followed by Clean
      /// releases only one reference.
      /// </summary>
      internal void Clear() {
         if ( counter != null ) {
            counter.Release();
         }
         counter = null;
      }

      protected override void Clean() {
         base.Clean();
         Clear();
      }
   }
   public string prefab = string.Empty;
   public float  duration;

   /// <summary>
   /// Advances PrefabLoader.Read one step per yield, so each OnUpdate call moves loading forward by
   /// one step; a missing prefab marks the node Complete, otherwise the host's existing renderer is
   /// reused or a new one attached, the prefab is added with the duration and the counter is taken
   /// with Use.
   /// </summary>
   private IEnumerator tryload( IModelEntity host , Context ctx ) {
      var loader = new PrefabLoader();
      var reading = loader.Read( prefab , AssetLife.SceneLife );
      while ( reading.MoveNext() ) {
         yield return null;
      }
      if ( !loader.prefab ) {
         ctx.status = CompStatus.COMPLETE;
         yield break;
      }
      var attach = host.GetAttach< Aux_FootEffectRenderer >() ?? host.Attach( new Aux_FootEffectRenderer() );
      ctx.counter = attach.Add( loader.prefab , duration );
      ctx.counter.Use();
   }

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var c    = GetContext< Context >( input );
      c.status  = CompStatus.RUNING;
      c.loading = tryload( input.host , c );
   }

   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      // MoveNext runs one loader step; once it returns false, loading has finished or failed and
      // the field is dropped.
      if ( c.loading != null && !c.loading.MoveNext() ) {
         c.loading = null;
      }
      if ( c.loading != null ) {
         return BehaviorStatus.Running;
      }
      // The status may already be Complete after a failed load; otherwise the effect stays until
      // the host goes inactive, and then the reference is released.
      if ( c.status == CompStatus.RUNING ) {
         //exit
         if ( !input.host.active ) {
            c.Clear();
            c.status = CompStatus.COMPLETE;
         }
      }
      return ( c.status == CompStatus.COMPLETE ) ? BehaviorStatus.Success : BehaviorStatus.Running;
   }
}

public sealed class SceneAct_SetFootPrint : SceneActBase {
   private class Context : BTContext {
      internal IRefCounter  counter;
      internal IEnumerator  loading;

      internal void Clear() {
         if ( counter != null ) {
            counter.Release();
         }
         counter = null;
      }

      protected override void Clean() {
         base.Clean();
         Clear();
      }
   }
   public string prefab;
   public bool   autoDispose;

   /// <summary>
   /// Same loading sequence as the foot-effect node, but Add takes no duration, and a successful
   /// load sets the status back to Running.
   /// </summary>
   private IEnumerator tryload( IModelEntity host , Context ctx ) {
      var loader = new PrefabLoader();
      var reading = loader.Read( prefab , AssetLife.SceneLife );
      while ( reading.MoveNext() ) {
         yield return null;
      }
      if ( !loader.prefab ) {
         ctx.status = CompStatus.COMPLETE;
         yield break;
      }
      var attach = host.GetAttach< Aux_FootPrintRender >() ?? host.Attach( new Aux_FootPrintRender() );
      ctx.counter = attach.Add( loader.prefab );
      ctx.counter.Use();
      ctx.status = CompStatus.RUNING;
   }

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var c    = GetContext< Context >( input );
      c.status  = CompStatus.RUNING;
      c.loading = tryload( input.host , c );
   }

   /// <summary>
   /// Reports Running while loading; after that it completes only on a failed load or once the host
   /// becomes inactive.
   /// </summary>
   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.loading != null && !c.loading.MoveNext() ) {
         c.loading = null;
      }
      if ( c.loading != null ) {
         return BehaviorStatus.Running;
      }
      if ( c.status == CompStatus.RUNING ) {
         //exit
         if ( !input.host.active ) {
            c.Clear();
            c.status = CompStatus.COMPLETE;
         }
      }
      return ( c.status == CompStatus.COMPLETE ) ? BehaviorStatus.Success : BehaviorStatus.Running;
   }
}

public sealed class SceneAct_SetScratch : SceneActBase {
   private class Context : BTContext {
      internal IRefCounter  counter;
      internal IEnumerator  loading;

      /// <summary>
      /// Besides releasing the counter, this also drops loading, so a Clean that runs mid-load
      /// stops any further stepping.
      /// </summary>
      internal void Clear() {
         if ( counter != null ) {
            counter.Release();
         }
         counter = null;
         loading = null;
      }

      protected override void Clean() {
         base.Clean();
         Clear();
      }
   }

   public string prefab      = string.Empty;
   public bool   autoDispose;

   private IEnumerator add_scratch( IModelEntity host , Context ctx ) {
      var loader = new PrefabLoader();
      var reading = loader.Read( prefab , AssetLife.SceneLife );
      while ( reading.MoveNext() ) {
         yield return null;
      }
      if ( !loader.prefab ) {
         ctx.status = CompStatus.COMPLETE;
         yield break;
      }
      var attach = host.GetAttach< Aux_ScratchRenderer >() ?? host.Attach( new Aux_ScratchRenderer() );
      ctx.counter = attach.Add( loader.prefab );
      ctx.counter.Use();
   }

   /// <summary>
   /// The iterator body does not run until OnUpdate's first MoveNext, so setting Running afterwards
   /// here cannot overwrite a load failure.
   /// </summary>
   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      c.loading = add_scratch( input.host , c );
      c.status  = CompStatus.RUNING;
   }

   /// <summary>
   /// Same flow as the other prefab nodes: step the load, then hold the scratch until the host goes
   /// inactive.
   /// </summary>
   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.loading != null && !c.loading.MoveNext() ) {
         c.loading = null;
      }
      if ( c.loading != null ) {
         return BehaviorStatus.Running;
      }
      if ( c.status == CompStatus.RUNING ) {
         //exit
         if ( !input.host.active ) {
            c.Clear();
            c.status = CompStatus.COMPLETE;
         }
      }
      return ( c.status == CompStatus.COMPLETE ) ? BehaviorStatus.Success : BehaviorStatus.Running;
   }
}

public sealed class SceneAct_SetShadow : SceneActBase {
   private class Context : BTContext {
      internal IModelEntity host;
      internal bool         val;

      /// <summary>
      /// Clean applies the opposite of the requested mode: a true value (shadows on) is turned off
      /// again, and false is turned back on; nulling host prevents a repeat.
      /// </summary>
      protected override void Clean() {
         base.Clean();
         if ( host != null ) {
            var job = default( SetShadowCastJob );
            job.Call( host , val ? ShadowCastingMode.Off : ShadowCastingMode.On );
         }
         host = null;
      }
   }

   public bool value;

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      c.host = input.host;
      c.val  = value;

      var job = default( SetShadowCastJob );
      job.Call( input.host , value ? ShadowCastingMode.On : ShadowCastingMode.Off );
      c.status = CompStatus.RUNING;
   }

   /// <summary>
   /// Never completes by itself, so the shadow setting holds until the tree cleans this context.
   /// </summary>
   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      return BehaviorStatus.Running;
   }
}

public class SceneFx_ColorMatrix : SceneActBase {
   /// <summary>
   /// Holds the resolved colour effect, the matrix tween and whether the effect should stay enabled
   /// after the run.
   /// </summary>
   private class Contex : BTContext {
      internal PostFx_Color_Dll                     fx;
      internal readonly TweenStruct< Vector4 > tween = new TweenStruct< Vector4 >();
      internal bool                            endActive;

      internal void SetColor( Vector4 v ) {
         if ( fx ) {
            fx.color = ( ColorMatrix ) v;
         }
      }

      internal void Stop( Vector4 matrix ) {
         SetColor( matrix );
         clear();
         status = CompStatus.COMPLETE;
      }

      /// <summary>
      /// The effect ends up enabled only when endActive is set; the tween is reset even if the
      /// effect was already lost.
      /// </summary>
      private void clear() {
         if ( fx ) {
            fx.enabled = endActive;
            fx         = null;
         }
         tween.Reset();
      }

      protected override void Clean() {
         base.Clean();
         clear();
      }
   }
   public int           camera;
   public float         duration;
   public TweenWrapMode wrapMode;
   public EaseType      easeType;
   public int           loops;
   public ColorMatrix   color;

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var ctx = GetContext< Contex >( input );
      ctx.fx = GameObjectUtils.InstanceIdToObject< PostFx_Color_Dll >( camera );
      if ( !ctx.fx ) {
         GlobalLogger.Error( $"{camera} is not a PostFx_Color" );
         // Abort is any non-Running status, so OnUpdate still reports this node as Complete.
         ctx.status = CompStatus.FAILURE;
         return;
      }

      ctx.fx.enabled = true;
      // The start value is the effect's current matrix, so the tween runs from whatever grading is
      // active now.
      var start = ( Vector4 ) ctx.fx.color;

      // An all-zero target switches the effect off once finished; any other target leaves it
      // enabled.
      ctx.endActive = ( Vector4 ) color != Vector4.zero;

      ctx.status = CompStatus.RUNING;

      if ( duration <= 0.0001f || input.mode == ProcessMode.Quick ) {
         ctx.Stop( ( Vector4 ) color );
         return;
      }

      // Unlike the ground tint, an explicit start value is given here.
      ctx.tween.SetStartValue( start )
       .SetEndValue( ( Vector4 ) color )
       .SetDuration( duration )
       .SetEaseType( easeType )
       .SetLoopCount( loops == -1 ? int.MaxValue : loops )
       .SetLoopType( wrapMode )
       .Play( input.now );
   }

   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Contex >( input );
      if ( c.status == CompStatus.RUNING ) {
         if ( input.mode == ProcessMode.Quick ) {
            c.Stop( ( Vector4 ) color );
         } else {
            var u = c.tween.Update( input.now );
            c.SetColor( u );
            if ( c.tween.state == TweenState.STOPPED ) {
               c.Stop( ( Vector4 ) color );
            }
         }
      }
      return ( c.status == CompStatus.RUNING ) ? BehaviorStatus.Running : BehaviorStatus.Success;
   }
}

public class SceneFx_DisperTile : SceneActBase {
   private class Contex : BTContext {
      internal IsoDisper_Dll                       fx;
      internal readonly TweenStruct< float > tween = new TweenStruct< float >();
      internal bool                          endActive;

      /// <summary>
      /// The Unity bool check ignores updates after the dispersal object has been destroyed.
      /// </summary>
      internal void SetRatio( float val ) {
         if ( fx ) {
            fx.SetRatio( val );
         }
      }

      internal void Stop( float end ) {
         SetRatio( end );
         clear();
         status = CompStatus.COMPLETE;
      }

      /// <summary>
      /// Sets the object's final active state from activeAtEnd; the tween is reset even if fx was
      /// already lost.
      /// </summary>
      private void clear() {
         if ( fx ) {
            GameObjectUtils.SetActive( fx.gameObject , endActive );
            fx = null;
         }
         tween.Reset();
      }

      protected override void Clean() {
         base.Clean();
         clear();
      }
   }

   public int      layer;
   public float    duration;
   public EaseType easeType;
   public bool     activeAtEnd;
   public Vector2  value;

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var ctx = GetContext< Contex >( input );
      ctx.fx = GameObjectUtils.InstanceIdToObject< IsoDisper_Dll >( layer );
      if ( !ctx.fx ) {
         GlobalLogger.Error( $"{layer} is not a IsoDisper" );
         ctx.status = CompStatus.COMPLETE;
         return;
      }
      // The object is activated for the duration of the run whatever activeAtEnd says; activeAtEnd
      // decides only its state at the end.
      GameObjectUtils.SetActive( ctx.fx.gameObject , true );

      ctx.endActive = activeAtEnd;
      ctx.status    = CompStatus.RUNING;
      if ( duration <= 0.0001f || input.mode == ProcessMode.Quick ) {
         ctx.Stop( value.y );
         return;
      }

      // value.x is the start ratio and value.y the end ratio; for example, with (0, 1), a 2 s
      // duration and a linear ease, the ratio is 0.5 after 1 s.
      ctx.tween.SetStartValue( value.x )
       .SetEndValue( value.y )
       .SetDuration( duration )
       .SetEaseType( easeType )
       .Play( input.now );
   }

   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Contex >( input );
      if ( c.status == CompStatus.RUNING ) {
         if ( input.mode == ProcessMode.Quick ) {
            c.Stop( value.y );
         } else {
            var u = c.tween.Update( input.now );
            c.SetRatio( u );
            if ( c.tween.state == TweenState.STOPPED ) {
               c.Stop( value.y );
            }
         }
      }
      return ( c.status == CompStatus.RUNING ) ? BehaviorStatus.Running : BehaviorStatus.Success;
   }
}

public sealed class SceneAct_CurveMove : SceneActBase {
   /// <summary>
   /// Holds the endpoints, start time, curve asset and the physics status saved from the entity,
   /// restored when the move ends.
   /// </summary>
   private class Context : BTContext {
      internal Vector3           begin;
      internal Vector3           end;
      internal IModelEntity      entity;
      internal double            start;
      internal CurveData_Dll curve;
      internal PhysicStatus      rvo;

      /// <summary>
      /// Returns true once finished: past 1 it moves the entity exactly to end and restores
      /// physics, otherwise it places the entity on the curve.
      /// </summary>
      internal bool Update( float perc ) {
         if ( perc > 1 ) {
            entity.MoveTo( end );
            clear();
            return true;
         }
         // k is the straight path; t is a local offset where x is the sideways shift from axisX
         // min..max and z is the distance along the path, e.g. a length of 10 with an axisZ value
         // of 0.5 gives z 5; RotateTo then turns t by k's direction.
         var k  = end - begin;
         var t  = new Vector3 {
            x = Mathf.Lerp( curve.axisX.min , curve.axisX.max , curve.axisX.curve.Evaluate( perc ) ), z = k.magnitude * curve.axisZ.curve.Evaluate( perc )
         };
         t   = VectorMath.RotateTo( t , k );
         t.x += begin.x;
         t.z += begin.z;
         // Height is interpolated separately between begin.y and end.y through axisY, so vertical
         // motion does not follow the rotated offset.
         t.y =  Mathf.Lerp( begin.y , end.y , curve.axisY.curve.Evaluate( perc ) );
         entity.MoveTo( t );
         return false;
      }

      /// <summary>
      /// Restores the saved physics status; nulling entity makes a second call harmless.
      /// </summary>
      private void clear() {
         if ( entity != null ) {
            entity.physicStatus = rvo;
         }
         entity = null;
      }

      protected override void Clean() {
         base.Clean();
         clear();
      }
   }
   public TargetObject    target;
   public float           duration;
   public int             curve;
   public Vector2         range;
   public int             count;
   public TweenWrapMode   wrap;

   protected override void OnStart( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      c.curve = GameObjectUtils.InstanceIdToObject< CurveData_Dll >( curve );
      if ( !c.curve ) {
         GlobalLogger.Error( "no curve found at: " + curve );
         c.status = CompStatus.COMPLETE;
         return;
      }
      // The target is resolved to a position; failure completes the node without moving or
      // changing physics.
      var dest          = new DestinyLocation( target , 0f , false );
      if ( !dest.FindPosition( input , out var v, out _ ) ) {
         c.status = CompStatus.COMPLETE;
         return;
      }
      var entity = input.host;
      var pScene = entity.navScene;
      c.begin =  entity.position;
      c.end   =  v;
      if ( pScene != null ) {
         //screen passable
         var dic = ( entity.position - v ).normalized;
         var r   = Mathf.Lerp( range.x , range.y , entity.nextRandom );
         if ( pScene.TryScreenPassable( v , dic , r , out var dest2 ) ) {
            c.end = dest2;
         }
         // For a dynamic nav scene, both endpoints are converted into the scene's local space, so
         // the path is stored relative to that scene.
         if ( pScene.@dynamic ) {
            c.end   = pScene.worldToLocal.MultiplyPoint( c.end );
            c.begin = pScene.worldToLocal.MultiplyPoint( c.begin );
         }
      }
      // The facing comes from the path direction; for a dynamic scene it is local, so it is
      // converted back to a world orientation before use.
      var s   = ( c.end - c.begin ).ToVec2().normalized;
      var o = s.CalcOrientV2();
      if ( pScene != null && pScene.@dynamic ) {
         o = pScene.LocalToWorldOrient( o );
      }
      entity.orientation = o;
      c.entity   = entity;
      // Physics is switched to NONE during the move after saving the old status, which clear
      // restores at the end or on Clean.
      c.rvo      = entity.physicStatus;
      entity.physicStatus = PhysicStatus.None;
      c.start             = input.now;
      c.status            = CompStatus.RUNING;
   }

   protected override BehaviorStatus OnUpdate( SceneInput input , SceneOutput output ) {
      var c = GetContext< Context >( input );
      if ( c.status == CompStatus.RUNING ) {
         // Durations are clamped to at least 0.001 on the node field, which keeps the division
         // below finite.
         if ( duration < 0.001f ) {
            duration = 0.001f;
         }
         // Elapsed fraction, e.g. 1 s into a 2 s move gives 0.5; values over 1 make Update snap to
         // the end.
         var s = ( ( float ) ( input.now - c.start ) / duration );
         //trace position

         if ( c.Update( s ) ) {
            c.status = CompStatus.COMPLETE;
         }
      }
      return ( c.status == CompStatus.RUNING ) ? BehaviorStatus.Running : BehaviorStatus.Success;
   }
}

#endregion
}
#pragma warning restore 162, 219, 414
