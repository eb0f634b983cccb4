/*
 * Inline rich-text tag: Parse moves a ref position forward while building the full text, and the
 * tag then fills mesh, graphic or movie output.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace game.ui
{
	public interface ITextTag
	{
		string data { get; }

		void SetHost(PRichText_Dll field);

		void Exit();

		bool Parse(string str, ref int pos, StringBuilder full);

		void FillTextMesh(VertexHelper toFill);

		void FillGraphic();

		void FillMovie(RectTransform container);

		IEnumerator LoadAsset();

		bool HitTest(Vector2 position);

		bool isAssetReady { get; }
	}
}
