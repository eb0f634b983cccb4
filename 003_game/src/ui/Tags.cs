/*
 * Four ITextTag implementations handle rich-text markup for PRichText_Dll: links, quad images,
 * movie clips and prefab instances. Each Parse matches its regex, writes Unity rich text into the
 * output builder and advances pos by the characters it occupies, remembering where its glyph
 * vertices start. FillTextMesh later reads the generated mesh at those indices to find the tag's
 * rectangles, which HitTest checks. LoadAsset is a coroutine that fetches any sprite, sprite
 * collection or prefab, and FillGraphic or FillMovie places that content. Exit drops host
 * references and returns pooled objects.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;

using System.Collections;
using System.Collections.Generic;
using ColorUtils = pure.utils.color.ColorUtils;

using AsLogger = pure.utils.debug.GlobalLogger;



using UI          = pure.assetdb.AssetUtils;
using UIL         = pure.assetdb.PrefabLoader;

namespace game.ui {
	class HrefTag : ITextTag 	{
		static readonly UIVertex[] underline_verts = new UIVertex[4];
		/// <summary>
		/// Group 1 is the href value, which ends at a space, quote, '&gt;' or tab, and group 2 is
		/// the display text up to &lt;/a&gt;. Any other attributes fall inside the whole match, and
		/// the color, size and underline regexes read them from there.
		/// </summary>
		static readonly Regex reg_href = new Regex("<a[ \\t]+href[ \\t]*=([^ \">\\t]+).*>([^<]+)</a>");
		static readonly Regex reg_color = new Regex("color[ \\t]*=[ \\t]*([^ \\t]+)");
		static readonly Regex reg_size = new Regex("size[ \\t]*=[ \\t]*(\\d+)");
		/// <summary>
		/// Only the presence of "u=" with digits counts; read_unline never uses the number.
		/// </summary>
		static readonly Regex reg_line = new Regex("u[ \\t]*=[ \\t]*(\\d+)");

		struct HyberBox
		{
			internal Rect rect;
		}

		/// <summary>
		/// Holds one rectangle per rendered line of the link text. FillTextMesh rebuilds the list
		/// and HitTest reads it.
		/// </summary>
		List<HyberBox> _boxes = new List<HyberBox>();

		int _startIndex;
		int _endIndex;
		Color _color;
		bool _underline;
		string _data;
		string _href;
		string _display;

		string ITextTag.data { get { return _data;}}

		PRichText_Dll _field;
		void ITextTag.SetHost(PRichText_Dll field)
		{
			_field = field;
		}

		int _fontsize;
		/// <summary>
		/// With no color attribute this returns false and white. Otherwise the value is tried as a
		/// named color first and then as hex.
		/// </summary>
		static bool read_color(string str, out Color color)
		{
			color = Color.white;
			Match match = reg_color.Match(str);
			if(!match.Success)
			{
				return false;
			}
			var s = match.Groups[1].Value;
			if(TextColor.TryGetColor(s, out color))
			{
				return true;
			}
			if(TextColor.TryHexToColor(s, out color))
			{
				return true;
			}
			return false;
		}

		static bool read_size(string str, out int size)
		{
			Match match = reg_size.Match(str);
			if(!match.Success)
			{
				size = 0;
				return false;
			}
			string s = match.Groups[1].Value;

			return int.TryParse(s, out size);
		}

		static bool read_unline(string str)
		{
			return reg_line.Match(str).Success;
		}

		bool ITextTag.Parse(string str, ref int pos, StringBuilder full)
		{
			Match match = reg_href.Match(str);
			if(!match.Success)
			{
				return false;
			}
			// The size falls back to 30 when there is no host. A size attribute overrides it
			// below, and add_quad uses 30 as its threshold for underline thickness.
			_fontsize = _field ? _field.fontSize : 30;

			_data = match.Value;
			_href = match.Groups[1].Value;
			_display = match.Groups[2].Value;
			// Each character produces four mesh vertices, so character position maps to vertex
			// index pos*4. For example, a link at character 10 with display text "Shop" gets start
			// 40, then pos becomes 14 and end becomes 56.
			_startIndex = pos * 4;


			_underline = read_unline(_data);
			Color color;
			bool hasColor = read_color(_data, out color);
			if(hasColor)
			{
				full.AppendFormat("<color=#{0}>", ColorUtils.ColorToString(color));
			}

			int s;
			bool hasSzie = read_size(_data, out s);
			if(hasSzie)
			{
				full.AppendFormat("<size={0}>", s);
				_fontsize = s;
			}

			// Only the display text goes into the output, and the closing size and color tags are
			// appended in the reverse order of the opening ones.
			full.Append(HtmlParser.ReplaceSpace(_display));
			pos+=_display.Length;
			_endIndex = pos * 4;

			if(hasSzie)
			{
				full.Append("</size>");
			}

			if(hasColor)
			{
				full.Append("</color>");
			}
			_color = color;
			return true;
		}

		void ITextTag.FillTextMesh(VertexHelper toFill)
		{
			_boxes.Clear();
			// If the link's vertices were not generated, no boxes are built and HitTest returns
			// false.
			if(_startIndex >= toFill.currentVertCount)
			{
				return;
			}
			UIVertex verts = default(UIVertex);
			toFill.PopulateUIVertex(ref verts, _startIndex);
			Vector3 pos = verts.position;
			Bounds rect = new Bounds(pos,Vector3.zero);
			Vector3 cursorPos = pos;
			// This loop grows a bounds over the link's vertices. A vertex left of the current
			// bounds is taken as a wrap to a new line, so the bounds so far are stored as a box
			// and a new one starts there. The last bounds are always added after the loop.
			for(int i = _startIndex; i < _endIndex; i ++)
			{
				if(i >= toFill.currentVertCount)
				{
					break;
				}
				toFill.PopulateUIVertex(ref verts, i);
				pos = verts.position;
				if(i % 4 == 0  && cursorPos != pos)
				{
					cursorPos = pos;
				}

				if( pos.x < rect.min.x) // line break
				{
					if(rect.size != Vector3.zero)
					{
						_boxes.Add(new HyberBox(){rect = new Rect(rect.min, rect.size)});
					}
					rect = new Bounds(pos, Vector3.zero);
				}else
				{
					rect.Encapsulate(pos);
				}
			}
			_boxes.Add(new HyberBox(){rect = new Rect(rect.min, rect.size)});


			if(_underline)
			{
				var generator = new TextGenerator();
				var setting = _field.GetGenerationSettings(Vector2.zero);
				setting.fontSize = _field.fontSize;
				generator.Populate("_", setting);
				IList<UIVertex> underline_verts = generator.verts;
				// Generates a "_" glyph at the host font size and measures its UV extent.
				Vector2 max = Vector2.zero, min = Vector2.one;
				for(int i = 0; i < underline_verts.Count; i ++)
				{
					max.x = Mathf.Max(underline_verts[i].uv0.x, max.x);
					max.y = Mathf.Max(underline_verts[i].uv0.y, max.y);
					min.x = Mathf.Min(underline_verts[i].uv0.x, min.x);
					min.y = Mathf.Min(underline_verts[i].uv0.y, min.y);
				}
				Vector2 size = max - min;
				// Shifts the U coordinate of vertices 0 and 1 left by 56% of the glyph's UV width,
				// and the rest right by 40%. The result is stored in the shared static quad with
				// the link color, and add_quad sets the positions for each box.
				for(int i = 0; i < underline_verts.Count; i ++)
				{
					Vector2 uv = Vector2.zero;
					if(i == 0 || i == 1)
					{
						uv.x = underline_verts[i].uv0.x - size.x * 0.56f;
					}
					else
					{
						uv.x = underline_verts[i].uv0.x + size.x * 0.4f;
					}
					uv.y = underline_verts[i].uv0.y;
					HrefTag.underline_verts[i] = new UIVertex()
					{
						position = underline_verts[i].position,
						uv0 = uv,
						color = _color
					};
				}

				for(int i = 0, max_i = _boxes.Count; i < max_i; i ++)
				{
					add_quad(toFill, _boxes[i]);
				}
			}
		}

		void ITextTag.FillGraphic(){}
		void ITextTag.FillMovie(RectTransform container){}

		bool ITextTag.HitTest(Vector2 position)
		{
			foreach(HyberBox box in _boxes)
			{
				 var rect = box.rect;
				if(rect.Contains(position))
				{
					return true;
				}
			}
			return false;
		}

		bool ITextTag.isAssetReady {get{return true;}}


		IEnumerator ITextTag.LoadAsset()
		{
			yield break;
		}

		/// <summary>
		/// Draws a strip hanging below the box's bottom edge. Its thickness is 10% of the box
		/// height below font size 30 and 5% otherwise, so a box 20 high at size 24 gets a strip 2
		/// units thick. Below size 30 the same quad is added twice.
		/// </summary>
		void add_quad(VertexHelper toFill, HyberBox hyper)
		{
			float per = _fontsize < 30 ? 0.1f : 0.05f;
			underline_verts[0].position.x = hyper.rect.xMax;
			underline_verts[0].position.y = hyper.rect.y;
			underline_verts[1].position.x = hyper.rect.xMax;
			underline_verts[1].position.y = hyper.rect.y - hyper.rect.height * per;
			underline_verts[2].position.x = hyper.rect.x;
			underline_verts[2].position.y = hyper.rect.y - hyper.rect.height * per;
			underline_verts[3].position.x = hyper.rect.x;
			underline_verts[3].position.y = hyper.rect.y;
			toFill.AddUIVertexQuad(underline_verts);
			if(_fontsize < 30)
				toFill.AddUIVertexQuad(underline_verts);
		}

		void ITextTag.Exit() { _field = null; }

		public override string ToString() {
			string[] fields = new string[] {
				"display:" + this._display,
				"herf:" + this._href,
				"html:" + this._data,
				"color:" + this._color.ToString(),
				"start:" + this._startIndex.ToString(),
				"end:" + this._endIndex.ToString(),
				"underline:" + this._underline.ToString()
			};
			return "hreftag:  " + string.Join("\n ", fields);
		}
	}

	class ImageTag : ITextTag 	{
		/// <summary>
		/// Group 1 is the quad name, with optional quotes, and group 2 is the remaining attribute
		/// text before "/&gt;", which HtmlPosition.Read parses.
		/// </summary>
		static readonly Regex reg_quad = new Regex("<quad[ \\t]+name=[\"]*([^ \">\\t]+)[\"]*[ \\t]*([^/>]*)/>");

		int _picIndex;
		string _name;
		PRichText_Dll _field;
		PSpriteGraphic_Dll _graphic;


		Rect _renderRect;
		HtmlPosition _hpos;

		bool _hasAsset;
		Sprite _sprite;
		string _file;

		public string data {get; private set;}

		public Sprite GetSprite() { return _sprite; }

		void ITextTag.SetHost(PRichText_Dll field)
		{
			_field = field;
			_graphic = _field.spriteGraphic;
		}

		bool ITextTag.Parse(string str, ref int pos, StringBuilder full)
		{
			Match match = reg_quad.Match(str);
			if(!match.Success)
			{
				return false;
			}
			// An image takes one character position. _picIndex is that index, which
			// HtmlPosition.ReadQuad uses to find the quad's vertices.
			_picIndex = pos;
			data = str;

			// The quad tag is passed on unchanged so the text generator reserves space for it.
			full.Append(str);

			_name = match.Groups[1].Value;
			_hpos =  HtmlPosition.Read(match.Groups[2].Value);

			pure.assetdb.IconType T;
			// When IconUtils does not know the name, _hasAsset is false. isAssetReady is then true
			// at once, LoadAsset does nothing, and _sprite stays null.
			_hasAsset = pure.assetdb.IconUtils.TryGet(_name, out _file, out T);

			pos+=1;
			return true;
		}

		void ITextTag.FillTextMesh(VertexHelper toFill)
		{
			HtmlPosition.ReadQuad(this._picIndex, this._hpos, toFill, out this._renderRect);
		}

		/// <summary>
		/// Appends four vertices at the current vertex count, running bottom-left, bottom-right,
		/// top-right and top-left over _renderRect with the sprite's outer UVs, and two triangles
		/// that share the first vertex.
		/// </summary>
		public void Fill(VertexHelper toFill)
		{
			int index = toFill.currentVertCount;
			Vector4 uv = DataUtility.GetOuterUV(_sprite);
			toFill.AddVert(new Vector3(_renderRect.x, _renderRect.y, 0), Color.white, new Vector2(uv.x, uv.y));
			toFill.AddVert(new Vector3(_renderRect.xMax, _renderRect.y, 0), Color.white, new Vector2(uv.z, uv.y));
			toFill.AddVert(new Vector3(_renderRect.xMax, _renderRect.yMax, 0), Color.white, new Vector2(uv.z, uv.w));
			toFill.AddVert(new Vector3(_renderRect.x, _renderRect.yMax, 0), Color.white, new Vector2(uv.x, uv.w));
			toFill.AddTriangle(index, index + 1, index + 2);
			toFill.AddTriangle(index, index + 2, index + 3);
		}

		void ITextTag.FillGraphic()
		{
			if(_graphic)
			{
				_graphic.Add(this);
			}
		}

		void ITextTag.FillMovie(RectTransform a){}


		bool ITextTag.HitTest(Vector2 position)
		{
			return _renderRect.Contains(position);
		}


		bool ITextTag.isAssetReady
		{
			get
			{
				if(_sprite) return true;
				return !_hasAsset;
			}
		}

		IEnumerator ITextTag.LoadAsset()
		{
			if(!_hasAsset)
			{
				yield break;
			}
			if(!_sprite)
			{
				var loader = UI.Load<Sprite>(_file);
				while(!loader.isDone)
				{
					yield return null;
				}
				_sprite = loader.asset;
			}
			yield break;
		}

		void ITextTag.Exit() { _field = null; _graphic = null;}
	}

	class MovieTag : ITextTag 	{
		static readonly Regex reg_movie = new Regex("<movie[ \\t]+name=[\"]*([^ \">\\t]+)[\"]*[ \\t]([^>]*)/>");
		int _picIndex;
		string _name;
		PRichText_Dll _field;
		string _data;
		RectTransform _unit;
		pure.ui.PMovieClip_Dll _movie;

		HtmlPosition _hpos;

		bool _asset_ok;
		string _file;
		pure.ui.SpriteCollection_Dll _sprite;

		Rect _renderRect;
		void ITextTag.SetHost(PRichText_Dll field)
		{
			_field = field;
		}

		bool ITextTag.Parse(string str, ref int pos, StringBuilder full)
		{
			Match match = reg_movie.Match(str);
			if(!match.Success)
			{
				return false;
			}
			_data = str;

			// The movie tag is emitted as a quad tag so the generator reserves its space, while
			// _data keeps the original text.
			full.Append(str.Replace("movie", "quad"));

			_picIndex = pos;
			pos+=1;
			_name = match.Groups[1].Value;
			_hpos =  HtmlPosition.Read(match.Groups[2].Value);

			pure.assetdb.IconType T;
			// The asset only counts as loadable when IconUtils reports it as a Movie.
			_asset_ok = pure.assetdb.IconUtils.TryGet(_name, out _file, out T) && T == pure.assetdb.IconType.Movie;

			return true;
		}

		void ITextTag.FillTextMesh(VertexHelper toFill)
		{
			HtmlPosition.ReadQuad(_picIndex, _hpos, toFill, out this._renderRect);
		}

		void ITextTag.FillGraphic(){}

		/// <summary>
		/// Takes a pooled copy of the host's talkIcon, anchors it to the container's center with a
		/// bottom-left pivot so _renderRect's position and size apply directly, and plays it with
		/// the sprite collection. The collection may still be null at this point.
		/// </summary>
		void ITextTag.FillMovie(RectTransform container)
		{
			if(!_field.talkIcon) return;

			if(!_field.talkIcon.GetComponent<pure.ui.PMovieClip_Dll>())
			{
				AsLogger.Error(string.Format("{0} has no Icon component", _field.talkIcon.name));
				return;
			}
			var go = pure.utils.memory.GameObjectPool.Get(_field.talkIcon);


			if(!go) return;

			_unit = go.GetComponent<RectTransform>();
			_unit.anchorMax = _unit.anchorMin = Vector2.one * 0.5f;
			_unit.pivot = Vector2.zero;
			_unit.anchoredPosition = _renderRect.position;
			_unit.sizeDelta = _renderRect.size;
			_unit.SetParent(container, false);
			go.SetActive(true);
			_movie = go.GetComponent<pure.ui.PMovieClip_Dll>();
			_movie.asset = _sprite;
			_movie.Play();
		}

		bool ITextTag.HitTest(Vector2 position)
		{
			return _renderRect.Contains(position);
		}

		string ITextTag.data
		{
			get
			{
				return _data;
			}
		}
		bool ITextTag.isAssetReady
		{
			get
			{
				if(_sprite)
				{
					return true;
				}

				return !_asset_ok;
			}
		}

		IEnumerator ITextTag.LoadAsset()
		{
			if(!_asset_ok)
			{
				yield break;
			}
			if(!_sprite)
			{
				var piter = UI.LoadAsset<pure.ui.SpriteCollection_Dll>(_file);

				while(!piter.isDone)
				{
					yield return null;
				}
				_sprite = (pure.ui.SpriteCollection_Dll)piter.asset;
			}
			// If FillMovie ran before loading finished, the clip that is already placed receives
			// the collection here.
			if(_movie) _movie.asset = _sprite;
		}

		void ITextTag.Exit()
		{
			_field = null;

			// The clip is stopped and cleared before its object goes back to the pool.
			if(_movie)
			{
				_movie.Stop();
				_movie.asset = null;
			}

			if(_unit)
			{
				pure.utils.memory.GameObjectPool.Back(_unit.gameObject);
			}

			_unit = null;
			_movie = null;
		}
	}
	#region prefab
	class PrefabTag : ITextTag
	{
		static readonly Regex reg_movie = new Regex("<prefab[ \\t]+name=[\"]*([^ \">\\t]+)[\"]*[ \\t]([^>]*)/>");

		int _picIndex;
		string _name;
		RectTransform _unit;
		HtmlPosition _hpos;

		bool _asset_ok;
		string _file;
		GameObject _prefab;

		Rect _renderRect;
		string _data;
		void ITextTag.SetHost(PRichText_Dll field){}

		void ITextTag.FillGraphic() {}

		bool ITextTag.Parse(string str, ref int pos, StringBuilder full)
		{
			Match match = reg_movie.Match(str);
			if(!match.Success)
			{
				return false;
			}
			_data = str;

			// As with movies, the prefab tag becomes a quad tag so the generator reserves its
			// space.
			full.Append(str.Replace("prefab", "quad"));

			_picIndex = pos;
			pos+=1;
			_name = match.Groups[1].Value;
			_hpos =  HtmlPosition.Read(match.Groups[2].Value);

			// If the name does not resolve to a prefab path, isAssetReady is true at once and
			// FillMovie does nothing because _prefab stays null.
			_asset_ok = pure.assetdb.AssetUtils.AddressToPath<GameObject>(_name, out _file);

			return true;
		}

		static UIVertex tempVerts;

		void ITextTag.FillTextMesh(VertexHelper toFill)
		{
			HtmlPosition.ReadQuad(_picIndex, _hpos, toFill, out this._renderRect);
		}

		/// <summary>
		/// Places a pooled instance the same way MovieTag does, anchored to the container's center
		/// with a bottom-left pivot at _renderRect.
		/// </summary>
		void ITextTag.FillMovie(RectTransform container)
		{
			if(!_prefab) return;
			var instance = pure.utils.memory.GameObjectPool.Get(_prefab);

			if(!instance) return;

			_unit = instance.GetComponent<RectTransform>();
			_unit.anchorMax = _unit.anchorMin = Vector2.one *0.5f;
			_unit.pivot = Vector2.zero;
			_unit.anchoredPosition = _renderRect.position;
			_unit.sizeDelta = _renderRect.size;
			_unit.SetParent(container, false);
			instance.SetActive(true);
		}

		bool ITextTag.HitTest(Vector2 position)
		{
			return _renderRect.Contains(position);
		}

		string ITextTag.data {get { return _data;}}

		bool ITextTag.isAssetReady
		{
			get
			{
				if(_prefab)
				{
					return true;
				}

				return !_asset_ok;
			}
		}

		IEnumerator ITextTag.LoadAsset()
		{
			if(!_asset_ok)
			{
				yield break;
			}
			if(!_prefab)
			{
				UIL loader = new UIL();
				var task = loader.Load(_file);

				// The loader's task is stepped by hand, one step per frame, until it finishes.
				while(task.MoveNext())
				{
					yield return null;
				}
				_prefab = loader.prefab;
			}
		}

		void ITextTag.Exit()
		{
			// Returns the placed instance to the pool; _prefab itself is kept for reuse.
			if(_unit)
			{
				pure.utils.memory.GameObjectPool.Back(_unit.gameObject);
			}
			_unit = null;
		}
	}
	#endregion
}
