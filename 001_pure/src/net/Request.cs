using JetBrains.Annotations;
using pure.assetdb;


using pure.utils.task;

namespace pure.net
{
    public enum LoadMode
    {
        /// <summary>
        /// 加载指定 url
        /// </summary>
        Load,
        /// <summary>
        /// 强制读取缓存文件
        /// </summary>
        LoadCache,

    }

    public enum LoadResult
    {
        OK,
        /// <summary>
        /// 通讯中途发生的错误，一般是网络错误
        /// </summary>
        Error,
        /// <summary>
        /// 数据错误, 可能是数据格式不正确，导致无法解析
        /// </summary>
        DataError,
    }

    /// <summary>
    /// 载入请求
    /// </summary>
    public abstract class Request : IProgressable
    {
        /// <summary>
        /// 载入的 url
        /// </summary>
        public string url;
        /// <summary>
        /// 载入的方式（默认GET）
        /// </summary>
        public HttpMethod method;
        /// <summary>
        /// 具体的载入方式，默认不做要求
        /// </summary>
        public LoadMode mode;
        /// <summary>
        /// form与formType搭配使用，最终会转换成对应的HTTP表单，以post的方式发送
        /// </summary>
        public object form;
        public FormType formType;
        /// <summary>
        /// 存储租户
        /// </summary>
        public IStorageService storage;
        /// <summary>
        /// 文件总大小
        /// </summary>
        public long fileSize;
        /// <summary>
        /// 优化等级 数值越大优先级越高
        /// </summary>
        public int priority;
        public abstract ILoadRunner CreateRunner();
        public abstract void OnError();

        public string uniqueId
        {
            get
            {
                if (storage != null)
                    return storage.GetUniqueId();
                return url;
            }
        }

        public bool ShareRequest(Request rhs)
        {
            if (rhs == this)
                return true;

            if ( this.method == HttpMethod.Post || rhs.method == HttpMethod.Post)
                return false;

            return   this.uniqueId == rhs.uniqueId;
        }




        #region PROGRESSABLE
        [PublicAPI]
        public string description { get; set;  }

        public float currentValue { get; private set;  }
        public float totalValue { get; private set; }
        public bool isDone { get; protected set; }
        public bool error { get;  protected set; }
        public IProgressBar progressBar { get; set; }

        public void OnStart(float val)
        {
            totalValue = val;
            if (progressBar != null)
                progressBar?.Start(this);
        }
        public void OnProgress(float loaded, float total)
        {

            currentValue = loaded;
            totalValue = total;
            if (progressBar != null)
                progressBar.Update();
        }
        public virtual void Dispose()
        {
            if (progressBar != null)
            {
                progressBar.Remove(this);
                progressBar = null;
            }
        }
        #endregion
    }



    public abstract class Request<T,TReq> : Request where T : class where TReq:Request<T,TReq>
    {
        public delegate void DownloadCallback(TReq req);
        DownloadCallback _callback;

        public event DownloadCallback events
        {
            add
            {
                    _callback -= value;
                    _callback += value;
            }
            remove
            {
                    _callback -= value;
           }

      }
        public T asset { get; protected set; }

        public LoadResult result { get; private set; }
        public override void OnError()
        {
            error = true;
            isDone = true;
            result = LoadResult.Error;
            _callback?.Invoke((TReq)this);
        }
        protected void OnComplete()
        {
            isDone = true;
            result = LoadResult.OK;
            _callback?.Invoke((TReq)this);
        }

        public override void Dispose()
        {
            _callback = null;
            base.Dispose();
        }
    }

    public abstract class RequestHttp<T, TReq> : Request<T, TReq>, IRemoteRequest where T:class where TReq: RequestHttp<T, TReq>
    {
        public delegate ILoadRunner RunnerCreateCallback(TReq req);

        public static RunnerCreateCallback runnerFactor;

        public abstract void OnComplete(IRemoteMemoryLoader loader);

        ILoadRunner make_webgl()
        {
            if (mode == LoadMode.LoadCache)
            {
                return new Web_MemoryCacheLoader(this);
            }
            else
            {
                return new Web_MemoryLoader(this);
            }
        }
        public override ILoadRunner CreateRunner()
        {
            if (runnerFactor != null)
                return runnerFactor(((TReq)this));
            if (storage != null)
                return storage.GetLoader(this);
            else
            {
#if UNITY_WEBGL
            return make_webgl();
#else
                return new Http_MemoryLoader(this);
#endif
            }
        }


    }
}
