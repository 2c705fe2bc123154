/*
 * A Unity property attribute that only stores the Type given to its constructor.
 */
using UnityEngine;
using System;

namespace Evnonex {
public class EnumToggleButtonAttribute : PropertyAttribute {
	public Type propType;
	public EnumToggleButtonAttribute(Type type) {
		propType = type;
	}
}
}
