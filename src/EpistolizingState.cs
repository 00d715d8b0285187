using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    using System.Windows.Controls;

    /// <summary>
    /// Show the view to user to setting current data. On Enter, its model's data will be loaded into view
    /// for user to review or change. For showing the UI,
    /// it needs a view component to show and will be created In constructor.
    /// </summary>
    public class EpistolizingState : IState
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
        /// Setting state's view
        /// </summary>
        private System.Windows.Controls.UserControl view;

        /// <summary>
        /// setting state'es viewmodel
        /// </summary>
        private EpistolizingViewModel viewModel;

        /// <summary>
        /// To check if initialized or not
        /// </summary>
        private bool initializd;

        /// <summary>
        /// Initializes a new instance of EpistolizingState class.
        /// </summary>
        /// <param name="statecontroller">for controlling state transition</param>
        /// <param name="model">for user of viewmodel to access the data</param>
        public EpistolizingState(StateController statecontroller, Model model)
        {
            // CanNext returns false until Enter has run, so the Next button cannot be pressed
            // before the view holds data.
            this.initializd = false;
            this.stateController = statecontroller;
            this.model = model;

            this.view = new Cyrofen.GoldenGate.Share.Email.View.EpistolizingView();
            this.viewModel = new EpistolizingViewModel(view, this.model);
        }

        /// <summary>
        /// Actions to take on entering to setting state
        /// </summary>
        /// <returns>Returns 1 when entering state successfully.</returns>
        public int Enter()
        {
            // The model's data is loaded into the view first; the later checks work on what was
            // just loaded.
            this.viewModel.PrepareDataForView();

            this.viewModel.CheckSourceModifiedOutside();
                       
            // The flag is set before DeleteEmptySpace runs, and Back clears it again.
            this.viewModel.DataReadyForOperation = true;
            this.viewModel.DeleteEmptySpace();
            this.initializd = true;
            return 1;
        }

        /// <summary>
        /// Actions to take on pressing Next button
        /// </summary>
        /// <returns>Returns 1 when entering state successfully.</returns>
        public int Next()
        {
            // The message the user wrote must go into the model before the messenger starts and
            // sends it.
            this.viewModel.PrepareDataForDataModel();

            if (!model.Messenger.Initialize())
            {
                // On failure the user stays in this state with the message kept and retry details
                // shown, instead of the list being put back as in the other states.
                this.viewModel.RevealRetryInformation();
                model.ShowMessage(model.Messenger.LastErrorMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return 0;
            }

            if (!model.Messenger.SendMail(null))
            {
                this.viewModel.RevealRetryInformation();
                model.ShowMessage(model.Messenger.LastErrorMessage, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                return 0;
            }

            // References are released only after a successful send; on failure they are kept for a
            // retry.
            this.viewModel.ReleaseDataReference();
            this.stateController.EndProject();
            return 1;
        }
        
        /// <summary>
        /// Actions to take on pressing Back button.
        /// </summary>
        /// <returns>Returns 1 if Back button is successfully pressed</returns>
        public int Back()
        {
            // Back undoes what Enter set up and leaves the message view, so a later Enter starts
            // fresh.
            this.initializd = false;
            this.viewModel.DataReadyForOperation = false;
            model.ChangeToEpistolizingView(false);
            stateController.SetState("AddingState", PluginCommon.WorkspaceTrayState.e_AddingMedia);
            return 1;
        }

        /// <summary>
        /// Actions to take on pressing Cancel button.
        /// </summary>
        /// <returns>Returns 1 if Cancel is successfully pressed</returns>
        public int Cancel()
        {
            this.viewModel.ReleaseDataReference();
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
            // Both the Enter flag and the view's own check must pass before Next is enabled.
            if (!this.initializd)
            {
                return false;
            }

            if (!this.viewModel.VerifyDataOfView())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the view of the state.
        /// </summary>
        /// <returns>The view of this state.</returns>
        public System.Windows.Controls.UserControl GetStateView()
        {
            return this.view;
        }
    }
}
