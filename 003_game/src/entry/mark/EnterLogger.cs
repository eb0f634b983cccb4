/*
 * Reports a device's progress through login phases to a gate URL. Start reads deviceId and brand
 * from the native SDK info and sends the Begin phase. Each later rise in phase sends one report
 * through AssetDB's loader, except Exit, which uses a blocking request. Reaching CreateRole
 * subscribes to scene loads, so a later scene load raises the phase to SceneLoaded.
 */
using System.Collections;
using game.entry.compatible;
using game.scene;
using pure.assetdb;
using pure.net;
using pure.native;
using pure.scene.enumerators;
using pure.ticker;
using pure.utils.debug;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.task;

namespace game.entry.mark
{
    class EnterLogger
    {
        internal string url;
        internal string deviceId;
        internal string brand;
        internal string deviceModel = UnityEngine.SystemInfo.deviceModel;
        internal string openId;
        internal bool ok;
        EnterPhase _phase;

        internal EnterPhase phase
        {
            get => _phase;
            set
            {
                // The phase only moves forward; an equal or lower value is ignored, so each phase
                // is reported at most once.
                if (_phase < value)
                {
                    _phase = value;
                    if (value == EnterPhase.CreateRole)
                    {
                        SceneManager.AddListener(on_scene_load);
                    }

                    if (value == EnterPhase.Exit)
                    {
                        // A blocking send finishes reading the response before the setter returns,
                        // unlike the coroutine path.
                        send_http_sync(value);
                        return;
                    }

                    CoroutineTask.StartCoroutine(send_http_async(value));
                }
            }
        }

        void on_scene_load()
        {
            // Takes effect only while SceneLoaded ranks above the current phase, so later scene
            // loads send nothing.
            phase = EnterPhase.SceneLoaded;
        }

        internal void Start()
        {
            JsonNode sdk_info = NativeManager.sdkInfo;
            if (sdk_info == null)
            {
                GlobalLogger.Warn("no sdkinfo");
                return;
            }

            if (!sdk_info.ContainsKey("deviceId"))
            {
                GlobalLogger.Warn("no deviceId");
                return;
            }

            // brand is read only when present and otherwise stays null in the report.
            deviceId = (string)sdk_info["deviceId"];
            if (sdk_info.ContainsKey("brand"))
            {
                brand = (string)sdk_info["brand"];
            }

            // Set only after a deviceId is found; AppMark discards the logger when this stays
            // false.
            ok = true;
            CoroutineTask.StartCoroutine(send_http_async(EnterPhase.Begin));
        }

        /// <summary>
        /// Builds the report body; openId stays null until Lua supplies it through
        /// AppMark.SetOpenId.
        /// </summary>
        JsonObject make_json(EnterPhase p)
        {
            JsonObject o = new JsonObject();
            o["deviceId"] = deviceId;
            o["deviceModel"] = deviceModel;
            o["brand"] = brand;
            o["phase"] = (int)p;
            o["openId"] = openId;
            o["time"] = SystemTime.Stamp(System.DateTime.UtcNow);
            o["cmd"] = "gatehttp:report_appmark";
            return o;
        }

        void send_http_sync(EnterPhase p)
        {
            CompatibleHttp_Sync loader = new CompatibleHttp_Sync
            {
                args = make_json(p),
                url = url,
            };
            loader.Start();
            UnityEngine.Debug.Log(loader.text);
        }

        IEnumerator send_http_async(EnterPhase p)
        {
            JsonObject args = make_json(p);
            Req_Json request = new Req_Json
            {
                url = $"{url}?t={SystemTime.GetTimeStamp()}",
                method = HttpMethod.Post,
                formType = FormType.Json,
                form = args
            };
            Req_Json req = AssetDB.loader.Load(request);
            // Only waits for completion; the response content is not read.
            while (!req.isDone)
            {
                yield return null;
            }
        }
    }
}
