namespace Oblatix.CyveTor.Client.Views
{
    /// <summary>
    /// The wizard around the pages: what its buttons allow.
    /// </summary>
    public class WizardManager
    {
        public bool CanMoveBack { get; private set; } = true;

        public void SetCanMoveBack(bool canMoveBack)
        {
            CanMoveBack = canMoveBack;
        }
    }
}
