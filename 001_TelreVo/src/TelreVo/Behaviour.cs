namespace TelreVo
{
	using System;
	using UnityEngine;
	using TelreVo.Ninja.Game.Shared;

	/// <summary>
	/// Base class for behaviours
	/// </summary>
	public abstract class Behaviour
	{		
		/// <summary>
		/// New behaviours start as Invalid, so their first Update runs OnInitialize.
		/// </summary>
		protected Behaviour()
		{
			Status = RunStatus.Invalid;
		}

		/// <summary>
		/// Status of task
		/// </summary>
		public RunStatus Status
		{
			get;
			set;
		}

		/// <summary>
		/// Returns true if this status is terminated (Either success or failure)
		/// </summary>
		public bool IsTerminated
		{
			get { return Status == RunStatus.Success || Status == RunStatus.Failure; }
		}

		/// <summary>
		/// Returns true if this task is currently running
		/// </summary>
		public bool IsRunning
		{
			get { return Status == RunStatus.Running; }
		}

		/// <summary>
		/// Update the task. will call OnInitialize and OnTerminate
		/// </summary>
		/// <returns>The current status of this task</returns>
		public RunStatus Update()
		{
			if (Status != RunStatus.Running)
			{
				OnInitialize();
			}

			Status = OnUpdate();

			if (Status != RunStatus.Running)
			{
				OnTerminate(Status);
			}

			return Status;
		}

		/// <summary>
		/// Reset the task
		/// </summary>
		public void Reset()
		{
			Status = RunStatus.Invalid;
		}

		/// <summary>
		/// Aborts the behaviour
		/// </summary>
		public void Abort()
		{
			// OnTerminate is called before Status changes, so overrides still see the previous
			// status.
			OnTerminate(RunStatus.Aborted);
			Status = RunStatus.Aborted;
		}

		/// <summary>
		/// Update the task
		/// </summary>
		public abstract RunStatus OnUpdate();

		/// <summary>
		/// Called when the task is initialized
		/// </summary>
		public virtual void OnInitialize() { }

		/// <summary>
		/// Called when the task is terminated
		/// </summary>
		/// <param name="status">Current status</param>
		public virtual void OnTerminate(RunStatus status) { }
	}

	/// <summary>
	/// A branch will choose which task to run based off a function
	/// </summary>
	public class Branch : Behaviour
	{
		protected bool Is_Child_0;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="child0"></param>
		/// <param name="child1"></param>
		public Branch(CanRunDelegate canRunDelegate, Behaviour child0, Behaviour child1)
		{
			Runner = canRunDelegate;

			Child_0 = child0;
			Child_1 = child1;
		}

		protected Behaviour Child_0
		{
			get;
			set;
		}

		protected Behaviour Child_1
		{
			get;
			set;
		}

		/// <summary>
		/// Evaluation function to determine if we are going to traverse the left or right node.
		/// returns true if traverse left. False if traverse right.
		/// </summary>
		protected CanRunDelegate Runner
		{
			get;
			private set;
		}

		/// <summary>
		/// Called when this component is initialized
		/// </summary>
		public override void OnInitialize()
		{
			//If it was NOT running then initialize the child nodes.
			Status = RunStatus.Running;

			// The delegate is evaluated once per initialisation. The chosen child keeps running
			// until the branch stops being Running.
			Is_Child_0 = Runner();

			//If its true then we use child0 or else 2.
			if (Is_Child_0)
			{
				Child_0.OnInitialize();
			}
			else
			{
				Child_1.OnInitialize();
			}
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			//If its not in a running status we just return that status
			if (Status != RunStatus.Running)
			{
				return Status;
			}

			//If its true then we use child0 or else 2.
			if (Is_Child_0)
			{
				Status = Child_0.Update();
			}
			else
			{
				Status = Child_1.Update();
			}

			return Status;
		}
	}
	/// <summary>
	/// Composite behaviour is an interface for all composite type behaviour like sequences or selectors
	/// </summary>
	public abstract class Composite : Behaviour
	{
		protected Composite(params Behaviour[] children)
		{
			Children = new System.Collections.Generic.List<Behaviour>(children);
		}

		/// <summary>
		/// List of children
		/// </summary>
		public System.Collections.Generic.List<Behaviour> Children
		{
			get;
			set;
		}
	}
	/// <summary>
	/// A condition will return if the inner node can run. It may return in deferent state if the condition is not valid.
	/// </summary>
	public class Condition : Decorator
	{
		private bool continueOnFail;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="canRunDelegate"></param>
		/// <param name="child"></param>
		public Condition(CanRunDelegate canRunDelegate, Behaviour child, bool waitOnFailure = false)
			: base(child)
		{
			Runner = canRunDelegate;

            this.continueOnFail = waitOnFailure;
        }

		/// <summary>
		/// A can run function that will be used to determined if we run the task or not.
		/// </summary>
		protected CanRunDelegate Runner
		{
			get;
			private set;
		}

		/// <summary>
		/// Called when this component is initialized
		/// </summary>
		public override void OnInitialize()
		{
            // Status starts as failed, so when the delegate is false, OnUpdate returns it without
            // touching the child. FailWithContinue lets an enclosing Sequence move past this node.
            Status = continueOnFail ? RunStatus.FailWithContinue : RunStatus.Failure;
			if (Runner())
			{
				Status = RunStatus.Running;
				Child.OnInitialize();
			}
			
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			//We only want to update the child node on running!!
			if (Status != RunStatus.Running)
			{
				return Status;
			}

			Status = Child.Update();

			return Status;
		}
	}
	/// <summary>
	/// Base class for a decorator. All decorators only have 1 child. A decorator modifies the behaviour of the child in some way.
	/// </summary>
	public abstract class Decorator : Behaviour
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="child"></param>
		public Decorator(Behaviour child)
		{
			Child = child;
		}

		/// <summary>
		/// Inner node we will update
		/// </summary>
		protected Behaviour Child
		{
			get;
			set;
		}
	}
	/// <summary>
	/// A loop will loop it's child until an abortion
	/// </summary>
	public class Loop : Decorator
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="child"></param>
		public Loop(Behaviour child)
			: base(child)
		{
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			// Success and Failure both restart the child; only Aborted ends the loop. The loop
			// never reports Success or Failure.
			RunStatus status = Child.Update();

			//If child is still running we may as well as report we are still running
			if (status == RunStatus.Running)
				return RunStatus.Running;

			//If it was aborted then we need to pass this as a result
			if (status == RunStatus.Aborted)
				return RunStatus.Aborted;

			//Reset the child!
			Child.Reset();

			return RunStatus.Running;
		}
	}
	/// <summary>
	/// Updates every child every tick, then reports Running while any child is Running or has just
	/// succeeded. It fails only when no child did, and also when there are no children. Children
	/// must not grow past the count given to the constructor, because the status array is sized
	/// once.
	/// </summary>
	public class Paralell : Composite
	{
		private RunStatus[]	childrenRunStatus;
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="children"></param>
		public Paralell(params Behaviour[] children)
			: base(children)
		{
			childrenRunStatus = new RunStatus[children.Length];
		}

		/// <summary>
		/// Called when this component is initialized
		/// </summary>
		public override void OnInitialize()
		{
			Status = RunStatus.Running;
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			//Backup children run status before updating.
			//Since we still need to run all the tasks after if there is any rest
			//If we quit early then the behaviour will not be identical
			for (int i = 0; i < Children.Count; i++)			
				childrenRunStatus[i] = Children[i].Update();			

			for (int i = 0; i < Children.Count; i++)
			{
				RunStatus status = childrenRunStatus[i];

				if (status == RunStatus.Running || status == RunStatus.Success)
					return RunStatus.Running;
			}
			return RunStatus.Failure;
		
		}
	}
	/// <summary>
	/// A selector will evaluate it's child nodes in order, advancing to the next child whenever one fails.
	/// </summary>
	public class PrioritySelector : Composite
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="children"></param>
		public PrioritySelector(params Behaviour[] children)
			: base(children)
		{
			CurrentChildIndex = 0;
		}

		/// <summary>
		/// Keeps track of the currently running child
		/// </summary>
		private int CurrentChildIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Called when this component is initialized
		/// </summary>
		public override void OnInitialize()
		{
			CurrentChildIndex = 0;
			Status = RunStatus.Running;
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			// Children must not be empty. The first result that is not Failure is returned
			// unchanged. After a failure, the node reports Running and tries the next child on the
			// next tick.
			Behaviour behaviour = Children[CurrentChildIndex];
			RunStatus status = behaviour.Update();

			//we only want to advanced to next if failure
			if (status != RunStatus.Failure)
			{
				return status;
			}

			if (++CurrentChildIndex == Children.Count)
			{
				return RunStatus.Failure;
			}

			return Status;
		}
	}

	/// <summary>
	/// A sequence will evaluate all it's children in a sequential order. Returning failure on the first child to fail or returning succeed when all children succeed
	/// </summary>
	public class Sequence : Composite
	{
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children"></param>
        public Sequence(params Behaviour[] children) : base(children)
        {
            CurrentChildIndex = 0;
        }

        /// <summary>
        /// Keeps track of the current child that is running
        /// </summary>
        private int CurrentChildIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Called when this component is initialized
		/// </summary>
		public override void OnInitialize()
		{
			CurrentChildIndex = 0;
			Status = RunStatus.Running;
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			// Runs one child per tick, so three instant tasks take three ticks. FailWithContinue
			// advances like Success. Any other status is returned, and the index stays put until
			// re-initialisation sets it back to 0.
			Behaviour behaviour = Children[CurrentChildIndex];
			RunStatus status = behaviour.Update();

			//we only want to advanced to next if success
			if (status != RunStatus.Success && status != RunStatus.FailWithContinue)
			{
				return status;
			}

			if (++CurrentChildIndex == Children.Count)
			{
				return RunStatus.Success;
			}

			return Status;
		}
	}
	/// <summary>
	/// Task is a node where the tasks actually do maintenance.
	/// A task have no children
	/// </summary>
	public class Task : Behaviour
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public Task()
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action"></param>
        public Task(TaskDelegate action)
		{
			Runner = action;
		}
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action"></param>
        public Task(TaskSucceedDelegate action)
        {
            SucceedRunner = action;
        }
        /// <summary>
        /// Delegate for anonymous methods
        /// </summary>
        public TaskDelegate Runner
        {
            get;
            private set;
        }

        /// <summary>
        /// Delegate for anonymous methods
        /// </summary>
        public TaskSucceedDelegate SucceedRunner
        {
            get;
            private set;
        }

        /// <summary>
        /// To be used with inheritance
        /// </summary>
        /// <returns></returns>
        protected virtual RunStatus Run()
		{
			return RunStatus.Success;
		}

		/// <summary>
		/// Called when this component is updated
		/// </summary>
		/// <returns></returns>
		public override RunStatus OnUpdate()
		{
			// Runner takes precedence over SucceedRunner. With neither set, the overridable Run is
			// used.
			if (Runner != null)
			{
				return Runner();
			}
            else if (SucceedRunner != null)
            {
                SucceedRunner();
                return RunStatus.Success;
            }
			else
			{
				return Run();
			}
		}
	}	
    /// <summary>
    /// Detection task that never finishes by itself: Run always returns the Running status set in
    /// OnInitialize. The radius is fixed in world units at construction, computed as spell radius
    /// cells times GridX.
    /// </summary>
    public class AOEAttack : Task
    {
        Entity entity;
        private float OptDetectInterval = 0.5f;
        private float radius;
        private float detectInterval;
        private bool detected;
        public AOEAttack(Entity entity)
        {
            this.entity = entity;
            radius = entity.ActiveSpell.Props.radius * Math.Isometric.GridX;
            this.entity.Target = null;
        }
        public override void OnInitialize()
        {
            base.OnInitialize();
            Status = RunStatus.Running;
            detectInterval = OptDetectInterval;
            detected = false;
        }
        protected override RunStatus Run()
        {
            if (entity == null)
                return Status;
            if (!entity.gameObject.activeSelf)
                return Status;

            if (entity.IsDestroyed)
                return Status;

            // Counts fixed time steps, so a scan happens every 0.5 seconds only if Run is called
            // once per fixed step. Early returns above pause the countdown.
            detectInterval -= Time.fixedDeltaTime;
            if (detectInterval <= 0)
            {
                Entity e = Detecting();
                // Casts at most once per initialisation, and only when no target is held at the
                // moment of the scan.
                if (e != null && entity.Target == null && !detected)
                {
                    entity.ActiveSpell.Cast(null, entity.WorldCentre);
                    detected = true;
                }
                // Set on every scan, so a target that leaves the radius is cleared by the next
                // scan.
                entity.Target = e;
                detectInterval = OptDetectInterval;
            }

            if (entity.Target != null && entity.Target.IsDestroyed)
                entity.Target = null;

            return Status;
        }
        private bool IsValid(CharacterEntity char_ent)
        {

            BattleProperties props = entity.BattleProps;
            if (char_ent.IsDestroyed)
                return false;
            bool is_enemy = char_ent.IsEnemy(entity);
            bool is_target_make_friendly = !entity.ActiveSpell.Props.isTargetFriendlySOS;
            // isTargetFriendlySOS flips the side, so only friendlies are valid when it is set and
            // only enemies otherwise.
            if (( is_target_make_friendly && !is_enemy) || (!is_target_make_friendly && is_enemy))
                return false;
            // A candidate with the ground attribute passes only if ground is in our target flags;
            // the air check works the same way. A candidate with neither attribute passes both
            // checks.
            if ((props.targetFlags & EntityFlag.ground) == 0 && ((char_ent.BattleProps.attributes & EntityFlag.ground) != 0))
                return false;
            if ((props.targetFlags & EntityFlag.air) == 0 && ((char_ent.BattleProps.attributes & EntityFlag.air) != 0))
                return false;
            return true;
        }

        private Entity Detecting()
        {
            // In friendly mode, a standing building of type BTY_DEF_GENERAL within the radius
            // takes priority over characters. Both scans return the first match found, not the
            // nearest.
            if (entity.ActiveSpell.Props.isTargetFriendlySOS)
            {
                Collider[] cols = Physics.OverlapSphere(entity.WorldCentre, radius, InputManager.Instance.selectableMask);
                foreach (Collider col in cols)
                {
                    BuildingEntity hit = col.gameObject.GetComponent<BuildingEntity>();
                    if (hit == null)
                        continue;
                    if (hit.IsDestroyed)
                        continue;
                    if (hit.Dto.AssetType == eEntityTypeId.BTY_DEF_GENERAL.ToString())
                    {
                        return hit;
                    }
                }
            }

            foreach (CharacterEntity char_ent in World.Instance.Characters)
            {
                if (!IsValid(char_ent))
                    continue;
                if (Math.Utils.PointInSphere(entity.WorldCentre, radius, char_ent.WorldCentre))
                {
                    return char_ent;
                }
            }
            return null;
            
        }
    }
}
