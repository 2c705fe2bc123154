/*
 * Hero or monster actor category, written by name in JSON.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Evnonex
{
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum ActorCategoryTypes
	{
		HERO,
		MONSTER
	}
}
