/*
 * Parks a hero on its throne in the rest pose until the player's inventory shows that hero as
 * ACTIVE, then succeeds. Run looks up the throne on each call until it is found, and snaps the
 * hero to the throne's centre on every tick after that.
 */
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo
{
    public class Rest : Task
    {
        private CharacterEntity entity = null;
        private HeroThrone throne = null;

        public Rest(CharacterEntity entity)
        {
            this.entity = entity;
            this.throne = null;
        }

        private void FindThrone()
        {
            eEntityAssetId heroId = entity.assetId;
            throne = World.Instance.GetHeroThrone(heroId);
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
            
            Status = RunStatus.Running;            
            // Fixed 45-degree facing for the rest pose.
            entity.Representation.SetOrientation(45.0f);
            entity.PlayAnimation(eAnimation.Rest);
        }

        public override void OnTerminate(RunStatus status)
        {
            entity.PlayAnimation(eAnimation.Idle);
        }

        protected override RunStatus Run()
        {
            if(Status != RunStatus.Running)
                return Status;

            if(null == throne)
            {
                FindThrone();
            }

            if(null != throne)
            {
                entity.WorldPosition = throne.WorldCentre;
            }

            HeroDto heroDto = HeroHelper.GetHero(Player.Instance.MapState.Dto.Inventory, entity.assetId);
            // The DTO stores the state as a string, so it is compared with the enum's name. A hero
            // missing from the inventory keeps the task running.
            if(null != heroDto && heroDto.State == HeroState.ACTIVE.ToString())
            {
                Status = RunStatus.Success;
            }

            return Status;
        }
    }
}
