namespace game.mono.terrain
{
	using game.manager;
	using pure.assetdb;
	using pure.database;
	using pure.physic;
	using pure.steer;
	using pure.utils.debug;
	using pure.utils.memory;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Rendering;
	using UnityEngine.SceneManagement;

	public abstract class TerrainPrefabList_Dll : MonoBehaviour
	{
		private OctiveTree _octive;
		private Matrix4x4 _perspective;
		protected void Start()
		{			
			Transform t = transform;
			Bounds area = new Bounds();
			for(int i = 0; i < blocks.Length; i++)
			{
				Block block = blocks[i];
				block.Enter(t, i);
				if(i == 0)
				{	
					area = block.box;
				}
				else
				{
					area.Encapsulate(block.box);
				}
			}
			area.Expand(0.1F);
			_octive = new OctiveTree(area, 6, true);
			for(int i = 0; i < blocks.Length; i++)
			{
				Block block = blocks[i];
				_octive.Add(block);
			}
		}
		protected void OnDestroy()
		{
			foreach(Block block in blocks)
			{
				block.Exit();
			}
		}
		private void culling()
		{
			Camera camera = SceneCenter.mainCamera;
			if(!camera)
			{
				return;
			}
			Matrix4x4 perspective = camera.projectionMatrix;
			float ratio = SceneCenter.cameraDistanceRatio;
			ratio = Mathf.Max(1F, Mathf.Min(ratio, 5F));
			float far = farClipPlane * ratio;
			if(camera.farClipPlane > far)
			{
				pure.utils.mathTools.Perspective_LH.SetNearFar(ref perspective, camera.nearClipPlane, far);
			}
			perspective *= camera.worldToCameraMatrix;
			if(perspective == _perspective)
			{
				return;
			}
			_perspective = perspective;
			#if UNITY_EDITOR
			GeometryUtility.CalculateFrustumPlanes(_perspective, _planes);
			#else
			pure.utils.mathTools.Perspective.FromMatrix(perspective, _planes);
			#endif
			_candidate.Clear();
			_octive.TestPlanesAABB(_planes, _candidate);
			foreach(Block block in _candidate)
			{
				if(!_rendering.Contains(block))
				{
					_rendering.Add(block);
					block.SetVisible(true);
				}
			}
			_removing.Clear();
			foreach(Block block in _rendering)
			{
				if(!_candidate.Contains(block))
				{
					Bounds box = block.box;
					box.Expand(extents);
					if(!GeometryUtility.TestPlanesAABB(_planes, box))
					{
						block.SetVisible(false);
						_removing.Add(block);
					}
				}
			}
			foreach(Block block in _removing)
			{
				_rendering.Remove(block);
			}
		}
		protected void Update()
		{
			if(blocks == null)
			{
				return;
			}
			culling();
			foreach(Block block in _rendering)
			{
				block.MoveNext();
			}
		}
		private readonly UnorderedSet<Block>	_rendering							= new UnorderedSet<Block>();
		private readonly UnorderedSet<Block>	_candidate							= new UnorderedSet<Block>();
		private readonly UnorderedSet<Block>	_removing							= new UnorderedSet<Block>();
		private Plane[]							_planes								= new Plane[6];
		public Block[]							blocks								= new Block[0];
		public float							extents								= 1;
		public float							farClipPlane						= 10;

		[Serializable]
		public class Block : IBoundsVo
		{
			// Save by terrain
			public AssetPtr								prefab;
			public Bounds								box;
			public Bounds								area;
			public Vector2Int							position;
			// Runtime
			[NonSerialized]
			internal Transform							parent;
			[NonSerialized]
			private	GameObject							_go;
			[NonSerialized]
			private bool								_visible;
			[NonSerialized]
			private	bool								_loaded;
			[NonSerialized]
			private	IEnumerator							_process;
			[NonSerialized]
			private int									_id;

			Bounds IBoundsVo.aabb
			{
				get
				{
					return box;
				}
			}
			OctiveTree IBoundsVo.octive { get; set; }

			private IEnumerator load()
			{	
				PrefabLoader	loader = new PrefabLoader();
				IEnumerator		e = loader.Load(prefab, AssetLife.KeepForever);
				while(e.MoveNext())
				{
					yield return null;
				}
				GameObject instantiate = loader.prefab;
				if(instantiate)
				{
					_go = GameObject.Instantiate<GameObject>(instantiate);
					_go.transform.SetParent(parent, true);
					GameObjectUtils.SetActive(_go, _visible);
				}
				else
				{
					GlobalLogger.Error($"{parent.gameObject.scene.name} block {position}, {area} load fail");
				}
				_loaded = true;
			}
			public override string ToString()
			{
				return $"Block[{_id}] area:{area}, box:{box}";
			}
			internal void Enter(Transform p, int id)
			{
				parent = p;
				_id = id;
			}
			internal void Exit()
			{
				if(_go)
				{
					GameObject.DestroyImmediate(_go);
				}
				_go = null;
			}
			private void start_load()
			{
				if(_loaded)
				{
					return;
				}
				_loaded = true;
				_process = load();
			}
	        internal void SetVisible(bool val)
	        {
	        	if(_visible == val)
	        	{
	        		return;
	        	}
	            _visible = val;
	            if(val)
	            {
	            	start_load();
	            }
				if(_go)
				{
					GameObjectUtils.SetActive(_go, val);
				}
	        }
			internal void MoveNext()
			{
				if(_process != null)
				{
					if(!_process.MoveNext())
					{
						_process = null;
					}
				}
			}
		}

	} // class TerrainPrefabList_Dll
} // namespace game.mono.terrain
