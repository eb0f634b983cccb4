/*
 * Each tick places the symbol at the map guide location converted through the parent
 * MapControl_Dll. It hides the symbol when there is no followed entity, control or location, or
 * when the conversion fails. On becoming visible again it plays symbolAnim once. The point is
 * clamped to the inscribed circle or cut at the rect border, depending on the control's shape,
 * which is Round without a control.
 */
using game.ai.entity;
using game.ai.machine;
using game.manager;
using game.mono.range;
using pure.ticker;
using pure.ui;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;

namespace game.ui
{
	public abstract class MapGuideSymbol_Dll : UIBehaviour,IMapControl,ITicker
	{
		public RectTransform symbol;
		public Animation symbolAnim;
		
		private RectTransform _rectTransform;
		public RectTransform rectTransform => _rectTransform ?? (_rectTransform = GetComponent<RectTransform>());
		
		public float maxArea = 5;
		public float visibleRange = 5;
		
		[SerializeField]
		private MapControl_Dll _control;

		protected ImageShape shape
		{
			get
			{
				if (!_control)
					return ImageShape.Round;
				return _control.shape;
			}
		}

		protected override void OnEnable()
		{
			if (!_control) 
				_control = GetComponentInParent<MapControl_Dll>();
			if(!_rectTransform)
				_rectTransform = GetComponent<RectTransform>();
			base.OnEnable();
		}

		void ITicker.Tick(double now)
		{
			var target = SceneCenter.followTarget as IModelEntity;

			if (target == null || !_control){
				GameObjectUtils.SetActive(symbol.gameObject, false);
				return;
			}
			
			if(!PathGuideManager.TryFindLocation(GuideType.Map,out Vector3 c)){
				GameObjectUtils.SetActive(symbol.gameObject, false);
				return;
			}

			if(!_control.TryWorld2Map(c, out Vector2 p)){
				GameObjectUtils.SetActive(symbol.gameObject, false);
				return;
			}

			if(!symbol.gameObject.activeSelf){
				symbol.gameObject.SetActive(true);
				if (symbolAnim)
					symbolAnim.Play();
			}
				
			var rect = rectTransform.rect;
			var size = rect.size;
			var pixel = rectTransform.pivot;
			// Moves the rect so the pivot sits at the origin: size 200x100 with pivot 0.5 gives
			// position (-100,-50) and center (0,0).
			rect.position = -Vector2.Scale(size, pixel);
			var center = rect.center;

			var r = Mathf.Min(size.x, size.y) * 0.5f;

			var dst = p - offset;
			if (this.shape == ImageShape.Round){
				dst = Vector2.ClampMagnitude(dst,r);
			} else {
				if (RectMath2F.Interset(rect, center, dst, out Vector2 cross))
					dst = cross;	
			}

			var adjust = symbol.anchorMin;
			// Converts the pivot-relative point into the symbol's anchor frame by adding size
			// times (pivot minus anchorMin); for pivot 0.5, anchorMin 0 and width 200 that adds
			// 100 in x.
			var localSize = Vector2.Scale(size, pixel - adjust);
			dst += localSize;
			symbol.anchoredPosition = dst;
		}

		public Vector2 offset { get; set; }

		public float cameraRotate { get; set; }

		public void OnSceneChange()
		{
		}
	}
}
