/*
 * Declares an image effect that adds nothing to the shared post-effect base.
 */
using UnityEngine;


namespace game.mono.screen
{
	public abstract class PostFx_CatoonOutline_Dll : PostFxBase
	{
	
	}
}
