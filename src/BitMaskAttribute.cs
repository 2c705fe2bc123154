/*
 * Unity property attribute that stores the Type passed to its constructor.
 */
using System;
using UnityEngine;

namespace Evnonex
{
	public class BitMaskAttribute : PropertyAttribute 
	{
		public Type propType;

		public BitMaskAttribute(Type type) {
			this.propType = type;
		}
	}
}
