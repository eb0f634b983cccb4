/*
 * Color markup tag for PRichText_Dll: Parse accepts input containing a color element and appends
 * it with spaces handled by HtmlParser.ReplaceSpace, while every drawing, hit-test and asset
 * member does nothing and assets always count as ready.
 */
using pure.utils.debug;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
namespace game.ui
{
    class ColorTag : ITextTag
    {
        /// <summary>
        /// Group 1 holds the attributes and group 2 the enclosed text, which cannot contain '&lt;'.
        /// </summary>
        private static readonly Regex reg = new Regex(@"<color([^>]*)>([^<]*)</color>");
        string ITextTag.data { get { return string.Empty; } }

        void ITextTag.SetHost(PRichText_Dll field)
        {

        }

        /// <summary>
        /// Succeeds when a complete color element appears anywhere in str, then appends all of str,
        /// not only the element, and advances pos by the inner text length:
        /// "&lt;color=red&gt;hi&lt;/color&gt;" adds 2.
        /// </summary>
        bool ITextTag.Parse(string str, ref int pos, StringBuilder full)
        {
            Match match = reg.Match(str);
            if (!match.Success) { return false; }
            full.Append(HtmlParser.ReplaceSpace(str));
            pos += match.Groups[2].Value.Length;
            return true;
        }

        void ITextTag.FillTextMesh(VertexHelper toFill)
        {

        }

        void ITextTag.FillGraphic()
        {
        }

        void ITextTag.FillMovie(RectTransform container)
        {

        }

        bool ITextTag.HitTest(Vector2 position)
        {
            return false;
        }

        bool ITextTag.isAssetReady { get { return true; } }

        IEnumerator ITextTag.LoadAsset()
        {
            yield break;
        }

        void ITextTag.Exit()
        {

        }
    }
}
