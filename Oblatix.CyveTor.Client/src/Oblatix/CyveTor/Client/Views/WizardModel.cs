using System.ComponentModel;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Main.Views;

namespace Oblatix.CyveTor.Client.Views
{
    /// <summary>
    /// A page of a wizard that works on a shared state; the wizard moves on when CanMoveToNextPage gives true.
    /// </summary>
    public abstract class WizardModel<T> : INotifyPropertyChanged
    {
        private bool isBusy;
        /// <summary>
        /// Next starts enabled; a page disables it when its input is incomplete.
        /// </summary>
        private bool isNextEnabled = true;
        private MessageButtons messageButtons;

        public event PropertyChangedEventHandler PropertyChanged;

        public T State { get; set; }

        /// <summary>
        /// Each page gets its own manager unless one is assigned to it.
        /// </summary>
        public WizardManager WizardManager { get; set; } = new WizardManager();

        public string PageTitle { get; set; }

        public string HelpTopic { get; set; }

        public bool IsBusy
        {
            get { return isBusy; }
            // The property setters raise PropertyChanged on every set, even when the value is
            // unchanged.
            set { isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        public bool IsNextEnabled
        {
            get { return isNextEnabled; }
            set { isNextEnabled = value; OnPropertyChanged(nameof(IsNextEnabled)); }
        }

        public MessageButtons MessageButtons
        {
            get { return messageButtons; }
            set { messageButtons = value; OnPropertyChanged(nameof(MessageButtons)); }
        }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<T> GetNextPage();

        /// <summary>
        /// Pages override OnCancel to react; the base does nothing.
        /// </summary>
        public void Cancel()
        {
            OnCancel();
        }

        protected virtual void OnCancel()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
