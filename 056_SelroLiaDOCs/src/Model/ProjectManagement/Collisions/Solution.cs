/*
 * Pairs a display text with an action that resolves a collision, applies that action to one
 * collision or to a filtered set, and fills the text's placeholders from the collision it is shown
 * for.
 */
namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SelroLia.DOCs.References.ProjectManagement;

    public class Solution
    {
        /// <summary>
        /// Решение будет применяться без запроса подтверждения
        /// </summary>
        public bool WithoutPrompt { get; set; }

        /// <summary>
        /// Текст решения
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Called directly by SolveCollision; it must be set before solving, because invoking a
        /// null delegate throws.
        /// </summary>
        public Action<Collision> Solver { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Заголовок окна предупреждения о том, что невозможно решить одну из коллизий группы, т.к. не реализованы такие решения для обработки группы
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Применимо только для одной коллизии
        /// </summary>
        public bool IsOnlyOneCollision { get; set; }

        public void SolveCollision(Collision collision)
        {
            Solver(collision);
        }

        public void SolveCollision(IEnumerable<Collision> collisions, Func<Collision, bool> callback = null)
        {
            // A single-collision solution refuses any other count, including an empty sequence.
            // The sequence is enumerated here and again by the loop.
            if (IsOnlyOneCollision && collisions.Count() != 1)
            {
                throw new InvalidOperationException(Resources.ProjectManagement.Messages.SolveCollisionGroupNotAvailable);
            }

            foreach (var collision in collisions)
            {
                // A null callback solves every collision; otherwise only the collisions it
                // approves are solved.
                if (callback == null || callback(collision))
                {
                    SolveCollision(collision);
                }
            }
        }

        public string GetText(Collision collision)
        {
            // Resource collisions return early, so {Master} and {Slave} are replaced only for
            // other collision kinds. Missing usages become empty strings; for a grouped collision,
            // {MainRu} takes the first resolved usage.
            if (collision is ResourceCollision row)
            {
                return Text
                    .Replace("{MainRu}", row.ResourceUsed == null ? string.Empty : row.ResourceUsed.ToString())
                    .Replace("{AdditionalRu}",
                        row.AdditionalResourceUsed == null ? string.Empty : row.AdditionalResourceUsed.ToString());
            }

            if (collision is ResourcesCollectionCollision coll)
            {
                return Text
                    .Replace("{MainRu}",
                        coll.ResourcesUsed.Any() ? coll.ResourcesUsed.FirstOrDefault().ToString() : string.Empty)
                    .Replace("{AdditionalRu}",
                        coll.AdditionalResourceUsed == null ? string.Empty : coll.AdditionalResourceUsed.ToString());
            }

            return Text
            .Replace("{Master}", collision.Master == null ? string.Empty : collision.Master.ToString())
            .Replace("{Slave}", collision.Slave == null ? string.Empty : collision.Slave.ToString());
        }
    }
}
