/*
 * Pixelates the screen: _Amount gets pixelAmount columns and rows scaled by aspect, e.g. 1080 /
 * 1920 × 300 = 168.75; without material, passes through.
 */
using UnityEngine;

namespace game.mono.screen {
  public abstract class PostFx_Pixel_Dll : PostFxBase {
    public int pixelAmount = 300;

    public void OnRenderImage(RenderTexture source, RenderTexture destination) {
      if (material) {
        var x = pixelAmount;
        var y = (source.height * pixelAmount) / (float)source.width;
        var offset = new Vector2(x, y);
        material.SetVector("_Amount", offset);
        Graphics.Blit(source, destination, material);
      }
      else
        Graphics.Blit(source, destination);
    }
  }
}
