/*
 * Projectile hit object that homes on an HpUnit. Trace starts it with damage, target, velocity and
 * acceleration, and CO_Move steers it every frame. When the target stops being valid, it switches
 * to the nearest enemy. It kills itself on reaching the target or when no enemy remains.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Sirenix.OdinInspector;

namespace Evnonex {
public class TraceHitObject : LightHitObject {
  public HpUnit traceTarget = null;
  public bool ignoreOtherCollision = false;
  public float traceAngleFactor = 0.5f;
  /// <summary>
  /// Arrival distance, compared squared: 0.01 becomes 0.0001.
  /// </summary>
  public float hitThreshold = 0.01f;

  public override void Clear() {
    base.Clear();
    this.traceTarget = null;
  }

  public override void Init() {
    base.Init();
    this.ignoreOtherCollision = false;
    this.hitThreshold = 0.01f;
  }
  
  public void Trace(HpUnit target, Damage damage, Vector2 initial_velocity, float accel, float angle_factor = 0.5f) {
    this.Run(damage, target.entityInfo);
    this.traceTarget = target;
    this.traceAngleFactor = angle_factor;
    this.Velocity = initial_velocity;
    this.Accel = accel;
  }

  protected override bool TestHitTarget(HpUnit target) {
    // With ignoreOtherCollision set, only the traced target can be hit.
    if(ignoreOtherCollision && target != traceTarget) {
      return false;
    }
    return base.TestHitTarget(target);
  }

  protected override IEnumerator CO_Move() {
    float sq_hit_threshold = this.hitThreshold * this.hitThreshold;
    while(true) {
      if (traceTarget.IsValidTarget() == false) {
        BattleActor nearestEnemy = BattleStage.Shared.World.GetNearestEnemy<BattleActor>(WorldPosition2D, null);
        if (nearestEnemy == null) {
          break;
        }
        else {
          this.traceTarget = nearestEnemy.Hp;
        }
      }
      
      Vector2 dir = this.velocity.normalized;
      Vector2 dist = traceTarget.WorldPosition2D - this.WorldPosition2D;
      if(dist.sqrMagnitude <= sq_hit_threshold) {
        break;
      }

      Vector2 target_dir = dist.normalized;
      float accel_delta = Accel * Time.deltaTime;
      // Speed grows by Accel times frame time, so speed 5, Accel 2 and dt 0.02 give 5.04.
      // Direction is turned toward the target by traceAngleFactor.
      this.velocity = dir.Toward(target_dir, this.traceAngleFactor) * (velocity.magnitude + accel_delta);
      this.WorldPosition2D += this.velocity * Time.deltaTime;
      UpdateRotationWithVelocity();

      yield return null;
    }
    handleMove.Invalidate();
    this.Kill();
  }
}
}
