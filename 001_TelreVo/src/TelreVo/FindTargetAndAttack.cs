/*
 * Drives a character through a repeating cycle of finding a stationary target, dropping, moving
 * into range and attacking, using a delegate as the current state. RunState is the state ticked on
 * each OnUpdate, and NextRunState holds where to go once the drop succeeds. Any child failure, and
 * any finished attack, sends the cycle back to finding a target. This class only sets Status in
 * OnInitialize, so it reports Running until it is stopped from outside.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.PathFinding;

namespace TelreVo
{	
	/// <summary>
	/// Finds the target and then attacks it with AttackTarget behaviour. Also goes to path start if not in range of any immediate
	/// target
	/// </summary>
	public class FindTargetAndAttack : Behaviour 
	{
		private CharacterEntity entity;
		/// <summary>
		/// The child behaviours are created once in the constructor and reused on every cycle.
		/// </summary>
		private FindTarget findTarget;
		private DropAndBounce dropAndBounce;
		private AttackTarget attackTarget;
		private WalkToPathStart walkToPathStart;
		private FollowPath followPath;

		private Action RunState;
		private Action NextRunState;

		public FindTargetAndAttack(CharacterEntity entity)
		{
			this.entity = entity;
			this.findTarget = new FindTarget(this.entity, findOnlyStationary: true);
			this.dropAndBounce = new DropAndBounce(this.entity);
			this.attackTarget = new AttackTarget(this.entity);
			this.walkToPathStart = new WalkToPathStart(this.entity);
			this.followPath = new FollowPath(this.entity, 90);
			this.RunState = UpdateFindTarget;
		}

		public override void OnInitialize()
		{
			base.OnInitialize();

			Status = RunStatus.Running;
		}

		public override void OnTerminate(RunStatus status)
		{
			// Only the first child found Running, in this order, is terminated.
			if (findTarget.Status == RunStatus.Running)
			{
				findTarget.OnTerminate(status);
			}
			else if (dropAndBounce.Status == RunStatus.Running)
			{
				dropAndBounce.OnTerminate(status);
			}
			else if (attackTarget.Status == RunStatus.Running)
			{
				attackTarget.OnTerminate(status);
			}
			else if (walkToPathStart.Status == RunStatus.Running)
			{
				walkToPathStart.OnTerminate(status);
			}
			else if (followPath.Status == RunStatus.Running)
			{
				followPath.OnTerminate(status);
			}
		}

		public override RunStatus OnUpdate()
		{
			RunState();
			return Status;
		}

		private void UpdateFindTarget()
		{
			// A target already in range skips the search and goes straight to drop and then
			// attack.
			if (entity.HasTargetInRange())
			{
				RunState = UpdateDropAndBounce;
				NextRunState = UpdateAttackTarget;
				return;
			}

			findTarget.Update();

			if (findTarget.Status == RunStatus.Success)
			{
				if (entity.HasTargetInRange())
				{	
					RunState = UpdateDropAndBounce;
					NextRunState = UpdateAttackTarget;
				}
				else if (PathHelper.StartSearchToTarget(entity, true))
				{
					RunState = UpdateDropAndBounce;
					NextRunState = UpdateWalkToPathStart;
				}
			}
		}

		private void UpdateDropAndBounce()
		{
			RunStatus dropStatus = dropAndBounce.Update();

			if (dropStatus == RunStatus.Running)
			{
				return;
			}

			// Any non-success drop discards NextRunState and restarts the search.
			if (dropStatus != RunStatus.Success)
			{
				RunState = UpdateFindTarget;
				return;
			}

			RunState = NextRunState;
		}

		private void UpdateAttackTarget()
		{
			RunStatus attackStatus = attackTarget.Update();

			if (attackStatus == RunStatus.Running)
			{
				return;
			}

			// Both success and failure of the attack lead to a new search.
			RunState = UpdateFindTarget;
		}
			
		private void UpdateWalkToPathStart()
		{
			RunStatus walkStatus = walkToPathStart.Update();

			if (walkStatus == RunStatus.Running)
			{
				return;
			}

			if (walkStatus != RunStatus.Success)
			{
				RunState = UpdateFindTarget;
				return;
			}

			// After the walk, following the path to its end leads to an attack; failure of either
			// step restarts the search.
			RunState = UpdateFollowPath;
		}
			
		private void UpdateFollowPath()
		{
			RunStatus followStatus = followPath.Update();

			if (followStatus == RunStatus.Running)
			{
				return;
			}

			if (followStatus != RunStatus.Success)
			{
				RunState = UpdateFindTarget;
				return;
			}

			RunState = UpdateAttackTarget;
		}

	}
}
