/*
 * Hit object with settable motion values, started by Run with a Damage and a BattleEntityInfo hit
 * mask, and faded out by Fadeout.
 */
using UnityEngine;

namespace Evnonex {

public interface IHitObject {
	
	Transform transform { get; }
	Damage Damage { get; }
	float RotateSpeed { get; set; }
	Vector2 Velocity { get; set; }
	float Accel { get; set; }
	Vector2 WorldPosition2D { get; set; }
	void Run(Damage damage, BattleEntityInfo hitmask);
	void Fadeout();
}

} // namespace Evnonex
