/*
 * Defines three kinds of book that differ only in their translated name and description keys,
 * their icon, and which skill they affect. Each one's GetSkillEffects appends a single SkillEffect
 * to the list the caller supplies. That effect pairs one skill type with the Amount inherited from
 * the Book base, so the strength of the effect is set per instance, not by these classes.
 */
using CoreLib;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class MedicalBook : Book
    {
        static int EQUIPMENT_MedicalBook = StringUtil.JenkinsHash("EQUIPMENT_MedicalBook");
        static int DESC_MedicalBook = StringUtil.JenkinsHash("DESC_MedicalBook");
        public override GameObjectType GetGameObjectType() { return GameObjectType.MedicalBook; }
        public override Texture2D Icon { get { return Equipment.MedicalBookIcon; } }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_MedicalBook));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_MedicalBook));
        }
        /// <summary>
        /// Appends to the caller's list without clearing it, so effects gathered from other items
        /// stay in place. Calling it twice adds a second, duplicate Medicine entry.
        /// </summary>
        public override void GetSkillEffects(List<SkillEffect> skillEffects)
        {
            // The effect's size is whatever Amount the book holds; a book with Amount 3 yields
            // Medicine 3.
            skillEffects.Add(new SkillEffect(SkillType.Medicine, Amount));
        }
    }
    public class FitnessBook : Book
    {
        static int EQUIPMENT_FitnessBook = StringUtil.JenkinsHash("EQUIPMENT_FitnessBook");
        static int DESC_FitnessBook = StringUtil.JenkinsHash("DESC_FitnessBook");
        public override GameObjectType GetGameObjectType() { return GameObjectType.FitnessBook; }
        public override Texture2D Icon { get { return Equipment.FitnessBookIcon; } }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_FitnessBook));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_FitnessBook));
        }
        public override void GetSkillEffects(List<SkillEffect> skillEffects)
        {
            // This book feeds the Strength skill, not a skill named after fitness.
            skillEffects.Add(new SkillEffect(SkillType.Strength, Amount));
        }
    }
    public class ConstructionBook : Book
    {
        static int EQUIPMENT_ConstructionBook = StringUtil.JenkinsHash("EQUIPMENT_ConstructionBook");
        static int DESC_ConstructionBook = StringUtil.JenkinsHash("DESC_ConstructionBook");
        public override GameObjectType GetGameObjectType() { return GameObjectType.ConstructionBook; }
        public override Texture2D Icon { get { return Equipment.ConstructionBookIcon; } }
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(EQUIPMENT_ConstructionBook));
        }
        public override void BuildDescriptionString(StringBuilder sb)
        {
            sb.Append(GameImpl.Translate(DESC_ConstructionBook));
        }
        public override void GetSkillEffects(List<SkillEffect> skillEffects)
        {
            // Adds one Construction effect of this book's Amount, in the same append-only way as
            // the other books.
            skillEffects.Add(new SkillEffect(SkillType.Construction, Amount));
        }
    }
}
