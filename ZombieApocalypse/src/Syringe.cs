/*
 * Base for syringe items. It reports a weight of 0.01, shows the use prompt on the info screen,
 * and supplies the shared syringe model for the equipped view.
 */
namespace ZombieApocalypse
{
    public abstract class Syringe : Equipment
    {
        public override float GetWeight()
        {
            return 0.01f;
        }

        public override ButtonPromptWidget GetInfoScreenButtonPrompt( Character character )
        {
            return Hud.Instance.ButtonPromptBar.BtnPromptUse;
        }

        public override SkinnedModelWrapper EquipedModel
        {
            get { return SyringeEquipedModel; }
        }

    }
}
