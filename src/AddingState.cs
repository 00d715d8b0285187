namespace Cyrofen.GoldenGate.Share.Email
{
    using System.Windows.Controls;

    /// <summary>
    /// State in which the user adds media to the workspace. It has no view of its own;
    /// on Next it either moves to the message editing state or sends the mail directly.
    /// </summary>
    public class AddingState : IState
    {
        /// <summary>
        /// Guide the state's transition
        /// </summary>
        private StateController stateController;

        /// <summary>
        /// Data carrier
        /// </summary>
        private Model model;

        /// <summary>
        /// To determine if this state is entered or not
        /// </summary>
        private bool stateEntered;

        /// <summary>
        /// Initializes a new instance of AddingState class.
        /// </summary>
        /// <param name="statecontroller">for controlling state transition</param>
        /// <param name="model">for user of viewmodel to access the data</param>
        public AddingState(StateController statecontroller, Model model)
        {
            // The adding state keeps no view; it only needs the controller and the shared model.
            stateController = statecontroller;
            this.model = model;
        }

        /// <summary>
        /// Actions to take on entering to adding state
        /// </summary>
        /// <returns>Returns 1 when entering state successfully.</returns>
        public int Enter()
        {
            // Marks the state as entered so CanNext enables the Next button.
            this.stateEntered = true;
            return 1;
        }

        /// <summary>
        /// Actions to take on pressing Next button
        /// </summary>
        /// <returns>Returns 1 when entering state successfully.</returns>
        public int Next()
        {
            // Switching to the message view must succeed before any state change or send; a
            // failure leaves the user here.
            if (!this.model.ChangeToEpistolizingView(true))
            {
                return 0;
            }

            // SMTP is treated differently because User can edit message in EpistolizingState
            if (this.model.SelectedService.Protocal == "smtp")
            {
                // SMTP goes on to the editing state; stateEntered is cleared below only on this
                // path.
                this.stateController.SetState("EpistolizingState", PluginCommon.WorkspaceTrayState.e_EditingMedia);
            }
            else
            {
                // send the email now
                if (!model.Messenger.Initialize())
                {
                    // recover other item
                    model.RevertOriginalAddingList();
                    // The adding list is restored first so the items survive the failed start and
                    // the user can try again.
                    model.ShowMessage(model.Messenger.LastErrorMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return 0;
                }

                // A null argument is passed to SendMail here, as in the other states that send
                // mail.
                if (!model.Messenger.SendMail(null))
                {
                    model.RevertOriginalAddingList();
                    model.ShowMessage(model.Messenger.LastErrorMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return 0;
                }

                // After a successful direct send the whole project ends, so no later state runs.
                this.stateController.EndProject();
                return 1;
            }

            this.stateEntered = false;
            return 1;
        }

        /// <summary>
        /// Actions to take on pressing Back button.
        /// </summary>
        /// <returns>Returns 1 if Back button is successfully pressed</returns>
        public int Back()
        {
            return 1;
        }

        /// <summary>
        /// Actions to take on pressing Cancel button.
        /// </summary>
        /// <returns>Returns 1 if Cancel is successfully pressed</returns>
        public int Cancel()
        {
            return 1;
        }

        /// <summary>
        /// Verify whether the state can go to next. Let the forward button enable or disable
        /// </summary>
        /// <returns>Return true if the current state can go to next. False if the current 
        /// state cannot go to next.
        /// </returns>
        public bool CanNext()
        {
            // Next stays disabled until Enter has run, and is disabled again after moving to the
            // editing state.
            return this.stateEntered;
        }

        /// <summary>
        /// Get the view of the state.
        /// </summary>
        /// <returns>The view of this state.</returns>
        public System.Windows.Controls.UserControl GetStateView()
        {
            return null;
        }
    }
}
