/*
 * Runs a NavCppPath array one part at a time, giving each part its own child runner. A part whose
 * jumpId is not -1 gets a TweenJumpRunner, and any other part gets a pooled move runner from
 * GetRunner fed the part's waypoints. Tick forwards to the current child and moves on when it is
 * done; the runner completes after the last part. PathRunner_RVO passes its blockAtEnd to each
 * MoveRunner_RVO, and PathRunner_Normal uses MoveRunner_Path3D.
 */
using game.ai.entity;
using game.physic;
using pure.database.tree;
using pure.physic;
using pure.ticker;

namespace game.ai.runner
{
    public class PathRunner_RVO:PathRunner<MoveRunner_RVO>
    {
        public bool blockAtEnd;
        public static PathRunner_RVO Get()
        {
            return RunnerPool<PathRunner_RVO>.Get();
        }

        protected override MoveRunner_RVO GetRunner()
        {
            MoveRunner_RVO r = MoveRunner_RVO.Get();
            r.blockAtEnd = blockAtEnd;
            return r;
        }

        public override void Exit()
        {
            blockAtEnd = false;
            base.Exit();
            RunnerPool<PathRunner_RVO>.Release(this);
        }
    }
    
    public class PathRunner_Normal:PathRunner<MoveRunner_Path3D>
    {
        public static PathRunner_Normal Get()
        {
            return RunnerPool<PathRunner_Normal>.Get();
        }
        private bool _blockAtEnd;

        protected override MoveRunner_Path3D GetRunner()
        {
            MoveRunner_Path3D r = MoveRunner_Path3D.Get();
            r.blockAtEnd = _blockAtEnd;
            return r;
        }
        public override void Exit()
        {
            _blockAtEnd = false;
            base.Exit();
            RunnerPool<PathRunner_Normal>.Release(this);
        }
    }
    
    public abstract class PathRunner<T>:IRunner where T:MoveRunner_Path,new()
    {
        private IMovable _entity;
        private ISpeedSource _source;
        private CompStatus _status;
        private int _currentIndex;
        private NavCppPath[] _path;
        private IRunner _runner;
        
        protected abstract T GetRunner();
        public PathRunner<T> Set(IMovable entity,ISpeedSource source, NavCppPath[] path)
        {
            _entity = entity;
            _source = source;
            _path = path;
            return this;
        }
        public void Enter()
        {
            // A null or empty path, or a missing entity, completes at once, so Tick never reaches
            // a null child.
            if (_path == null || _path.Length==0 || _entity==null)
            {
                _status = CompStatus.COMPLETE;
                return;
            }
            
            _status = CompStatus.RUNING;
            // The -1 time reaches the first move runner through Preset, so its timing starts from
            // the next real tick.
            process_next(-1);
        }
        
        public void Tick(double now)
        {
            if (_status == CompStatus.RUNING)
            {
                _runner.Tick(now);
                if (_runner.Done)
                {
                    process_next(now);
                }
            }
        }
        
        private void process_next(double now)
        {
            // The previous child is exited and returned to its pool before the next part's runner
            // is made.
            clear_runner();
            if (_currentIndex < _path.Length)
            {
                var part = _path[_currentIndex++];
                if (part.jumpId!=-1)
                {
                    var jump = TweenJumpRunner.Get();
                    _runner = jump;
                    jump.Set(_entity,part);
                    _runner.Enter();
                }
                else
                {
                    var runner = GetRunner();
                    // updateAnim is off, so child move runners send no IsRunning jobs.
                    runner.updateAnim = false;
                    runner.Set(_entity,_source);
                    runner.Preset(part.GetWaypoints(),now,0);
                    runner.Enter();
                    _runner = runner;
                }
                if (_runner != null)
                {
                    // The new child is ticked in the same call, with the time that ended the
                    // previous part.
                    _runner.Tick(now);
                }
            }
            else
            {
                _status = CompStatus.COMPLETE;
            }
        }
        private void clear_runner()
        {
            if (_runner != null)
            {
                _runner.Exit();
                _runner = null;
            }
        }

        public virtual void Exit()
        {
            clear_runner();
            // Resetting the part index lets a pooled instance start from the first part when
            // reused.
            _currentIndex = 0;
            _path = null;
            _status = CompStatus.COMPLETE;
        }
        public bool Done => _status == CompStatus.COMPLETE;
        public void Pause()
        {
            if (_runner!=null)
            {
                _runner.Pause();
            }
        }

        public void Resume()
        {
            if (_runner != null)
            {
                _runner.Resume();
            }
        }
    }
}
