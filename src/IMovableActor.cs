/*
 * Movement surface of a BattleActor: physics values such as velocity, drag and gravity scale, plus
 * running or stopping a moving and following a Pathfinding.Path.
 */
using UnityEngine;

namespace Evnonex
{

public interface IMovableActor
{
	BattleActor Actor { get; }
	CoBool EnableMove { get; }
	CoValueFloat MoveSpeed { get; }
	float BrakePower { get; }
	float ActorDeltaTime { get; }
	Vector2 WorldPosition2D { get; set; }
	bool IsKinematic { get; set; }
	Vector2 Velocity { get; set; }
	float Drag { get; set; }
	float AngularDrag { get; set; }
	float GravityScale { get; set; }

	/// <summary>
	/// Uses Unity's ForceMode2D, so mode picks continuous Force or instant Impulse.
	/// </summary>
	void AddForce(Vector2 amount, ForceMode2D mode);
	void RunMoving(MovableMoving moving);
	void StopMoving();
	void FollowPath(Pathfinding.Path path);
}

}
