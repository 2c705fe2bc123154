using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evnonex
{

[JsonConverter(typeof(StringEnumConverter))]
public enum SensorTimingModes
{
	/// <summary>
	/// NULL is 0; values are stored by name in JSON.
	/// </summary>
	NULL,
	/// <summary> 최초 1회 발동. 서브 그룹에 대한 별도 제거. </summary>
	ONCE,
	/// <summary> 서브 그룹이 모두 제거됨. 메인 노드에서 제거되면서 없어질 수 있음. </summary> 
	EVERYFRAME,
	/// <summary> 매시간 발동. 서브 그룹에 대한 별도 제거. </summary>
	EVERYTIME,
	/// <summary> 0.5초 마다 발동. 서브 그룹에 대한 별도 제거. </summary>
	TICK
}

} // namespace Evnonex
