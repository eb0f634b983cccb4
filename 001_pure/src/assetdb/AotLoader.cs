using System.Collections.Generic;
using System.Collections;
using pure.assetdb;
using pure.ui;
using pure.net;
using pure.native;
using pure.cpp;
using UnityEngine;

namespace pure.assetdb
{

public struct AotLoaderSetting
{
    public string bar;
    public string prefab;
}

public interface IAotLoader
{
    AotLoaderSetting loaderBar { set;}
    GameObject root {set;}
    UpLoadHotfixMetaCallback metaUploader { set;}
    // list of dll which will be add to appdmain
    string[] assemblies {set;}
    // list of metadata dll for aot  
    string[] metadatas {set;}
    IEnumerator Start();
}

}
