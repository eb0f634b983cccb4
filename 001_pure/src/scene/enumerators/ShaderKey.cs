/*
 * Shader property and keyword names kept as string constants, so scene code shares one spelling of
 * each name.
 */
using pure;

namespace pure.scene.enumerators
{
	public static class ShaderKey
	{
		public const string UnityFogColor = "unity_FogColor";

		/// <summary>
		/// The field name and its value differ: FOG_AXIS holds FOG_Y_AXIS.
		/// </summary>
		public const string FOG_AXIS = "FOG_Y_AXIS";

		public const string UnityFogParams = "unity_FogParams";

		public const string FOG_LINEAR = "FOG_LINEAR";

		public const string FogDistance = "pure_FogDistance";

		public const string FogCenter = "pure_FogCenter";

		public const string WeatherColor = "pure_WeatherColor";

		public const string ShadowIntensity = "pure_ShadowIntensity";
	}
}
