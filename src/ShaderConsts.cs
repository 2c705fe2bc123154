using UnityEngine;

namespace Evnonex {
/// <summary>
/// Shader property ids, looked up once so renderers set properties by id rather than by name.
/// </summary>
public static class ShaderConsts {

	public static readonly int Color = Shader.PropertyToID("_Color");
	public static readonly int FlashAmount = Shader.PropertyToID("_FlashAmount");
	public static readonly int FlashColor = Shader.PropertyToID("_FlashColor");
	public static readonly int MainTex = Shader.PropertyToID("_MainTex");
	public static readonly int Tint = Shader.PropertyToID("_Tint");
}

} // namespace Evnonex
