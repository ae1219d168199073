/*
 * Static factory that assembles behaviour trees for characters, buildings and traps from shared
 * pieces: target finders, path search helpers, movement behaviours and AttackTarget. These pieces
 * are nested in Sequence, Condition, Paralell, PrioritySelector and Loop nodes. Each method builds
 * a fresh tree per call and captures the passed entity in its lambdas, so a tree serves only that
 * entity. Several entry points reuse CharacterAttackCharacterSequence,
 * CharacterAttackBuildingSequence, CharacterAttackAnySequence and BuildingAttackSequence,
 * differing mostly in whether the result is wrapped in a Loop.
 */
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public static class EntityBehaviours
    {
        /// <summary>
        /// Target is set before the tree runs so the walk-out and search steps see the fort. Each
        /// Loop pass walks out, gates the path wait and FollowPath (with 0) on StartSearch's
        /// result, then runs PatrolInBuilding.
        /// </summary>
        public static Behaviour CreatePatrolInArmyFort(CharacterEntity character, BuildingEntity armyFort)
        {
            character.Target = armyFort;

            var bhvr = new Sequence(new Behaviour[]
            {
                new WalkOutOfBuilding(character),
                new Condition(() => { return PathHelper.StartSearch(character, armyFort, false); },
                              new Sequence(new Behaviour[]
                              {
                                new Task(() => { return PathHelper.WaitForSearch(character); }),
                                new FollowPath(character, 0),
                              }),
                              waitOnFailure: true),

                new PatrolInBuilding(armyFort, character),
            });
            return new Loop(bhvr);
        }

        /// <summary>
        /// The Condition predicate checks both that the target still stands and that the character
        /// has not been given another target. It gates the path-and-attack branch, after which
        /// comes the character attack with findOnlyStationary true.
        /// </summary>
        public static Behaviour CreateTutorialEnemyAttack(CharacterEntity character, BuildingEntity target)
        {
            character.Target = target;
            var bhvr = new Sequence(new Behaviour[]
            {
                new Condition(() => { return !target.IsDestroyed && character.Target == target; },
                              new Sequence(new Behaviour[]
                              {
                                new Task(() => { PathHelper.StartSearch(character, target, false); }),
                                new Task(() => { return PathHelper.WaitForSearch(character); }),
                                new FollowPath(character, 90),
                                new AttackTarget(character), 
                              }),
                              waitOnFailure: true),

                CharacterAttackCharacterSequence(character, true),
            });
            return new Loop(bhvr);
        }

        /// <summary>
        /// Not wrapped in a Loop here, so the find, search, walk, follow and attack chain is built
        /// for a single run. WalkToPathStart is gated on StartSearchToTarget's result with
        /// waitOnFailure false.
        /// </summary>
        public static Behaviour CharacterAttackBuildingSequence(CharacterEntity character)
        {
            return new Sequence(new Behaviour[]
            {
                new FindBuildingTarget(character),
                     
                new Condition(() => { return PathHelper.StartSearchToTarget(character, true); }, 
                              new WalkToPathStart(character),
                              false),
                new FollowPath(character, 90),

                new AttackTarget(character),
            });
        }

        public static Behaviour CharacterAttackCharacterSequence(CharacterEntity character, bool findOnlyStationary = true, bool directPath = false)
        {
            // Three shapes are built: air units with directPath, ground units with directPath, and
            // the default that relies on path search.
            if (directPath)
            {
				// Air units drop first, then move with DirectPath(false) and attack at the same
				// time under Paralell.
				if( character.IsAir() )
                    return new Sequence(new Behaviour[]
                    {
                        new FindCharacterTarget(character, findOnlyStationary: findOnlyStationary),
                        new Sequence(new Behaviour[]
                        {
                            new DropAndBounce(character), // ensure we are on ground before we start direct path
                            new Paralell(new Behaviour[]
                            {
                                new DirectPath(character, false),
                                new AttackTarget(character),
                            }),
                        }),
                    });

                // Ground units with directPath drop and walk only while no target is in range,
                // then drop again and attack.
                return new Sequence(new Behaviour[]
                {
                    new FindCharacterTarget(character, findOnlyStationary: findOnlyStationary),
                    new Condition(() => { return !character.HasTargetInRange(); }, 
                                  new Sequence(new Behaviour[]
                                  {
                                      new DropAndBounce(character),
                                      new DirectPath(character, true),
                                  }),
                                  waitOnFailure: true),
                    new DropAndBounce(character), 
                    new AttackTarget(character),
                });
            }

            // Default shape: a new target is looked up only while none is in range. If still out
            // of range, a path search to the target gates dropping and walking to the path start,
            // and FollowPath(character, 90) continues from there before the final drop and attack.
            return new Sequence(new Behaviour[]
            {
                new Condition(() => { return !character.HasTargetInRange(); },
                              new FindCharacterTarget(character, findOnlyStationary: findOnlyStationary), waitOnFailure: true),

                new Condition(() => { return !character.HasTargetInRange(); }, 
                              new Sequence(new Behaviour[]
                              {
                                new Condition(() => { return PathHelper.StartSearchToTarget(character, true); },
                                              new Sequence(new Behaviour[]
                                              {
                                                    new DropAndBounce(character),
                                                    new WalkToPathStart(character),
                                              }),
                                              waitOnFailure: false),
                                new FollowPath(character,90),
                              }), 
                              waitOnFailure: true),
                new DropAndBounce(character), 
                new AttackTarget(character),
            });
        }

        public static Behaviour CharacterAttackAnySequence(CharacterEntity character)
        {
			// Without braces this if covers only the next return. Every air unit gets a looped
			// FindTarget that accepts moving targets, followed by a drop and the parallel direct
			// move and attack.
			if( character.IsAir() )
            return new Loop(new Sequence(new Behaviour[]
            {
                new FindTarget(character, findOnlyStationary: false),
                new Sequence(new Behaviour[]
                {
                    new DropAndBounce(character), // ensure we are on ground before we start direct path
                    new Paralell(new Behaviour[]
                    {
                        new DirectPath(character, false),
                        new AttackTarget(character),
                    }),
                }),
            }));

            // The vandal is matched by asset id and targets barriers through FindBarrierTarget,
            // walking to the path start and following the path while no target is in range, then
            // attacking.
            if (character.assetId == eEntityAssetId.CBS_CHAR_T2_VANDAL)
            {
                return new Loop(new Sequence(new Behaviour[]
                {
                    new Condition(() => { return !character.HasTargetInRange(); },
                                  new Sequence(new Behaviour[]
                                  {
                                        new FindBarrierTarget(character),
                                        new WalkToPathStart(character),
                                        new FollowPath(character,90),
                                  }),
                                      waitOnFailure: true),
                    new DropAndBounce(character),
                    new AttackTarget(character),
                }));
            }
            else
            {
                // All other ground units get FindTargetAndAttack directly, with no Loop added
                // here.
                return new FindTargetAndAttack(character);
            }
        }

        public static Behaviour BuildingAttackSequence(Entity entity)
        {
            // SpellConfuseEnabled is read once when the tree is built, not on each tick, so a tree
            // built without confusion keeps preferring characters.
            if( !entity.SpellInfluence.SpellConfuseEnabled )
                return new Sequence(new Behaviour[]
                {                    
                    new FindCharacterTarget(entity, findOnlyStationary: false),  // Priority Targeting.  Target Characters before buildings during battle
                    new AttackTarget(entity),
                });

            // Regular targeting for Defenses during Confusion
            return new Sequence(new Behaviour[]
            {                    
                new FindTarget(entity, findOnlyStationary: false),
                new AttackTarget(entity),
            });
        }

        /// <summary>
        /// Heroes on attack get the same tree as ordinary attacking characters.
        /// </summary>
        public static Behaviour HeroBattleBehaviour(CharacterEntity character)
        {
            return CharacterAttackAnySequence(character);
        }

        public static Behaviour HeroDefenseBehaviour(CharacterEntity character)
        {
            // Each Loop pass runs Patrol, then the direct-path character attack that accepts
            // moving targets.
            var bhvr = new Sequence(new Behaviour[]
            {
                     new Patrol(character),
                     CharacterAttackCharacterSequence(character, false, true)
            });
            return new Loop(bhvr);
        }

        public static Behaviour CharacterAttackBehaviour(CharacterEntity character)
        {
            return CharacterAttackAnySequence(character);
        }

        public static Behaviour CharacterHealBehaviour(CharacterEntity character)
        {
            // The direct-path attack sequence is listed before DropAndBounce in the
            // PrioritySelector, and the selector is looped.
            var bhvr = new PrioritySelector(new Behaviour[]
            {
                    CharacterAttackCharacterSequence(character, false, true),
                    new DropAndBounce(character)
            });
            return new Loop(bhvr);
        }

        public static Behaviour CharacterEjectBehaviour(Entity attacker, CharacterEntity character, float damage)
        {
            // EjectTarget runs with the given attacker and damage before the character runs the
            // building attack chain once.
            return new Sequence(new Behaviour[]
            {
                new EjectTarget(attacker, character, damage), 
                EntityBehaviours.CharacterAttackBuildingSequence(character),
            });
        }

        public static Behaviour CharacterDefenseBehaviour(CharacterEntity character)
        {
            // Defenders loop the direct-path character attack, accepting moving targets.
            return new Loop(CharacterAttackCharacterSequence(character, false, true));
        }

        public static Behaviour AttackTargets(Entity entity)
        {
            // Looping BuildingAttackSequence makes each pass look for a target again.
            return new Loop(BuildingAttackSequence(entity));
        }

        public static Behaviour SpringTrap(Entity entity, float radius)
        {
            // Every case starts with DetectCharacterTarget(entity, radius); the asset id picks
            // what follows it.
            switch (entity.assetId)
            {
                case eEntityAssetId.BBS_STEALTHED_BEE_HIVE:
                    // The bee hive keeps attacking after detection by looping
                    // BuildingAttackSequence.
                    return new Sequence(new Behaviour[] 
                    { 
                        new DetectCharacterTarget(entity, radius),
                        new Loop(EntityBehaviours.BuildingAttackSequence(entity))  // Need to loop to allow retargetting
                    });

                case eEntityAssetId.BBS_LEAFY_FLY_TRAP:
                    // The fly trap attacks once and then fades out.
                    return new Sequence(new Behaviour[] 
                    { 
                        new DetectCharacterTarget(entity, radius),
                        new SpringAttack(entity),
                        new FadeOutDisappear(entity),
                    });

                // The two dandy lion assets differ only in the flag passed to FlyToTarget: true
                // here, false for the deadly variant.
                case eEntityAssetId.BBS_DANDY_LION_SEEKERS:
                    return new Sequence(new Behaviour[] 
                    { 
                        new DetectCharacterTarget(entity, radius),
                        new FlyToTarget(entity, true),
                        new SpringAttack(entity),
                    });

                case eEntityAssetId.BBS_DEADLY_DANDY_LIONS:
                    return new Sequence(new Behaviour[] 
                    { 
                        new DetectCharacterTarget(entity, radius),
                        new FlyToTarget(entity, false),
                        new SpringAttack(entity),
                    });

                // Any other trap detects and attacks once.
                default:
                    return new Sequence(new Behaviour[] 
                    { 
                        new DetectCharacterTarget(entity, radius),
                        new SpringAttack(entity)
                    });
            }
        }
    }
}
