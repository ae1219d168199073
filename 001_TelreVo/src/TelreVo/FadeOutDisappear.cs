/*
 * Removes an entity with a fade: after 0.5 s of fixed time it lowers the sprite alpha from 1 to 0
 * over one second. It then damages the entity by one more than its health, with itself as
 * attacker. OnInitialize resets both timers.
 */
using TelreVo;
using TelreVo.Ninja;
using UnityEngine;

namespace TelreVo {
    public class FadeOutDisappear : Task {
        private Entity entity;
        private float fadeOutTimer = 1f;
        private float fadeOutStartTime = 0.5f;
        private const float fadeOutDuration = 1f;

        public FadeOutDisappear(Entity entity) {
            this.entity = entity;
        }

        public override void OnInitialize() {
            base.OnInitialize();
            fadeOutTimer = 1f;
            fadeOutStartTime = 0.5f;
            Status = RunStatus.Running;
        }

        protected override RunStatus Run() {
            if (Status != RunStatus.Running) {
                return Status;
            }

            if (fadeOutStartTime > 0) {
                fadeOutStartTime -= Time.fixedDeltaTime;
                return Status;
            }

            fadeOutTimer -= Time.fixedDeltaTime;
            Color color = entity.Representation.exSprite.color;
            // Alpha equals the remaining time over the duration; 0.25 s left gives an alpha of
            // 0.25.
            color.a = Mathf.Clamp01(fadeOutTimer / fadeOutDuration);
            entity.Representation.exSprite.color = color;

            if (fadeOutTimer <= 0) {
                entity.OnDamage(entity, entity.Health.Amount + 1, null);
                Status = RunStatus.Success;
            }

            return Status;
        }
    }
}
