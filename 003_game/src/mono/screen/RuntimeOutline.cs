/*
 * Concrete component form of PostFx_Outline_Dll, adding no behaviour of its own.
 */
namespace game.mono.screen {
  public sealed class RuntimeOutline : PostFx_Outline_Dll { }
}
